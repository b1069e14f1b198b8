/*
 * Represents one entry of ScrollList. Setup names the GameObject, stores the click action, wires
 * it to the button, and shows either the caption or the name. Setting Selected recolors the image,
 * and the text when changeTextColor is on, and toggles the enableIfSelected objects. When set to
 * true, it also reports the item to its list as the selected one.
 */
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

    private bool selected;
    /// <summary>
    /// Set by UpdateUI, so Awake skips its own refresh when Selected was already assigned before
    /// the object woke.
    /// </summary>
    private bool initialized;
    private System.Action itemAction;

    public ScrollList ScrollList { get; private set; }

    public bool Selected
    {
        get { return selected; }
        set
        {
            selected = value;
            UpdateUI();
            if (ScrollList != null && selected)
            {
                ScrollList.UpdateSelection(this);
            }
        }
    }

    void Awake()
    {
        if (!initialized)
        {
            UpdateUI();
        }
    }

    public void Setup(ScrollList list, string name, System.Action onClick, string optionalFakeCaption = null)
    {
        gameObject.name = name;
        ScrollList = list;
        itemAction = onClick;
        if (button != null)
        {
            // A new listener is added on every Setup call, so calling Setup twice leaves both
            // actions on the button.
            button.onClick.AddListener(delegate { onClick(); });
        }

        if (text != null)
        {
            text.text = optionalFakeCaption ?? name;
        }
    }

    public void Setup(ScrollList list, string name, System.Action onClick, Texture texture, string optionalFakeCaption = null)
    {
        Setup(list, name, onClick, optionalFakeCaption);
        if (rawImage != null)
        {
            rawImage.texture = texture;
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

        foreach (var item in enableIfSelected)
        {
            item.SetActive(selected);
        }

        initialized = true;
    }
}
