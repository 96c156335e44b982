/// <summary>
/// If StateFlag is unset at Start, fills Trees from child TerrainProps when the array is empty. It
/// then arms each tree with DoShake(OnTreeHit) and keeps one found flag per tree, matched by array
/// index. Each hit sets that tree's flag and plays an impact shake. When every flag is set, it
/// flips ObjectsToActivate and ObjectsToDeactivate, shows the reveal camera and secret UI if a
/// camera exists, and grows Hole. A map reset, subscribed only when the flag was unset at Start,
/// hides the hole, reverses both lists, re-arms every tree and clears the flags.
/// </summary>
public class ShakyTreeGroup : UnityEngine.MonoBehaviour {
    public GolfHole Hole;
    public TerrainProp[] Trees = new TerrainProp[0];
    public Peltelix.Core.StateFlagRef StateFlag;
    public CutCamera RevealCamera;

    private System.Collections.Generic.List<bool> _treesFound = new System.Collections.Generic.List<bool>();
    public System.Collections.Generic.List<UnityEngine.GameObject> ObjectsToActivate = new System.Collections.Generic.List<UnityEngine.GameObject>();
    public System.Collections.Generic.List<UnityEngine.GameObject> ObjectsToDeactivate = new System.Collections.Generic.List<UnityEngine.GameObject>();

    private void Start()
    {
        if (!StateFlag.IsSet)
        {
            if (Trees.Length == 0)
            {
                Trees = GetComponentsInChildren<TerrainProp>();
            }
            for (int i = 0; i < Trees.Length; i++)
            {
                Trees[i].DoShake(OnTreeHit);
                _treesFound.Add(false);
            }

            GameScene.OnResetMap += new GameScene.OnResetMapDelegate(OnResetMap);
        }
    }

    private void OnDestroy()
    {
        GameScene.OnResetMap -= new GameScene.OnResetMapDelegate(OnResetMap);
    }

    void OnTreeHit(TerrainProp tree)
    {
        _treesFound[System.Array.IndexOf(Trees, tree)] = true;
        int treesFoundCount = 0;
        tree.DoImpactShake(0.7f, 2f, 5);
        for (int i = 0; i < _treesFound.Count; i++)
        {
            if (_treesFound[i])
                treesFoundCount++;
        }

        if (treesFoundCount == _treesFound.Count)
        {
            ObjectsToActivate.ForEach(o => o.SetActive(true));

            ObjectsToDeactivate.ForEach(o => o.SetActive(false));

            if (RevealCamera != null)
            {
                RevealCamera.ShowCamera();
                GameUI.Instance.InGameUI.ShowSecretFoundUI();
            }
            if (Hole != null)
            {
                Hole.Grow(0.5f);
            }
        }
    }

    void OnResetMap()
    {
        if (!StateFlag.IsSet)
        {
            if (Hole != null)
                Hole.gameObject.SetActive(false);

            ObjectsToActivate.ForEach(o => o.SetActive(false));

            ObjectsToDeactivate.ForEach(o => o.SetActive(true));

            for (int i = 0; i < Trees.Length; i++)
            {
                Trees[i].DoShake(OnTreeHit);
                _treesFound[i] = false;
            }
        }
    }
}
