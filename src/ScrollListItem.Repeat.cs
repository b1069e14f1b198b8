/*
 * Holds one list entry's widgets, its action and its selection state. Setup names the GameObject,
 * stores the action and wires the button to it. Setting Selected repaints the colours and toggled
 * objects, then tells the owning ScrollList which item is selected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ScrollListItem : MonoBehaviour
{
    public Button button;
    public Text text;
    public Image image;
    public RawImage rawImage;
    public EmptyGraphic emptyGraphic;
    public Color normalColor;
    public Color selectedColor;
    public bool changeTextColor;

    public GameObject[] enableIfSelected;

    public ScrollList ScrollList { get; private set; }
    private bool selected;
    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            selected = value;
            UpdateUI();

            // ScrollList stays null for items never passed through Setup, such as children
            // gathered by InitializeExistingItems, so they don't update SelectedItem.
            if (ScrollList != null && selected)
            {
                ScrollList.UpdateSelection(this);
            }
        }
    }
    private bool initialized;
    private Action itemAction;

    private void Awake()
    {
        // Paints the unselected state unless Selected was already set; UpdateUI sets initialized.
        if (!initialized)
        {
            UpdateUI();   
        }
    }

    public void Setup(ScrollList scrollList, string name, Action action, string subtext = null)
    {
        // The name given here is what ScrollList.SelectItem matches on.
        gameObject.name = name;
        ScrollList = scrollList;
        itemAction = action;

        if (button != null)
        {
            // Button clicks run the same action that TriggerAction runs.
            button.onClick.AddListener(() => action());
        }

        if (text != null)
        {
            // Any subtext replaces the name as the visible label.
            text.text = subtext != null ? subtext : name;
        }
    }

    public void Setup(ScrollList scrollList, string name, Action action, Texture image, string subtext = null)
    {
        Setup(scrollList, name, action, subtext);
        if (rawImage != null)
        {
            rawImage.texture = image;
        }
    }

    public void TriggerAction()
    {
        if (itemAction != null)
        {
            itemAction();
        }
    }

    public void UpdateUI()
    {
        if (image != null)
        {
            image.color = selected ? selectedColor : normalColor;
        }
        if (changeTextColor && text != null)
        {
            text.color = selected ? selectedColor : normalColor;
        }

        foreach (var obj in enableIfSelected)
        {
            obj.SetActive(selected);
        }
        initialized = true;
    }
}
