/*
 * Keeps the latest NumPoints positions with timestamps in a ring buffer and redraws them into a
 * LineRenderer on each UpdateTrail call. RecordTrailPos moves pointCnt to the newest point's slot
 * and reuses PointData objects once the buffer wraps. DrawLines walks the buffer from newest to
 * oldest or, with DrawForwards, from oldest forward, skipping points too close to the last drawn
 * one or outside LifeTime, and packs unused renderer positions onto the line's first point. Only
 * the backward walk measures the lengths that place the alpha keys of a four-key gradient.
 */
using Peltelix.Core;
using UnityEngine;

public class ManualTrail : MonoBehaviour
{
    private class PointData
    {
        public Vector3 Pos;
        public float Time;
    }

    public bool CanAdd = true;
    /// <summary>
    /// Slots are filled lazily; numCreated counts how many are non-null, so higher slots stay null
    /// until first written.
    /// </summary>
    private PointData[] Points = new PointData[NumPoints];

    /// <summary>
    /// True before the first record and after ResetTrail, so the next record lands in slot 0
    /// instead of advancing.
    /// </summary>
    private bool _isEmpty = true;

    private int pointCnt;

    private int numCreated;

    public float LifeTime = 0.5f;

    public float FadeInTime = 0.05f;

    public float FadeOutTime = 0.3f;

    public float EndTime = 0.4f;

    public float MinVertexDistance = 0.1f;

    public bool UpdateGradient;

    /// <summary>
    /// Records since reset; above NumPoints the buffer has wrapped and the slots after pointCnt
    /// hold the oldest points.
    /// </summary>
    private int _numRecorded;

    /// <summary>
    /// Highest alpha among the gradient's keys at Awake, reused as the opaque level of the
    /// rewritten keys.
    /// </summary>
    private float _maxAlpha;

    private static int NumPoints = 100;

    private Vector3[] lineSegmentPositions;

    private Vector3[] lineSegmentVelocities;

    public float lagTime;

    private LineRenderer _lineRenderer;

    public bool DrawForwards;

