/// <summary>
/// Holds a secret type and id; its Start does nothing.
/// </summary>
public class SecretObjectSpawner : UnityEngine.MonoBehaviour {
    public SecretObject.EType SecretType;
    public int Id;

    void Start () {
	
	}
	
}
