/*
 * Moves a child block down through each obstacle's vertical span in a shared cycle while the
 * obstacle itself bobs up and down. Static timers, height bounds and a frame stamp are shared by
 * every instance: Awake widens the global lowest and highest heights, Start derives the move
 * duration and starts the first move timer, and the first Update each frame switches the shared
 * state between moving and resting. Each instance then places its child by the shared move
 * fraction and hides it once it leaves the bottom of its span. Nested blocks share one wobble
 * phase.
 */
using DarkTonic.MasterAudio;
using Peltelix.Core;
using UnityEngine;

public class TronBlockObstacle : MonoBehaviour
{
    private static GameTimer _globalMoveTimer = null;
    private static GameTimer _globalRestTimer = null;
    private static int _numBlocks = 0;
    public Transform ChildObject;
    
    public float ChildObjectScaleY = .07f;
    public float MoveSpeed = 1;
    public float RestDuration;
    public bool PlaySound = true;
    public AmbientSound AmbientSound;
    public float WobbleDuration = 3;
    public float WobbleHeight = .5f;
    private float _wobbleRate = 1;

    private Vector3 _minPos;
    private Vector3 _maxPos;
    private static float _globalMinY;
    private static float _globalMaxY;
    private float _minY;
    private float _maxY;
    private float _moveDuration;
    private bool _isMoving;
    private static bool _globalIsMoving;
    private Vector3 _basePos;
    private float _wobbleOffset = 0;
    private bool _hasWobbleOffset = false;

    public bool UseLocalPos = false;

    void Awake()
    {
        _basePos = transform.position;
        // The local bottom and top centres of the block are turned into world points, then padded
        // by WobbleHeight so the range covers the bob.
        _minPos = new Vector3(0, -0.5f, 0);
        _maxPos = new Vector3(0, 0.5f, 0);

        _minPos = transform.TransformPoint(_minPos);
        _maxPos = transform.TransformPoint(_maxPos);

        _maxPos.y += WobbleHeight;
        _minPos.y -= WobbleHeight;
        _minY = _minPos.y;
        _maxY = _maxPos.y;
        // The first block to awake seeds the global range and later ones only widen it; blocks
        // spanning -1..1 and 0..3 give a global range of -1..3.
        if (_numBlocks == 0)
        {
            _globalMinY = _minPos.y;
            _globalMaxY = _maxPos.y;
        }
        else
        {
            _globalMinY = Mathf.Min(_minPos.y, _globalMinY);
            _globalMaxY = Mathf.Max(_maxPos.y, _globalMaxY);
        }

        // The rate is wobble cycles per second; a WobbleDuration of 0 gives rate 0, so the cosine
        // stays at 1 and the block sits WobbleHeight above its base.
        _wobbleRate = WobbleDuration > 0 ? 1 / WobbleDuration : 0;
        
        _numBlocks++;
    }

    void OnDestroy()
    {
        // Destroying any block clears both shared timers; the next Update then switches phase at
        // once, and a later Start begins a new move timer.
        _numBlocks = Mathf.Max(0, _numBlocks - 1);
        _globalRestTimer = null;
        _globalMoveTimer = null;
    }

