using Peltelix.Core;
using UnityEngine;

public class ManualTrail : MonoBehaviour
{
    /// <summary>
    /// Reference type so a slot's object is reused when the ring buffer wraps.
    /// </summary>
    private class PointData
    {
        public Vector3 Pos;
        public float Time;
    }

    public bool CanAdd = true;
    /// <summary>
    /// Ring buffer of recorded points; pointCnt is the newest slot.
    /// </summary>
    private PointData[] Points = new PointData[NumPoints];

    private bool _isEmpty = true;

    private int pointCnt;

    private int numCreated;

    public float LifeTime = 0.5f;

    public float FadeInTime = 0.05f;

    public float FadeOutTime = 0.3f;

    public float EndTime = 0.4f;

    public float MinVertexDistance = 0.1f;

    public bool UpdateGradient;

    private int _numRecorded;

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
        // A line needs at least two recorded slots.
        if (numCreated < 2)
        {
            return;
        }
        float num = time - LifeTime;
        int num2 = pointCnt;
        if (DrawForwards)
        {
            // Once the buffer has wrapped, the oldest point sits just after the newest; otherwise
            // it is slot 0.
            if (_numRecorded > NumPoints && pointCnt + 1 < NumPoints)
            {
                num2 = pointCnt + 1;
            }
            else
            {
                num2 = 0;
            }
        }
        PointData pointData = Points[num2];
        Vector3 vector = pointData.Pos;
        Vector3 end = vector;
        _lineRenderer.SetPosition(0, pointData.Pos);
        float time2 = pointData.Time;
        int num3 = 1;
        float num4 = 0f;
        float num5 = 0f;
        float num6 = 0f;
        float num7 = 0f;
        float num8 = MinVertexDistance * MinVertexDistance;
        if (DrawForwards)
        {
            // Forward drawing keeps points within LifeTime of the oldest point, walking to the
            // buffer end then wrapping to slot 0.
            float num9 = Points[num2].Time + LifeTime;
            for (int i = num2; (num2 > pointCnt || i <= pointCnt) && i < NumPoints && num3 < _lineRenderer.positionCount; i++)
            {
                if (Points[i].Time < num9 && MyExtensions.SquareDistance(Points[i].Pos, vector) >= num8)
                {
                    vector = Points[i].Pos;
                    _lineRenderer.SetPosition(num3, vector);
                    num3++;
                }
            }
            if (num2 > 0)
            {
                for (int j = 0; j < num2 && num3 < _lineRenderer.positionCount; j++)
                {
                    if (Points[j].Time < num9 && MyExtensions.SquareDistance(Points[j].Pos, vector) >= num8)
                    {
                        vector = Points[j].Pos;
                        _lineRenderer.SetPosition(num3, vector);
                        num3++;
                    }
                }
            }
        }
        else
        {
            float num10 = time2;
            float num11 = 0f;
            // Backward drawing walks from newest to oldest, dropping expired points and ones
            // closer than MinVertexDistance, and sums the drawn length in num4.
            for (int num12 = pointCnt - 1; num12 >= 0 && num3 < _lineRenderer.positionCount; num12--)
            {
                float time3 = Points[num12].Time;
                if (time3 <= num)
                {
                    continue;
                }
                float num13 = MyExtensions.SquareDistance(Points[num12].Pos, vector);
                if (!(num13 >= num8))
                {
                    continue;
                }
                vector = Points[num12].Pos;
                _lineRenderer.SetPosition(num3, vector);
                num4 += MathHelper.FastestSqrt(num13);
                num3++;
                float num14 = time2 - time3;
                float num15 = time2 - num10;
                // Each threshold is set once, at the first segment reaching that age, by
                // interpolating its distance along the segment; zero marks it as not yet found.
                if (num5 == 0f && time2 - time3 >= FadeInTime)
                {
                    num5 = MathHelper.MapValueOntoRange(FadeInTime, num15, num14, num11, num4);
                }
                if (num6 == 0f && time2 - time3 >= FadeOutTime)
                {
                    num6 = MathHelper.MapValueOntoRange(FadeOutTime, num15, num14, num11, num4);
                }
                if (num7 == 0f && time2 - time3 >= EndTime)
                {
                    num7 = MathHelper.MapValueOntoRange(EndTime, num15, num14, num11, num4);
                }
                num10 = time3;
                num11 = num4;
            }
            if (_numRecorded > NumPoints)
            {
                // Continues into the older half of a wrapped buffer, from the end down to just
                // past pointCnt.
                for (int num16 = NumPoints - 1; num16 > pointCnt && num3 < _lineRenderer.positionCount; num16--)
                {
                    float time4 = Points[num16].Time;
                    if (time4 <= num)
                    {
                        continue;
                    }
                    float num17 = MyExtensions.SquareDistance(Points[num16].Pos, vector);
                    if (!(num17 >= num8))
                    {
                        continue;
                    }
                    vector = Points[num16].Pos;
                    _lineRenderer.SetPosition(num3, vector);
                    num4 += MathHelper.FastestSqrt(num17);
                    num3++;
                    float num18 = time2 - time4;
                    float num19 = time2 - num10;
                    if (num5 == 0f && time2 - time4 >= FadeInTime)
                    {
                        num5 = MathHelper.MapValueOntoRange(FadeInTime, num19, num18, num11, num4);
                    }
                    if (num6 == 0f && time2 - time4 >= FadeOutTime)
                    {
                        num6 = MathHelper.MapValueOntoRange(FadeOutTime, num19, num18, num11, num4);
                    }
                    if (num7 == 0f && time2 - time4 >= EndTime)
                    {
                        num7 = MathHelper.MapValueOntoRange(EndTime, num19, num18, num11, num4);
                    }
                    num10 = time4;
                    num11 = num4;
                }
            }
        }
        // Unused positions are filled by moving drawn points to the tail and repeating the first
        // point at the head, so stale vertices never show.
        int num20 = num3 - 1;
        int num21 = _lineRenderer.positionCount - num3;
        if (num21 > 0)
        {
            for (int num22 = num20; num22 >= 0; num22--)
            {
                _lineRenderer.SetPosition(num22 + num21, _lineRenderer.GetPosition(num22));
            }
            for (int k = 0; k < num21; k++)
            {
                _lineRenderer.SetPosition(k, end);
            }
        }
        // Needs exactly four alpha keys: fade in to full, hold, fade out to zero. Key times are
        // fractions of the drawn length.
        if (UpdateGradient && _lineRenderer.colorGradient.alphaKeys.Length == 4 && num4 > 0f)
        {
            Gradient colorGradient = _lineRenderer.colorGradient;
            GradientAlphaKey[] alphaKeys = colorGradient.alphaKeys;
            alphaKeys[0].time = 0f;
            alphaKeys[0].alpha = 0f;
            alphaKeys[1].time = num5 / num4;
            alphaKeys[1].alpha = _maxAlpha;
            alphaKeys[2].time = num6 / num4;
            alphaKeys[2].alpha = _maxAlpha;
            alphaKeys[3].time = num7 / num4;
            alphaKeys[3].alpha = 0f;
            // colorGradient returns a copy, so the edited gradient must be assigned back.
            colorGradient.SetKeys(_lineRenderer.colorGradient.colorKeys, alphaKeys);
            _lineRenderer.colorGradient = colorGradient;
        }
    }

    public void ResetTrail()
    {
        _numRecorded = 0;
        pointCnt = 0;
        _isEmpty = true;
        // Zeroes times so old points count as expired; slot objects are kept for reuse.
        for (int i = 0; i < numCreated; i++)
        {
            Points[i].Time = 0f;
        }
    }

    public void RecordTrailPos(Vector3 pos, float time)
    {
        // The first point after a reset goes into slot 0 rather than advancing.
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
        if (pointData == null)
        {
            pointData = new PointData();
            // numCreated counts allocated slots, capped at the buffer size.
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
        RecordTrailPos(base.transform.position, time);
        DrawLines(time);
    }
}
