/*
 * Lets the player steer a hole around the course while a ball sits in it, then launch the ball
 * when the hole reaches an exit trigger. BallEnterHole starts the MoveHole coroutine. Each frame
 * it turns the aim axes into a camera-relative horizontal step and eases speed up or down. It
 * sphere-casts the step against the HoleWall and Default layers, sliding along a hit mesh wall,
 * then refreshes the hole and pins the ball to the warp point until the warp point's InitialDelay
 * runs out. Touching a MoveHoleExit while a ball is held ends steering, launches the ball and
 * sends the hole back to its start. _ball marks that a ball is held, and OnResetMap is subscribed
 * only while steering can be undone.
 */
using UnityEngine;

public class PlayerMoveableObject : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Shared by every instance. Raised when steering starts in MoveHole, and raised when it ends,
    /// either by timeout or by reaching an exit.
    /// </summary>
    public static System.Action OnBallEnteredMovingHole;
    public static System.Action OnBallExitMovingHole;
    public System.Collections.Generic.List<TerrainTile.ETileType> AllowedTiles = new System.Collections.Generic.List<TerrainTile.ETileType>();
    /// <summary>
    /// Top speed that the working speed approaches. Acceleration and Deceleration are units per
    /// second of change in that speed. With the defaults, reaching full speed from rest takes 2
    /// seconds and stopping takes 1 second.
    /// </summary>
    public float MoveSpeed = 1f;
    public float Acceleration = 0.5f;
    public float Deceleration = 1f;
    /// <summary>
    /// Captured once in Start; both a map reset and ResetPos return the hole here.
    /// </summary>
    private UnityEngine.Vector3 _startPos;
    private void Start() {
        _startPos = transform.position;
    }
    private void OnDestroy() {
        // GameScene.OnResetMap is static, so without this removal a destroyed hole would still be
        // called on reset. Removing with a new delegate works because delegates compare by target
        // and method.
        GameScene.OnResetMap -= new GameScene.OnResetMapDelegate(OnResetMap);
    }
    /// <summary>
    /// Non-null only while a ball is being carried. OnTriggerEnter acts only then, and OnResetMap
    /// uses it to tell whether the camera was locked.
    /// </summary>
    private GolfBall _ball;
    public void BallEnterHole(GolfBall ball) {
        StartCoroutine(MoveHole(ball));
    }
    /// <summary>
    /// Undoes steering. It restores the start position and refreshes the hole mesh and the scene's
    /// record of it. It unlocks the camera only if a ball was held, then stops any running MoveHole
    /// or ResetPos coroutine.
    /// </summary>
    void OnResetMap()
    {
        transform.position = _startPos;
        GolfHole hole = GetComponent<GolfHole>();
        hole.UpdateMesh();
        GameScene.UpdateHole(hole);

        if (_ball != null) {
            PlayerCamera.Instance.AllowMovingCamera = true;
        }

        StopAllCoroutines();
        _ball = null;
    }
    private System.Collections.IEnumerator MoveHole(GolfBall ball) {
        _ball = ball;
        // Removing before adding keeps exactly one subscription, even when a ball enters this hole
        // several times.
        GameScene.OnResetMap -= new GameScene.OnResetMapDelegate(OnResetMap);
        GameScene.OnResetMap += new GameScene.OnResetMapDelegate(OnResetMap);
        
        PlayerCamera.Instance.LookAtTarget(base.transform, true);
        PlayerCamera.Instance.AllowMovingCamera = false;
        
        var hole = GetComponent<GolfHole>();
        // Steering lasts exactly the warp point's InitialDelay. There is no early end here apart
        // from OnTriggerEnter or a map reset stopping the coroutine.
        GameTimer activeTimer = new GameTimer(hole.WarpPoint.InitialDelay);
        
        if(OnBallEnteredMovingHole != null) {
            OnBallEnteredMovingHole();
        }

        float moveSpeed = 0f;
        Vector3 lastMoveAxis = Vector3.zero;
        // The cast sphere is 10% wider than the hole, so walls are caught slightly before the hole
        // edge reaches them.
        float holeRadius = hole.ActualRadius * 1.1f;
        while(!activeTimer.Expired) {
            float horiz = GameScene.CurrentPlayer.PlayerInput.GetAxis("AimHoriz");
            float vert = GameScene.CurrentPlayer.PlayerInput.GetAxis("AimVert");
            Vector3 fwd = PlayerCamera.Instance.transform.forward;
            Vector3 right = PlayerCamera.Instance.transform.right;
            // Flattening to the ground plane and renormalizing keeps stick input horizontal
            // whatever the camera pitch. For example, a forward of (0,-0.707,0.707) becomes
            // (0,0,1).
            fwd.y = right.y = 0;
            fwd.Normalize();
            right.Normalize();

            // The absolute value stops a negative sensitivity setting from reversing the movement.
            float camMoveSpeed = Mathf.Abs(GameData.ControllerLookSensitivityX) * 0.01f;
            Vector3 moveAxis = horiz * right + vert * fwd;
            if(moveAxis.sqrMagnitude > 0) {
                // Pushing more than 90 degrees away from the previous direction (negative dot
                // product) drops speed to zero. For example, moving right and then pushing left
                // restarts from rest instead of carrying momentum the wrong way.
                if(moveSpeed > 0 && lastMoveAxis.sqrMagnitude > 0 && Vector3.Dot(moveAxis, lastMoveAxis) < 0) {
                    moveSpeed = 0;
                }

                moveSpeed = Mathf.MoveTowards(moveSpeed, MoveSpeed, Acceleration * TimeHelper.GameTime.DeltaTime);
                lastMoveAxis = moveAxis;
            } else {
                // With no input the hole coasts along its last direction while slowing. The last
                // direction is cleared once speed hits zero, so the reversal test never compares
                // against a stale direction.
                moveSpeed = Mathf.MoveTowards(moveSpeed, 0, Deceleration * TimeHelper.GameTime.DeltaTime);
                moveAxis = lastMoveAxis;

                if(moveSpeed == 0) {
                    lastMoveAxis = Vector3.zero;
                }
            }

            // A zero moveSpeed or a zero lastMoveAxis gives a zero step, so the hole stays put
            // that frame.
            Vector3 delta = moveAxis * PlayerCamera.Instance.PanSpeed * moveSpeed * camMoveSpeed * TimeHelper.GameTime.DeltaTime;
            Vector3 centerOffset = new Vector3(0f, 0.5f, 0f);
            Vector3 newPos = transform.position + delta;

            // Raycast for collision.
            int mask = MiscHelper.GetLayerMask("HoleWall") | MiscHelper.GetLayerMask("Default");
            RaycastHit hit;
            // The cast looks ahead half a radius beyond this frame's step length, from a point
            // raised 0.5 units.
            if(Physics.SphereCast(new Ray(transform.position + centerOffset, delta.normalized), holeRadius, out hit, holeRadius * 0.5f + delta.magnitude, mask)) {
                // Only mesh colliders with a mesh are handled. Any other hit leaves the hole where
                // it is this frame.
                MeshCollider hitCollider = hit.collider as MeshCollider;
                if(hitCollider != null && hitCollider.sharedMesh != null) {
                    Mesh mesh = hitCollider.sharedMesh;
                    Vector3[] vertices = mesh.vertices;
                    int[] triangles = mesh.triangles;

                    // Get the wall's line.
                    Vector3 p0 = vertices[triangles[hit.triangleIndex * 3 + 0]];
                    Vector3 p1 = vertices[triangles[hit.triangleIndex * 3 + 1]];
                    Vector3 p2 = vertices[triangles[hit.triangleIndex * 3 + 2]];
                    Vector3 bary = hit.barycentricCoordinate;

                    Transform t = hit.collider.transform;
                    p0 = t.TransformPoint(p0);
                    p1 = t.TransformPoint(p1);
                    p2 = t.TransformPoint(p2);

                    Vector3 lineStart = p0;
                    // If p1 lies straight above or below p0, the edge p0-p1 has no horizontal
                    // direction, so p2 gives the wall line instead. Both ends are then put at the
                    // hole's height.
                    Vector3 lineEnd = (Mathf.Approximately(p1.x, p0.x) && Mathf.Approximately(p1.z, p0.z)) ? p2 : p1;
                    lineEnd.y = lineStart.y = transform.position.y;
                    
                    // Project onto the line, and move the object on top of the line.
                    float distToMove = Mathf.Max(0f, hit.distance - holeRadius);
                    transform.position += delta.normalized * distToMove * 0.95f;
                    
                    // Handle any leftover movement by projecting it along the wall's line.
                    float leftoverDist = delta.magnitude - distToMove;
                    if(leftoverDist > 0) {
                        delta = delta.normalized * leftoverDist;
                        Vector3 wallDir = (lineEnd - lineStart).normalized;
                        // Keeps only the part of the leftover running along the wall and drops the
                        // part pushing into it. For example, wall direction (1,0,0) and leftover
                        // (0.3,0,0.4) give a slide of (0.3,0,0).
                        Vector3 wallSide = Vector3.Project(delta, wallDir);
                        Vector3 otherSide = Vector3.Project(delta, -wallDir);
                        delta = wallSide;

                        // Do another raycast using the new delta.
                        newPos = transform.position + delta;
                        // The slide is applied only when this second cast is clear; otherwise the
                        // hole stays at its stopping point.
                        if(!Physics.SphereCast(new Ray(transform.position, delta.normalized), holeRadius, out hit, holeRadius + delta.magnitude, mask)) {
                            // We have no further collisions, so move to the final position.
                            transform.position = newPos;
                        }
                    }

                }
            } else {
                transform.position = newPos;
            }

            // The hole is revalidated and redrawn every frame, even when it did not move, and the
            // held ball is kept on the warp point.
            hole.TestValidity();
            hole.UpdateMesh();
            GameScene.UpdateHole(hole);

            if (_ball != null)
            {
                _ball.transform.position = hole.WarpPoint.transform.position;
            }

            yield return null;
        }
        
        if(OnBallExitMovingHole != null) {
            OnBallExitMovingHole();
        }

        // Normal timeout: the camera returns to the ball and is unlocked. The reset subscription
        // is left in place.
        PlayerCamera.Instance.LookAtTarget(PlayerCamera.Instance.Ball.transform, false);
        PlayerCamera.Instance.AllowMovingCamera = true;

        _ball = null;
    }

    private void OnTriggerEnter(UnityEngine.Collider other) {
        var exit = other.GetComponent<MoveHoleExit>();
        // Acts only on an exit trigger while a ball is held, so touching an exit with an empty
        // hole does nothing.
        if(exit != null && _ball != null) {

            // Stops MoveHole, so it no longer moves the hole or pins the ball.
            StopAllCoroutines();
            var hole = GetComponent<GolfHole>();
            transform.position = exit.transform.position;
            hole.TestValidity();
            hole.UpdateMesh();
            GameScene.UpdateHole(hole);

            // Copies the exit's launch vector onto this hole. For example, an exit launch point at
            // (10,0,0) with its target at (10,5,3) gives an offset of (0,5,3), which is added to
            // the warp point.
            hole.WarpPoint.LaunchTarget.position = hole.WarpPoint.transform.position + exit.LaunchPoint.LaunchTarget.position - exit.LaunchPoint.transform.position;
            hole.WarpPoint.LaunchSpeed = exit.LaunchPoint.LaunchSpeed;
            _ball.transform.position = hole.WarpPoint.transform.position + new UnityEngine.Vector3(0, hole.WarpPoint.LaunchOffsetY, 0);
            // Unsubscribing before the launch means a later map reset cannot pull the hole back or
            // clear a ball that has already left.
            GameScene.OnResetMap -= new GameScene.OnResetMapDelegate(OnResetMap);
            _ball.LaunchFromHole();
            _ball = null;
            
            if(OnBallExitMovingHole != null) {
                OnBallExitMovingHole();
            }

            PlayerCamera.Instance.LookAtTarget(PlayerCamera.Instance.Ball.transform, false);
            PlayerCamera.Instance.AllowMovingCamera = true;

            // Starts only after _ball is cleared, so a trigger touched during the reset is
            // ignored.
            StartCoroutine(ResetPos());
        }
    }

    /// <summary>
    /// Shrinks the hole, then checks once per frame until its SphereCollider is enabled, before
    /// moving it home and growing it again. If the collider is already enabled, no frame is waited.
    /// </summary>
    private System.Collections.IEnumerator ResetPos() {
        var hole = GetComponent<GolfHole>();
        hole.Shrink(false);

        while(!hole.SphereCollider.enabled) {
            yield return null;
        }

        transform.position = _startPos;
        hole.Grow(0f);
    }
}