    // Use this for initialization
    void Start()
    {
        if (AmbientSound != null)
        {
            AmbientSound.enabled = PlaySound;
        }

        // Every block crosses the same global span, so MoveSpeed 1 over -1..3 gives a 4 second
        // move; with UseLocalPos, MoveSpeed is used directly as the duration.
        float distance =  _globalMaxY - _globalMinY; 
        
        _maxPos.y = _globalMaxY;
        _minPos.y = _globalMinY;
        _moveDuration = distance / MoveSpeed;
        if (UseLocalPos)
        {
            _moveDuration = MoveSpeed;
        }

        // Only the first block to start creates the move timer; later blocks join the cycle at its
        // current phase.
        if (_globalMoveTimer == null)
        {
            _globalIsMoving = true;
            _globalMoveTimer = new GameTimer(_moveDuration);
        }

        _isMoving = _globalIsMoving;

        float addedScaleY = ChildObjectScaleY;
        // Dividing by the y scales of this transform and every ancestor cancels them, so 0.07
        // under scales 2 and 0.5 gives 0.07 / 2 / 0.5 = 0.07.
        for (Transform par = transform; par != null; par = par.parent)
        {
            addedScaleY /= par.localScale.y;
        }
        ChildObject.localScale = ChildObject.localScale.SetY(addedScaleY);

        // A parent block that already chose an offset passes it down, or else takes this one's
        // random offset, so nested blocks bob together.
        if (!_hasWobbleOffset)
        {
            _wobbleOffset = Random.Range(0, WobbleDuration);

            if (transform.parent != null)
            {
                var parentBlock = transform.parent.GetComponent<TronBlockObstacle>();
                if (parentBlock != null)
                {
                    if (parentBlock._hasWobbleOffset)
                    {
                        _wobbleOffset = parentBlock._wobbleOffset;
                    }
                    else
                    {
                        parentBlock._wobbleOffset = _wobbleOffset;
                        parentBlock._hasWobbleOffset = true;
                    }
                }
            }

            _hasWobbleOffset = true;
        }
        
        UpdateWobble();

        if (UseLocalPos)
        {
            ChildObject.localPosition = Vector3.Lerp(new Vector3(0, 0.5f, 0), new Vector3(0, -0.5f, 0), _globalMoveTimer.ElapsedFraction);
        }
        else
        {
            ChildObject.position = Vector3.Lerp(_maxPos, _minPos, _globalMoveTimer.ElapsedFraction);
        }
    }

    void UpdateWobble()
    {
        // Height is the base plus cos(2π × rate × (time + offset)) × WobbleHeight, so the offset
        // puts separate blocks out of step.
        transform.position = _basePos.SetY(_basePos.y + Mathf.Cos((GameTime.CurrentTime + _wobbleOffset) * Mathf.PI * 2 * _wobbleRate) * WobbleHeight );
    }

    static int _lastFrameUpdate = -1;
    
    // Update is called once per frame
    void Update()
    {
        UpdateWobble();

        // The static frame stamp lets only the first block updated each frame advance the shared
        // timers, so that block's RestDuration sets the rest length.
        if (Time.frameCount > _lastFrameUpdate)
        {
            _lastFrameUpdate = Time.frameCount;
            if (_globalIsMoving)
            {
                if (_globalMoveTimer == null || _globalMoveTimer.Expired)
                {
                    _globalIsMoving = false;
                    _globalRestTimer = new GameTimer(RestDuration);
                }
            }
            else
            {
                if (_globalRestTimer == null || _globalRestTimer.Expired)
                {
                    _globalIsMoving = true;
                    _globalMoveTimer = new GameTimer(_moveDuration);
                }
            }
        }
        
        if (_globalIsMoving)
        {
            if (UseLocalPos)
            {
                // The child slides from the top (0.5) to the bottom (-0.5) of the block as the
                // move fraction goes from 0 to 1.
                ChildObject.localPosition = Vector3.Lerp(new Vector3(0, 0.5f, 0), new Vector3(0, -0.5f, 0),  _globalMoveTimer.ElapsedFraction);
            }
            else
            {
                ChildObject.position = Vector3.Lerp(_maxPos, _minPos, _globalMoveTimer.ElapsedFraction);
            }

            // A hidden child reappears once it is back within the local range of -0.5 to 0.5 and
            // hides again after passing below -0.5; during rest it stays hidden.
            if (!_isMoving)
            {
                if (ChildObject.localPosition.y <= 0.5f && ChildObject.localPosition.y >= -0.5f)
                {
                    ChildObject.gameObject.SetActive(true);
                    _isMoving = true;
                }
            }
            else if(_isMoving)
            {
                if (ChildObject.localPosition.y < -0.5f)
                {
                    ChildObject.gameObject.SetActive(false);
                    _isMoving = false;
                }
            }
        }
        else
        {
            if (_isMoving)
            {
                _isMoving = false;
                ChildObject.gameObject.SetActive(false);
            }
        }
    }
}
