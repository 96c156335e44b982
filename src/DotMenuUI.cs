/*
 * A row of dot buttons, each created from a prefab with its list position at the time it was
 * added. SetSelectedIndex highlights only the first dot whose stored index is at least the
 * requested one. As a result, once RemoveUnneededDots has thinned the row, a removed index maps to
 * the next surviving dot. An index beyond every stored one highlights nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DotMenuUI : MonoBehaviour
{
    public DotMenuButton ButtonPrefab;
    List<DotMenuButton> Buttons = new List<DotMenuButton>();
    private int _selectedIndex = -1;
    public CanvasGroup Group;

    public void AddButton(Action<int> callback)
    {
        var newButton = Instantiate(ButtonPrefab);
        // Passing false makes the new button take its parent's layout instead of keeping its world
        // position.
        newButton.transform.SetParent(transform, false);
        newButton.transform.localScale = Vector3.one;

        // The index is the current count, so it stays fixed even if earlier buttons are later
        // removed.
        newButton.Init(callback, Buttons.Count);
        Buttons.Add(newButton);
    }

    public void SetSelectedIndex(int index)
    {
        // Requesting the index already selected does nothing.
        if (_selectedIndex != index)
        {
            _selectedIndex = index;

            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].SetSelected(false);
            }

            for (int i = 0; i < Buttons.Count; i++)
            {
                if (Buttons[i].Index >= index)
                {
                    Buttons[i].SetSelected(true);
                    return;
                }
            }
        }
    }

    public void RemoveUnneededDots()
    {
        int n = Buttons.Count;
        // With more than 8 dots, those at positions 8, 6, 4 and 2 are removed. The list is walked
        // from the end so earlier positions stay valid: 10 dots indexed 0 to 9 leave 0, 1, 3, 5, 7
        // and 9, and selecting 4 then highlights dot 5.
        if (n > 8)
        {
            for (int i = n - 1; i > 0; i--)
            {
                if (i >= 2 && i <= 9 && i % 2 == 0)
                {
                    Destroy(Buttons[i].gameObject);
                    Buttons.RemoveAt(i);
                }
            }
        }
    }
}

public class DotMenuButton : MonoBehaviour
{
    public float DeselectedAlpha = 0.5f;
    public Button Button;
    private Action<int> _callback;
    private int _itemIndex;
    public Sprite SelectedSprite;
    public Sprite DeselectedSprite;
    public Image Image;

    public int Index
    {
        get
        {
            return _itemIndex;
        }
    }

    public void Init(Action<int> callback, int index)
    {
        _callback = callback;
        _itemIndex = index;

        SetSelected(false);
    }

    public void OnButtonPressed()
    {
        // The pressed dot reports its original index to the shared callback given in Init.
        _callback(_itemIndex);
    }

    public void SetSelected(bool selected)
    {
        Image.sprite = selected ? SelectedSprite : DeselectedSprite;
        Image.color = new Color(1f, 1f, 1f, selected ? 1f : DeselectedAlpha);
    }
}
