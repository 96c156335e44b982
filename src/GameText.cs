/*
 * Displays a string in which [Action] tokens become input glyphs, using either a TextMeshPro or a
 * legacy Text component. SetText replaces each token that ButtonMapper resolves with a run of
 * transparent X characters and records the character indices of that run; tokens with no glyph are
 * dropped. Pooled ActionGlyphIcon objects are then centred and sized over those runs once the text
 * is laid out, which takes a frame's wait while the object is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GameText : MonoBehaviour
{
  /// <summary>
  /// The range of rendered-character indices that one glyph covers.
  /// </summary>
  private struct IconInfo
  {
    public ActionGlyphIcon glyph;
    public int startCharPos;
    public int endCharPos;
  }

  public  Text                           Text;
  public  TextMeshProUGUI                TMPText;
  public  Text                           KeyCodePrefab;
  public  Image                          DebugOutlinePrefab;
  public  ActionGlyphIcon                GlyphIconPrefab;
  private List<IconInfo>                 _iconInfo = new List<IconInfo>();
  private Stack<ActionGlyphIcon>         _iconPool = new Stack<ActionGlyphIcon>();
  private Coroutine                      _updateRoutine;
  private bool                           _cachedTextColor;
  private Color                          _textColor;

  private void OnDisable()
  {
    if (_updateRoutine != null)
    {
      StopCoroutine(_updateRoutine);
      _updateRoutine = null;
    }
  }

  private void OnEnable()
  {
    _updateRoutine = StartCoroutine(UpdateSpriteLocPos());
  }

  public void SetText(string text)
  {
    if (!_cachedTextColor)
    {
      _textColor = TMPText != null ? TMPText.color : Text.color;
      _cachedTextColor = true;
    }

    // Reclaim previous images
    for (int i = 0; i < _iconInfo.Count; ++i)
    {
      // Every glyph from the previous text goes back to the pool hidden, so the new text can reuse
      // it.
      _iconPool.Push(_iconInfo[i].glyph);
      _iconInfo[i].glyph.gameObject.SetActive(false);
    }
    _iconInfo.Clear();

    if (string.IsNullOrEmpty(text))
    {
      if (TMPText != null)
      {
        TMPText.text = "";
        TMPText.ForceMeshUpdate(true);
      }
      else
      {
        Text.text = "";
      }
      return;
    }

    System.Text.StringBuilder actionName = new System.Text.StringBuilder();
    System.Text.StringBuilder cleanStr = new System.Text.StringBuilder();

    int charPos = 0;
    bool done = true;
    // done is true outside brackets. charPos counts only characters that get an entry in the
    // component's rendered character data, so it must match how that component indexes characters.
    for (int i=0; i<text.Length; ++i)
    {
      char c = text[i];

      if (done)
      {
        if (c == '[')
        {
          done = false;
        }
        else
        {
          cleanStr.Append(c);
          if (TMPText != null)
          {
            ++charPos; // just count every character for our modified clean string since we know TMP doesn't need any whitespace count
          }
          else
          {
            if (c != ' ' && c != '\n' && c != '\r') // Take out whitespace-type chars since Unity doesn't render them into vertex position arrays
              ++charPos;
          }
        }
      }
      else
      {
        if (c == ']')
        {
          done = true;
          string key = actionName.ToString();
          // The token name is reset for the next bracket; an unmatched trailing [ makes the rest
          // of the string disappear from the output.
          actionName.Length = 0;

          Sprite found = null;
          string CMDkeyname;
          GlyphEntry entry;
          bool isDigital;
          found = ButtonMapper.GetGlyph(key, null, false, false, out CMDkeyname, out entry, out isDigital);

          // A token with no glyph leaves nothing in the output.
          if (found != null)
          {
            ActionGlyphIcon icon = GetAvailableImage(key);
            icon.gameObject.SetActive(true);
            icon.GlyphEntry = entry;
            icon.Icon.overrideSprite = found;
            // Icons start fully transparent and get a visible colour only once they are
            // positioned.
            icon.Icon.color = icon.KeyIcon.color = Color.clear;

            // Each glyph occupies an invisible run of at least two X characters, one right after
            // the opening tag and one before the closing tag; charPos is not advanced for the tags
            // themselves.
            string preTag = "<color=#00000000>", postTag = "X</color>"; // clear
            cleanStr.Append(preTag + "X");

            IconInfo info = new IconInfo();
            // Remember that charPos occurs after incrementing above
            info.startCharPos = info.endCharPos = charPos + 1;
            // Traced with TMP, "Press [Jump]" gives charPos 6 here, so the run spans indices 6 to
            // 7; legacy Text skips the space, giving charPos 5 and both indices at 6.
            if (TMPText != null)
              --info.startCharPos; // The X is the first one in string, so "capture" it too

            info.glyph = icon;

            if (CMDkeyname != null)
            {
              icon.Icon.enabled = false;
              icon.KeyIcon.enabled = true;
              icon.Text.gameObject.SetActive(true);
              icon.Text.text = "W";
              // The width of one "W" is the unit used to measure the key label.
              float preferredWidth = icon.Text.preferredWidth;

              string locKey = "LOC_InputKey_" + CMDkeyname;
              string keyText = Localization.Get(locKey, true);
              ButtonMapper.GetDisplayTextForKey(CMDkeyname, ref keyText);
              icon.Text.text = keyText == locKey ? CMDkeyname : keyText;

              // keep going until dims are filled out
              int textWidth = Mathf.CeilToInt(icon.Text.preferredWidth / preferredWidth);
              // Don't need to do any len modification because we always start with 1 and only want more than 1
              // so let the 'if' statement handle it for us
              for (int j = textWidth; j > 1; --j)
              {
                // For a label three and a half W widths wide, textWidth is 4, so three extra X
                // characters are added and endCharPos moves three places.
                cleanStr.Append("X");
                charPos += 1;
                ++info.endCharPos;
              }
            }
            else
            {
              icon.Icon.enabled = true;
              icon.KeyIcon.enabled = false;
              icon.Text.gameObject.SetActive(false);
            }

            _iconInfo.Add(info);
            cleanStr.Append(postTag);
            // Advances past the opening and closing X, which were not counted when they were
            // appended.
            charPos += 2;
          }
        }
        else
        {
          actionName.Append(c);
        }
      }
    } // end for i

    if (TMPText != null)
    {
      TMPText.text = cleanStr.ToString();
      TMPText.ForceMeshUpdate(true);
    }
    else
    {
      Text.text = cleanStr.ToString();
    }

    // Position each image in the same place the text would be
    if (_iconInfo.Count > 0)
    {
      // An inactive object cannot run coroutines, so positioning happens at once from the layout
      // data that is already there.
      if (gameObject.activeInHierarchy)
      {
        _updateRoutine = StartCoroutine(UpdateSpriteLocPos());
      }
      else
      {
        UpdateSpriteLocPosImmediately();
      }
    }
    else
    {
      // With no glyphs, any pending reposition is cancelled.
      if (_updateRoutine != null)
      {
        StopCoroutine(_updateRoutine);
        _updateRoutine = null;
      }
    }
  } // end SetText

  private ActionGlyphIcon GetAvailableImage(string actionName)
  {
    if (_iconPool.Count > 0)
    {
      ActionGlyphIcon toReturn = _iconPool.Pop();
      toReturn.name = actionName;
      return toReturn;
    }
    ActionGlyphIcon outGlyph = Instantiate(GlyphIconPrefab, transform);
    // Disabling the component right after Instantiate stops its Start from running, so it never
    // subscribes to controller changes. Later enables of its object do not call its UpdateSprite
    // either, so the sprite set here stays.
    outGlyph.enabled = false;
    outGlyph.name = actionName;
    return outGlyph;
  }

  private void UpdateSpriteLocPosImmediately()
  {
    if (TMPText != null)
    {
      var charInfos = TMPText.textInfo.characterInfo;

      for (int i = 0; i < _iconInfo.Count; ++i)
      {
        IconInfo info = _iconInfo[i];
        int startCharPos = info.startCharPos;
        int endCharPos = info.endCharPos;

        var startCharBL = charInfos[startCharPos].bottomLeft;
        var endCharTR = charInfos[endCharPos].topRight;
        // The glyph is centred between the first character's bottom-left and the last character's
        // top-right, and sized to 1.35 times that span.
        Vector3 objPos = new Vector3(Mathf.Lerp(startCharBL.x, endCharTR.x, 0.5f), Mathf.Lerp(startCharBL.y, endCharTR.y, 0.5f), 0f);

        var glyph = info.glyph as ActionGlyphIcon;
        Color color = Color.white;

        // Entries that can be recoloured, and glyphs with no entry, take ColorOverrideIfNoIcon;
        // all others are shown white.
        if (glyph.GlyphEntry == null || glyph.GlyphEntry.CanRecolour)
          color = glyph.ColorOverrideIfNoIcon;

        glyph.Icon.color = glyph.KeyIcon.color = color;
        if (glyph.Text != null)
          glyph.Text.color = color;
        else if (glyph.TextMesh != null)
          glyph.TextMesh.color = color;

        RectTransform rectTrans = glyph.transform as RectTransform;
        rectTrans.localPosition = objPos;
        rectTrans.sizeDelta = new Vector2((endCharTR.x - startCharBL.x) * 1.35f, (endCharTR.y - startCharBL.y) * 1.35f);
      }
      return;
    }

    // Regular text
    Vector3[] origCorners = new Vector3[4];
    Text.rectTransform.GetWorldCorners(origCorners);
    TextGenerator generator = new TextGenerator(Text.text.Length);

    Vector2 extents = Text.gameObject.GetComponent<RectTransform>().rect.size;
    generator.Populate(Text.text, Text.GetGenerationSettings(extents));
    for (int i = 0; i < _iconInfo.Count; ++i)
    {
      IconInfo info = _iconInfo[i];
      // Copied from http://answers.unity3d.com/questions/770100/ui-text-get-screen-position-of-the-text-character
      int startCharVertIndex = info.startCharPos * 4;
      int endCharVertIndex = info.endCharPos * 4;

      // gets the local position of the specified character
      Vector3 startCharBL = generator.verts[startCharVertIndex + 3].position;
      startCharBL /= Text.pixelsPerUnit;

      // Half the width of the start character; the centre is shifted left by this amount.
      float spriteHalfWidth = (generator.verts[startCharVertIndex + 1].position / Text.pixelsPerUnit).x - startCharBL.x;
      spriteHalfWidth *= 0.5f;

      Vector3 endCharTR = generator.verts[endCharVertIndex + 1].position;
      endCharTR /= Text.pixelsPerUnit;

      float width = endCharTR.x - startCharBL.x;
      float height = endCharTR.y - startCharBL.y;

      Vector3 objPos = new Vector3(Mathf.Lerp(startCharBL.x, endCharTR.x, 0.5f) - spriteHalfWidth, Mathf.Lerp(startCharBL.y, endCharTR.y, 0.5f), 0f);

      var glyph = info.glyph;
      RectTransform rectTrans = glyph.transform as RectTransform;
      rectTrans.localPosition = objPos;
      width *= 1.5f;
      height *= 1.5f;
      // Use smallest dim for sizing since KB glyphs have a lot of extra space taken for text
      // even when the icon is blank.
      width = Mathf.Min(width, height);
      rectTrans.sizeDelta = new Vector2(width, width);

      var glyphSprite = glyph.Icon;
      Color color = Color.white;
      // Legacy glyphs are always set to white, ignoring ColorOverrideIfNoIcon.
      glyph.KeyIcon.color = glyphSprite.color = color;
    } // end for i
  }

  private IEnumerator UpdateSpriteLocPos()
  {
    // Refresh so we have the current text rendered for size calculation
    if (TMPText != null)
    {
      yield return null;
      UpdateSpriteLocPosImmediately();
    }
    else
    {
      // Forces a canvas update and invalidates the layout generator before waiting a frame, so the
      // measurement that follows uses current sizes.
      Canvas.ForceUpdateCanvases();
      Text.cachedTextGeneratorForLayout.Invalidate();
      yield return null;
      UpdateSpriteLocPosImmediately();
    }
  }
}
