/*
 * Abstract base for menu buttons that share one MenuButtonHighlight. Awake caches the rect and the
 * text colour. Initialize stores the highlight, unfocuses the button, then runs the subclass
 * setup. A click on an unfocused button focuses it and fires the subclass callback. Focusing hands
 * Unfocus to the highlight, which calls it when another button takes the highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class MenuButtonBase : MonoBehaviour
{
    protected abstract void Initialize();
    protected abstract void FireCallback();

    protected MenuButtonBase()
    {
    }

    [Tooltip("Optional")
    ]
    public Text Text;

    protected MenuButtonHighlight highlight;
    private RectTransform rectTransform;
    /// <summary>
    /// Captured in Awake and restored by Unfocus, so Awake must run before Initialize.
    /// </summary>
    private Color defaultColor;

    public bool Focused
    {
        get;
        private set;
    }

    protected virtual void Awake()
    {
        rectTransform = transform as RectTransform;
        if (Text != null)
        {
            defaultColor = Text.color;
        }
    }

    protected void Initialize(MenuButtonHighlight highlight)
    {
        this.highlight = highlight;

        Unfocus();
        Initialize();
    }

    public virtual void OnClicked()
    {
        // A click on the already-focused button is ignored, and its callback does not fire again.
        if (Focused)
        {
            return;
        }
        Focus();
        FireCallback();
    }

    protected virtual void Unfocus()
    {
        Focused = false;
        if (Text != null)
        {
            Text.color = defaultColor;
        }
    }

    protected virtual void Focus()
    {
        Focused = true;
        // Inside Highlight, the previous holder's Unfocus runs before this button's callback is
        // stored.
        highlight.Highlight(rectTransform, Unfocus);
        if (Text != null)
        {
            Text.color = Colors.White;
        }
    }
}
