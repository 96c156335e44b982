/// <summary>
/// SecretObject tags a placed collectible with its event type, id, destroy effect and mesh filter.
/// SecretObjectController holds one hunt's settings: storage key, cloud prefix, prefab, object
/// count, number needed and hole to unlock. Its IsActive is true only when the static
/// ActiveSecretHunt equals its SecretType. A static delegate reports the old and new found totals.
/// </summary>
public class SecretObject : UnityEngine.MonoBehaviour {
    public enum EType {
        Halloween2017,
        Winter2017,
        ChineseNewYear2018,
        EgyptStatue2018,
        MoonAstronaut2019,
    }

    public EType SecretType;
    public int Id;
    public ParticleGroup DestroyFx;
    public UnityEngine.MeshFilter MeshFilter;
}

public class SecretObjectController : UnityEngine.MonoBehaviour {
    static public string CLOUD_STR_PREFIX = "secrets:";
    static public SecretObject.EType ActiveSecretHunt = SecretObject.EType.EgyptStatue2018;   // Update for new events.

    public string SecretKey = "secrets_Halloween2017";
    public SecretObject.EType SecretType;
    public SecretObject Prefab;

    public int Count = 51;
    public int NumNeededToFind = 50;

    public HoleData HoleToUnlock;

    public UnityEngine.Sprite InGameIcon;

    

    public bool IsActive {
        get {
            return ActiveSecretHunt == SecretType;
        }
    }

    private int _oldNumFound;
    private System.Collections.Generic.List<bool> _foundObjects;

    static public OnSecretObjectFoundDelegate OnSecretObjectFound;
    public delegate void OnSecretObjectFoundDelegate(SecretObjectController controller, int oldTotal, int newTotal);
}