    public LineRenderer LineRenderer
    {
        get
        {
            return _lineRenderer;
        }
    }

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        for (int i = 0; i < _lineRenderer.colorGradient.alphaKeys.Length; i++)
        {
            _maxAlpha = Mathf.Max(_maxAlpha, _lineRenderer.colorGradient.alphaKeys[i].alpha);
        }
    }

    public void DrawLines(float time)
    {
        // numCreated survives ResetTrail, so this only blocks drawing until two points have ever
        // been recorded.
        if (numCreated < 2)
        {
            return;
        }
        float minTime = time - LifeTime;
        int startSlot = pointCnt;
        // Forward drawing starts at the oldest slot: the one after pointCnt once wrapped, else
        // slot 0; after 102 records pointCnt is 1 and drawing starts at slot 2.
        if (DrawForwards)
        {
            if (_numRecorded > NumPoints && pointCnt + 1 < NumPoints)
            {
                startSlot = pointCnt + 1;
            }
            else
            {
                startSlot = 0;
            }
        }
        PointData pointData = Points[startSlot];
        Vector3 lastPos = pointData.Pos;
        Vector3 end = lastPos;
        // Position 0 is the starting point, and end keeps it to pad unused positions later.
        _lineRenderer.SetPosition(0, pointData.Pos);
        float startTime = pointData.Time;
        int drawnCount = 1;
        float drawnLength = 0f;
        float fadeInLength = 0f;
        float fadeOutLength = 0f;
        float endLength = 0f;
        float minSqrDist = MinVertexDistance * MinVertexDistance;
        if (DrawForwards)
        {
            // Forward mode keeps points recorded within LifeTime of the starting point, not of the
            // time argument.
            float maxTime = Points[startSlot].Time + LifeTime;
            // When startSlot lies past pointCnt the walk runs to the array's end and the next loop
            // wraps through slots below startSlot; otherwise it stops at the newest slot.
            for (int i = startSlot; (startSlot > pointCnt || i <= pointCnt) && i < NumPoints && drawnCount < _lineRenderer.positionCount; i++)
            {
                if (Points[i].Time < maxTime && MyExtensions.SquareDistance(Points[i].Pos, lastPos) >= minSqrDist)
                {
                    lastPos = Points[i].Pos;
                    _lineRenderer.SetPosition(drawnCount, lastPos);
                    drawnCount++;
                }
            }
            if (startSlot > 0)
            {
                for (int j = 0; j < startSlot && drawnCount < _lineRenderer.positionCount; j++)
                {
                    if (Points[j].Time < maxTime && MyExtensions.SquareDistance(Points[j].Pos, lastPos) >= minSqrDist)
                    {
                        lastPos = Points[j].Pos;
                        _lineRenderer.SetPosition(drawnCount, lastPos);
                        drawnCount++;
                    }
                }
            }
        }
        else
        {
            float prevTime = startTime;
            float prevLength = 0f;
            // Backward drawing walks from newest to oldest, dropping expired points and ones
            // closer than MinVertexDistance, and sums the drawn length in drawnLength.
            for (int slot = pointCnt - 1; slot >= 0 && drawnCount < _lineRenderer.positionCount; slot--)
            {
                float pointTime = Points[slot].Time;
                if (pointTime <= minTime)
                {
                    continue;
                }
                float sqrDist = MyExtensions.SquareDistance(Points[slot].Pos, lastPos);
                if (!(sqrDist >= minSqrDist))
                {
                    continue;
                }
                lastPos = Points[slot].Pos;
                _lineRenderer.SetPosition(drawnCount, lastPos);
                drawnLength += MathHelper.FastestSqrt(sqrDist);
                drawnCount++;
                // Ages count back from the newest point; each threshold is settled once, 0 meaning
                // not yet found, on the first drawn point at least that old, from
                // MapValueOntoRange given the threshold and the ages and lengths at the previous
                // and current drawn points.
                float pointAge = startTime - pointTime;
                float prevAge = startTime - prevTime;
                if (fadeInLength == 0f && startTime - pointTime >= FadeInTime)
                {
                    fadeInLength = MathHelper.MapValueOntoRange(FadeInTime, prevAge, pointAge, prevLength, drawnLength);
                }
                if (fadeOutLength == 0f && startTime - pointTime >= FadeOutTime)
                {
                    fadeOutLength = MathHelper.MapValueOntoRange(FadeOutTime, prevAge, pointAge, prevLength, drawnLength);
                }
                if (endLength == 0f && startTime - pointTime >= EndTime)
                {
                    endLength = MathHelper.MapValueOntoRange(EndTime, prevAge, pointAge, prevLength, drawnLength);
                }
                prevTime = pointTime;
                prevLength = drawnLength;
            }
            // After a wrap the older points run from the array's end down to the slot after
            // pointCnt; with pointCnt 1 the walk continues at 99 down to 2.
            if (_numRecorded > NumPoints)
            {
                for (int slot = NumPoints - 1; slot > pointCnt && drawnCount < _lineRenderer.positionCount; slot--)
                {
                    float pointTime = Points[slot].Time;
                    if (pointTime <= minTime)
                    {
                        continue;
                    }
                    float sqrDist = MyExtensions.SquareDistance(Points[slot].Pos, lastPos);
                    if (!(sqrDist >= minSqrDist))
                    {
                        continue;
                    }
                    lastPos = Points[slot].Pos;
                    _lineRenderer.SetPosition(drawnCount, lastPos);
                    drawnLength += MathHelper.FastestSqrt(sqrDist);
                    drawnCount++;
                    float pointAge = startTime - pointTime;
                    float prevAge = startTime - prevTime;
                    if (fadeInLength == 0f && startTime - pointTime >= FadeInTime)
                    {
                        fadeInLength = MathHelper.MapValueOntoRange(FadeInTime, prevAge, pointAge, prevLength, drawnLength);
                    }
                    if (fadeOutLength == 0f && startTime - pointTime >= FadeOutTime)
                    {
                        fadeOutLength = MathHelper.MapValueOntoRange(FadeOutTime, prevAge, pointAge, prevLength, drawnLength);
                    }
                    if (endLength == 0f && startTime - pointTime >= EndTime)
                    {
                        endLength = MathHelper.MapValueOntoRange(EndTime, prevAge, pointAge, prevLength, drawnLength);
                    }
                    prevTime = pointTime;
                    prevLength = drawnLength;
                }
            }
        }
        int lastIndex = drawnCount - 1;
        int unusedCount = _lineRenderer.positionCount - drawnCount;
        // Copies from the last index down so no point is overwritten before it is read; with 10
        // positions and 4 drawn, points move to 6..9 and 0..5 all repeat end.
        if (unusedCount > 0)
        {
            for (int index = lastIndex; index >= 0; index--)
            {
                _lineRenderer.SetPosition(index + unusedCount, _lineRenderer.GetPosition(index));
            }
            for (int k = 0; k < unusedCount; k++)
            {
                _lineRenderer.SetPosition(k, end);
            }
        }
        // Only backward drawing adds to drawnLength, so forward mode never rewrites the gradient;
        // keys go transparent at 0, opaque at the fade-in and fade-out lengths, transparent at the
        // end length, each a fraction of the drawn length.
        if (UpdateGradient && _lineRenderer.colorGradient.alphaKeys.Length == 4 && drawnLength > 0f)
        {
            Gradient colorGradient = _lineRenderer.colorGradient;
            GradientAlphaKey[] alphaKeys = colorGradient.alphaKeys;
            alphaKeys[0].time = 0f;
            alphaKeys[0].alpha = 0f;
            alphaKeys[1].time = fadeInLength / drawnLength;
            alphaKeys[1].alpha = _maxAlpha;
            alphaKeys[2].time = fadeOutLength / drawnLength;
            alphaKeys[2].alpha = _maxAlpha;
            alphaKeys[3].time = endLength / drawnLength;
            alphaKeys[3].alpha = 0f;
            // colorGradient returns a copy, so the edited gradient must be assigned back.
            colorGradient.SetKeys(_lineRenderer.colorGradient.colorKeys, alphaKeys);
            _lineRenderer.colorGradient = colorGradient;
        }
    }

    public void ResetTrail()
    {
        // Only times of created points are zeroed; objects and positions stay for reuse, and the
        // backward walk skips zero-time points once time reaches LifeTime.
        _numRecorded = 0;
        pointCnt = 0;
        _isEmpty = true;
        for (int i = 0; i < numCreated; i++)
        {
            Points[i].Time = 0f;
        }
    }

    public void RecordTrailPos(Vector3 pos, float time)
    {
        // After the first record pointCnt steps and wraps at NumPoints, so record 101 overwrites
        // slot 0.
        if (!_isEmpty)
        {
            pointCnt++;
        }
        if (pointCnt >= NumPoints)
        {
            pointCnt = 0;
        }
        _numRecorded++;
        PointData pointData = Points[pointCnt];
        // Allocates only on a slot's first use; numCreated stops at NumPoints.
        if (pointData == null)
        {
            pointData = new PointData();
            if (numCreated < NumPoints)
            {
                numCreated++;
            }
        }
        pointData.Pos = pos;
        pointData.Time = time;
        Points[pointCnt] = pointData;
        _isEmpty = false;
    }

    public void UpdateTrail(float time)
    {
        // Samples this object's current position first, so the newest drawn point is where the
        // object is now.
        RecordTrailPos(base.transform.position, time);
        DrawLines(time);
    }
}
