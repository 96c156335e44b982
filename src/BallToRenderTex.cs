using UnityEngine;

// Spin a ball and render it to a render texture for use in the main menu.

public class BallToRenderTex : MonoBehaviour
{
    public MeshRenderer BallRenderer;

    public Camera       Camera;

    public RenderTexture    renderTexture;
    
    public float        RotateSpeed = 50;

    public Vector3      RotateAxis = Vector3.right;

    void Update()
    {
        // Spins around the ball's own centre. RotateSpeed is degrees per second, so 50 gives one
        // turn in about 7.2 s.
        BallRenderer.transform.RotateAround( BallRenderer.transform.position, RotateAxis, RotateSpeed * Time.deltaTime );
    }
}
