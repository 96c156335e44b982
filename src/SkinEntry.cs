/*
 * Shows a custom ball skin's preview icon and hands that skin to a callback when the entry is
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinEntry : MonoBehaviour {
    public delegate void SkinChosenDelegate ( CustomBallSkin skin );

    public RawImage Icon;

    private CustomBallSkin                _skin;
    private SkinChosenDelegate            _onSkinChosen;

    public void Init ( CustomBallSkin skin, SkinChosenDelegate onSkinChosen ) {
        _skin = skin;
        Icon.texture = _skin.PreviewIcon;
        _onSkinChosen = onSkinChosen;
    }

    public void SelectedSkin () {
        // Does nothing until Init has supplied a non-null callback.
        if ( _onSkinChosen != null ) _onSkinChosen( _skin );
    }
}
