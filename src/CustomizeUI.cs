/*
 * Skin picker view. On enable it matches the skins group to the button's selected state and lazily
 * creates one preview ball far from the origin, which it reuses across enables. The preview is
 * given the current skin material. On first enable, it also builds one entry per in-use skin.
 * Choosing an entry swaps the preview material and records the skin's position in GameData.Skins.
 * Disabling hides the preview, destroying removes it, and cancel from the first player closes the
 * view.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomizeUI : View
{
    public TextButton SkinsButton;
    public GameObject SkinsGroup;
    public BallToRenderTex RenderBallPrefab;
    private BallToRenderTex _renderBallObj;
    public Transform SkinEntryHolder;
    public SkinEntry SkinEntryPrefab;
    private List<SkinEntry> _skinEntries = new List<SkinEntry>();

    protected override void OnEnable()
    {
        base.OnEnable();

        SkinsGroup.SetActive(SkinsButton.Selected);


        if (_renderBallObj == null)
        {
            _renderBallObj = Instantiate(RenderBallPrefab, new Vector3(1000f, 1000f, 1000f), Quaternion.identity);
        }

        _renderBallObj.gameObject.SetActive(true);
        _renderBallObj.BallRenderer.sharedMaterial = GameData.Instance.BallSkin.Material;

        // Entries are built only once, and skins whose InUse flag is false get no entry.
        if (_skinEntries.Count == 0)
        {
            for (int i = 0; i < GameData.Instance.Skins.Length; i++)
            {
                var skin = GameData.Instance.Skins[i];
                if (skin.InUse)
                {
                    var entry = Instantiate(SkinEntryPrefab, SkinEntryHolder);
                    _skinEntries.Add(entry);
                    entry.Init(skin, OnSkinChosen);
                }
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (_renderBallObj != null) _renderBallObj.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (_renderBallObj != null) Destroy(_renderBallObj.gameObject);
    }

    public void Update()
    {
        // Only the first player's input can close this view.
        if (GameScene.Players[0].PlayerInput.GetButtonDown("UICancel"))
        {
            gameObject.SetActive(false);
        }
    }

    public void OnBack()
    {
        gameObject.SetActive(false);
    }

    public void OnShowColours()
    {

    }

    public void OnShowTrails()
    {

    }

    public void OnShowCustomSkins()
    {
        SkinsGroup.SetActive(true);
    }

    private void OnSkinChosen(CustomBallSkin skin)
    {
        _renderBallObj.BallRenderer.sharedMaterial = skin.Material;
        // The stored index refers to the full Skins array, including skins not in use, rather than
        // to the entry list; Array.IndexOf gives -1 if the skin is not found.
        GameData.BallSkinIndex = System.Array.IndexOf(GameData.Instance.Skins, skin);
    }
}
