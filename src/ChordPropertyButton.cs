using DG.Tweening;
using MusicXMLUtils.Structure;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button on the chord edit popup.
/// </summary>
public class ChordPropertyButton : MonoBehaviour
{
    /// <summary>
    /// The value representing the button name
    /// </summary>
    private string chordButtonString;

    /// <summary>
    /// The picture drawn on the button background
    /// </summary>
    [SerializeField]
    private Image buttonBackgroundImage;

    /// <summary>
    /// The text drawn on the button.
    /// </summary>
    [SerializeField]
    private Text text;

    /// <summary>
    /// The type of property that this button will set.
    /// </summary>
    public PropertyType ButtonType;

    /// <summary>
    /// The value of the private and immutable chord kind associated with this button.
    /// </summary>
    private KindValue chordKindSelection;

    /// <summary>
    /// The public immutable value of the chord kind associated with this button.
    /// </summary>
    public KindValue ChordKind;

    /// <summary>
    /// The public immutable value of the root pitch associated with this button.
    /// </summary>
    public Pitch RootPitch;

    /// <summary>
    /// The public immutable value of the bass pitch associated with this button.
    /// </summary>
    public Pitch BassPitch;

    private bool isSelectedButton;

    private bool isHighlightedButton;

    public Color TextNormalColor;
    public Color TextSelectedColor;
    public Color TextHighlightColor;


    private const float SelectionTweenTime = 0.2f;

    void Awake()
    {
        // This sets the unselected colors without a tween before the button is first shown.
        IsSelected = false;
        AddEventTriggers();
    }

    public void SetText(string text)
    {
        this.text.text = text;
    }

    public void SetButtonBackgroundSprite(Sprite sprite)
    {
        buttonBackgroundImage.sprite = sprite;
    }

    /// <summary>
    /// Sets the text on the button and stores it immutably.
    /// </summary>
    public string ChordButtonText
    {
        set
        {
            chordButtonString = value;
            text.text = chordButtonString;
        }
        get
        {
            return chordButtonString;
        }
    }

    /// <summary>
    /// Handles the on click event when the user presses this button.
    /// The method selects the button, lets the chord selection popup object
    /// know the property chosen for its row, and closes the popup once
    /// all properties are selected.
    /// </summary>
    public void HandleOnClick()
    {
        // The button is expected to be a grandchild of the ChordSelectionPopup. Under any other
        // layout this is null and the calls below throw.
        ChordSelectionPopup chordSelectionPopup = transform.parent.parent.GetComponent<ChordSelectionPopup>();

        // The button is marked selected before the popup is told, so the popup receives a button
        // already in the selected state.
        IsSelected = true;

        // Only the pitch or kind matching ButtonType is passed on; the other two fields are
        // ignored for this button.
        switch (ButtonType)
        {
            case PropertyType.ROOT_NOTE:
                {
                    chordSelectionPopup.SetRootNote(RootPitch, this);
                    break;
                }
            case PropertyType.CHORD_TYPE:
                {
                    chordSelectionPopup.SetChordType(ChordKind, this);
                    break;
                }
            case PropertyType.BASS_NOTE:
                {
                    chordSelectionPopup.SetBassNote(BassPitch, this);
                    break;
                }
        }

        // The popup closes only once root, type and bass have all been chosen.
        if (chordSelectionPopup.IsAllPropertiesSelected())
        {
            chordSelectionPopup.ClosePopup();
        }
    }

    /// <summary>
    /// If set to true, the button will take on a special appearance.
    /// If set to false, it will take on the current normal appearance.
    /// </summary>
    public bool IsSelected
    {
        set
        {
            isSelectedButton = value;
            SetSelectedColor();
            // Passing false snaps the text color and drops any hover highlight.
            SetHighlightColor(false, false);
        }
        get
        {
            return isSelectedButton;
        }
    }

    public bool IsHighlighted
    {
        set
        {
            isHighlightedButton = value;
            SetHighlightColor(isHighlightedButton);
        }
        get
        {
            return isHighlightedButton;
        }
    }

    public float ButtonWidth
    {
        set
        {
            // sizeDelta.x equals the width only when the horizontal anchors don't stretch.
            Vector2 cachedSize = GetComponent<RectTransform>().sizeDelta;
            cachedSize.x = value;
            GetComponent<RectTransform>().sizeDelta = cachedSize;
        }
        get
        {
            return GetComponent<RectTransform>().sizeDelta.x;
        }
    }

    public int FontSize
    {
        set
        {
            text.fontSize = value;
        }
        get
        {
            return text.fontSize;
        }
    }

    private void SetSelectedColor()
    {
        if (isSelectedButton == true)
        {
            // When selected, the background takes the Button's own pressed color; otherwise it
            // takes the highlighted color, not the normal one.
            GetComponent<Button>().image.color = GetComponent<Button>().colors.pressedColor;
        }
        else
        {
            GetComponent<Button>().image.color = GetComponent<Button>().colors.highlightedColor;
        }
    }

    private void SetHighlightColor(bool isHovered, bool tween = true)
    {        
        Color color;

        // The hover color applies only to unselected buttons; a selected one keeps
        // TextSelectedColor.
        if (isHovered && !IsSelected)
        {
            color = TextHighlightColor;
        }
        else
        {
            color = isSelectedButton ? TextSelectedColor : TextNormalColor;
        }

        if (tween)
        {
            text.DOColor(color, SelectionTweenTime);
        }
        else
        {
            text.color = color;
        }
    }

    /// <summary>
    /// Adds required for selection event triggers at the start of the the popup.
    /// </summary>
    private void AddEventTriggers()
    {
        // Add pointer click trigger to handle selection
		EventTriggerHelper.AddEventTrigger(gameObject, UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleOnClick);
    }


    /// <summary>
    /// An enum for the types of buttons that can be created.
    /// </summary>
    public enum PropertyType
    {
        ROOT_NOTE,
        CHORD_TYPE,
        BASS_NOTE
    }
}
