/*
 * Moves and turns a camera rig from Rewired player input. Update reads stick axes into a target
 * position and rotation, then eases the transform toward them every frame. A separate camera
 * transform can also be pulled along its own forward axis.
 */
using UnityEngine;
using Rewired;

public class SimpleXComCam : MonoBehaviour
{
    /// <summary>
    /// The target the transform eases toward. Init sets it along with the target rotation, and
    /// Start seeds both from the current transform.
    /// </summary>
    public Vector3 position;

    private Quaternion rotation;
    public float MoveSpeed = 9;
    public float PullInOutSpeed = 9;
    [System.NonSerialized]
    public Player PlayerInput;

    public Transform myCamera;
    public AnimationCurve StickAxisCurve;

    public bool alignMovementToWorldAxis;
    // Start is called before the first frame update
    void Start()
    {
        Init(transform.position, transform.rotation);
    }

    public void Init(Vector3 aposition, Quaternion arotation)
    {
        position = aposition;
        rotation = arotation;
    }

    // Update is called once per frame
    void Update()
    {
        if (PlayerInput == null && FindObjectOfType<PlayerCamera>() == null) {
            return;
        }
        // while held, let the SizeModal handle XCom Keyscrolling
        if (!PlayerInput.GetButton("BrushSizeModal")) {
            float horizontalInput = PlayerInput.GetAxis("AimHoriz0");
            float verticalInput = PlayerInput.GetAxis("AimVert0");
            // The horizontal stick drives the rig's backward axis and the vertical stick drives
            // its right axis.
            Vector3 rawVelocity = (transform.forward * -horizontalInput) + (transform.right * verticalInput);
            Vector3 directionVelocity = rawVelocity.normalized;
            float magnitude = rawVelocity.magnitude;
            // The stick magnitude is reshaped by StickAxisCurve before it scales the movement.
            magnitude = StickAxisCurve.Evaluate(Mathf.Abs(magnitude)) * Mathf.Sign(magnitude);
            // Snaps the direction to whichever of eight world directions has the smallest angle to
            // it, keeping the curved magnitude.
            if (alignMovementToWorldAxis) {
                // find which of right, left, up, down, diagonals is closest
                int closestFacingIdx = -1;
                float closestFacingAngle = 0;
                var diag = Vector3.right + Vector3.forward;
                diag.Normalize();
                var altdiag = Vector3.right - Vector3.forward;
                altdiag.Normalize();
                var allFacings = new Vector3[] { Vector3.right, -Vector3.right, Vector3.forward, -Vector3.forward, diag, -diag, altdiag, -altdiag };
                for (int i = 0; i < allFacings.Length; i++) {
                    var facing = allFacings[i];
                    float angle = Vector3.Angle(directionVelocity, facing);
                    if (closestFacingIdx == -1 || closestFacingAngle > angle) {
                        closestFacingIdx = i;
                        closestFacingAngle = angle;
                    }
                }

                rawVelocity = allFacings[closestFacingIdx] * magnitude;
            }
            rawVelocity = rawVelocity.normalized * magnitude;

            // At a curved magnitude of 1 the target moves MoveSpeed units per second.
            position += (rawVelocity * MoveSpeed) * Time.deltaTime;

            Vector3 cameraPullVelocity = PlayerInput.GetAxis("CamInOut") * myCamera.forward;
            float pullmagnitude = cameraPullVelocity.magnitude;
            pullmagnitude = StickAxisCurve.Evaluate(Mathf.Abs(pullmagnitude)) * Mathf.Sign(pullmagnitude);
            // The pull moves the camera transform directly, scaled by PullInOutSpeed and frame
            // time.
            myCamera.position += (cameraPullVelocity) * PullInOutSpeed * Time.deltaTime;

            Vector3 edit = rotation.eulerAngles;
            if (PlayerInput.GetButtonDown("SwivelLeft")) {
                // The swivel is applied once when the button is pressed, not on every frame it
                // is held.
                edit.y += 90;
            }
            if (PlayerInput.GetButtonDown("SwivelRight")) {
                edit.y -= 90;
            }
            // rotation can also be done manually with the CamRotate axis
            edit.y += PlayerInput.GetAxis("CamRotate") * 3;
            rotation.eulerAngles = edit;
        }

        // Fixed lerp factors per frame: the position closes 90% of the remaining gap and the
        // rotation 50% each frame. This easing still runs while BrushSizeModal is held.
        transform.position = Vector3.Lerp(transform.position, position, 0.9f);
        transform.rotation = Quaternion.Lerp(transform.rotation, rotation, 0.5f);
    }
}
