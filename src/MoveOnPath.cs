/*
 * Moves a target transform along the nodes of an iTween path. It either lerps segment by segment
 * between adjacent nodes or evaluates the whole path at once, eased by AnimCurve and with an
 * optional rest at each end point. Start, or DoInit, caches the nodes and places the target;
 * Update then advances the move timer, and AssignNextNode picks the next node according to the
 * move mode and direction. With DontCacheLocal and IsLocal, nodes are stored local and converted
 * to world space on every use, so the path follows this transform. Runs in edit mode as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class MoveOnPath : iTweenPath
{
    public float MoveSpeed = 10;
    public float RestDuration = 1;
    private List<Vector3> _nodes = new List<Vector3>();
    private int _nextNodeIndex = 0;

    public Action OnPathEnded;

    public bool PlayOnce;
    public bool Reverse;
    public int StartNodeIndex;
    int _nodeIndex = 0;
    public enum EMoveMode { Loop, PingPong, Cycle}
    public EMoveMode MoveMode = EMoveMode.PingPong;
    public bool EvaluateEntirePath;
    public float StartDelay;

    private GameTimer _moveTimer;
    public AnimationCurve AnimCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
    GameTimer _restTimer;
    GameTimer _startTimer;
    
    public Transform TargetObject;
    bool _startedReverse;
    [Range(0f, 1f)]
    public float DebugRatio;

    public bool IsAtStart()
    {
        Vector3 worldPos = _nodes[_nodeIndex];
        if (DontCacheLocal && IsLocal)
        {
            worldPos = transform.TransformPoint(worldPos);
        }
        // True only when the current node is the start node, the direction matches the initial one
        // and the target is within 0.2 units of that node.
        return _nodeIndex == StartNodeIndex && Reverse == _startedReverse && Vector3.Distance(worldPos, TargetObject.position) < 0.2f;
    }
    
    void Start()
    {
        DoInit();
    }

    public void DoInit()
    {
        // The initial direction is recorded before PingPong flips it, for IsAtStart, Restart and
        // the round-trip notification.
        _startedReverse = Reverse;
        InitPath();
        _nodes = GetNodes();

        StartPath();
    }

    void StartPath()
    {
        // Clamps the start index into range, for example 7 on a 4-node path becomes 3.
        _nodeIndex = Mathf.Clamp(StartNodeIndex, 0, _nodes.Count - 1);  
        _nextNodeIndex = Reverse ? _nodeIndex - 1 : _nodeIndex + 1;
        if (_nextNodeIndex < 0)
        {
            _nextNodeIndex = _nodes.Count - 1;
        }
        else if (_nextNodeIndex >= _nodes.Count)
        {
            _nextNodeIndex = 0;
        }

        AssignNextNode(true);
        
        if (DontCacheLocal && IsLocal)
        {
            TargetObject.position = transform.TransformPoint(_nodes[_nodeIndex]);
        }
        else
        {
            TargetObject.position = _nodes[_nodeIndex];
        }

        if (StartDelay > 0)
        {
            _startTimer = new GameTimer(StartDelay);
            // Freezes movement until the start delay expires; Update resumes it.
            _moveTimer.Pause();
        }
    }

    /// <summary>
    /// Advances to the next node, except on the first call, and computes its successor and the
    /// segment timer. Segment time is distance divided by MoveSpeed, for example 20 units at speed
    /// 10 gives 2 seconds.
    /// </summary>
    void AssignNextNode(bool isStart)
    {
        if (!isStart)
        {
            _nodeIndex = _nextNodeIndex;
            
            if (MoveMode == EMoveMode.PingPong)
            {
                // PingPong flips direction on reaching either end node, so the successor steps
                // back inward.
                if (Reverse && _nodeIndex <= 0)
                {
                    Reverse = false;
                }
                else if (!Reverse && _nodeIndex >= (_nodes.Count - 1))
                {
                    Reverse = true;
                }
            }
        }
        

        _nextNodeIndex = Reverse ? _nodeIndex - 1 : _nodeIndex + 1;
        // Loop with a closed path wraps past the end node, for example 4 nodes wrap forward from 3
        // to 1 instead of 0, and backward from 0 to 2 instead of 3; other modes wrap to the
        // opposite end.
        bool doLoop = MoveMode == EMoveMode.Loop && CloseLoop;
        if (_nextNodeIndex < 0)
        {
            _nextNodeIndex = _nodes.Count - (doLoop ? 2 : 1);
        }
        else if (_nextNodeIndex >= _nodes.Count)
        {
            _nextNodeIndex = doLoop ? 1 : 0;
        }

        
        Vector3 localPos = _nodes[_nodeIndex];
        Vector3 localNextPos = _nodes[_nextNodeIndex];
        
        Vector3 worldPos = localPos;
        Vector3 worldNextPos = localNextPos;
        if (DontCacheLocal && IsLocal)
        {
            worldPos = transform.TransformPoint(localPos);
            worldNextPos = transform.TransformPoint(localNextPos);
        }
        
        

        if (EvaluateEntirePath)
        {
            // Whole-path mode times a full traversal, for example TotalLength 50 at speed 10 gives
            // 5 seconds.
            _moveTimer = new GameTimer(TotalLength / MoveSpeed);
        }
        else
        {
            float maxDuration = Vector3.Distance(worldPos, worldNextPos) / MoveSpeed;
            _moveTimer = new GameTimer(maxDuration);
        }
    }

    void Update()
    {
        if (_startTimer != null)
        {
            if (_startTimer.Expired)
            {
                _startTimer = null;
                _moveTimer.Resume();
            }
            else
            {
                // Nothing moves while the start delay runs.
                return;
            }
        }

        float fraction = _moveTimer.ElapsedFraction;
        float easedFraction = AnimCurve.Evaluate(fraction);
        if (EvaluateEntirePath)
        {
            // Reverse direction runs the eased fraction backwards along the path.
            TargetObject.position = GetPosition(Reverse ? (1f - easedFraction) : easedFraction, true);

            if (easedFraction >= 1)
            {
                // At the end, the first frame starts the rest timer and later frames wait for it;
                // with RestDuration 0 the next pass starts at once.
                if (_restTimer == null && RestDuration > 0)
                {
                    _restTimer = new GameTimer(RestDuration);
                }
                else if (RestDuration == 0 || _restTimer.Expired)
                {
                    _restTimer = null;
                    _moveTimer.Start(TotalLength / MoveSpeed);

                    if (MoveMode == EMoveMode.PingPong)
                    {
                        Reverse = !Reverse;
                    }

                    if (PlayOnce)
                    {
                        // PlayOnce disables updates after the first pass, but the end callback
                        // below still runs this frame.
                        enabled = false;
                    }

                    if (OnPathEnded != null)
                    {
                        bool notify = false;
                        if (MoveMode == EMoveMode.PingPong)
                        {
                            // In PingPong, the end callback fires only after a full round trip,
                            // once the direction is back to the starting one.
                            if (Reverse == _startedReverse)
                            {
                                notify = true;
                            }
                        }
                        else
                        {
                            notify = true;
                        }
                        
                        if (notify)
                        {
                            OnPathEnded();
                        }
                    }
                }
            }
        }
        else if(_nodeIndex >= 0 && _nodeIndex < _nodes.Count 
                                && _nextNodeIndex >= 0 && _nextNodeIndex < _nodes.Count)
        {
            Vector3 localPos = _nodes[_nodeIndex];
            Vector3 localNextPos = _nodes[_nextNodeIndex];
            
            Vector3 worldPos = localPos;
            Vector3 worldNextPos = localNextPos;
            if (DontCacheLocal && IsLocal)
            {
                worldPos = transform.TransformPoint(localPos);
                worldNextPos = transform.TransformPoint(localNextPos);
            }

            TargetObject.position = Vector3.Lerp(worldPos, worldNextPos, easedFraction);

            // Uses the raw timer fraction, so resting starts when time is up even if the curve
            // does not end at 1.
            if (fraction >= 1f)
            {
                if (_restTimer == null && RestDuration > 0)
                {
                    _restTimer = new GameTimer(RestDuration);
                }
                else if(RestDuration == 0 || _restTimer.Expired)
                {
                    _restTimer = null;
                    AssignNextNode(false);
                }
            }
        }

        
    }

    public void Restart()
    {
        // Restores the initial direction and places the target back on the start node.
        Reverse = _startedReverse;
        StartPath();
    }
}
