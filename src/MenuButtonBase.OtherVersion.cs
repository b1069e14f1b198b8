/*
 * Handles a menu button's focus and clicks. The generic layer stores the typed action and can send
 * a click to signup first; the non-generic layer does focus, colour and highlight. Initialize
 * unfocuses and then calls the subclass setup.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class MenuButtonBase<T> : MenuButtonBase where T : MenuButtonActionBase
{
    public T ButtonAction { get; private set; }

    public void Initialize(MenuButtonHighlight pHighlight, T pButtonAction)
    {
        ButtonAction = pButtonAction;
        Initialize(pHighlight);
    }

    public override void OnClicked()
    {
        // A dummy profile on a signup-gated action opens account creation with OnClicked as its
        // callback, so the click is retried afterwards.
        if (ProfileManager.Instance.IsDummyProfile && ButtonAction.RequiresSignup)
        {
            SessionTracker.SetSignUpSource("Tab " + Text.text);
            AuthSignUpMenuBase<CreateAccountMenuPage>.Show(OnClicked);
            return;
        }
        
        base.OnClicked();
    }
}

public abstract class MenuButtonBase : MonoBehaviour
{
    [Tooltip("Optional")]
    public Text Text;

    protected MenuButtonHighlight highlight;
    private RectTransform rectTransform;

    private Color defaultColor;

    public bool Focused { get; private set; }

    protected abstract void Initialize();

    protected virtual void Awake()
    {
        rectTransform = transform as RectTransform;
        if (Text != null)
        {
            // Stored so Unfocus can restore the text's original colour.
            defaultColor = Text.color;
        }
    }

    protected void Initialize(MenuButtonHighlight pHighlight)
    {
        highlight = pHighlight;
        Unfocus();
        Initialize();
    }

    public virtual void OnClicked()
    {
        // Clicking an already focused button does nothing, so FireCallback runs once per focus.
        if (Focused)
        {
            return;
        }

        Focus();
        FireCallback();
    }

    protected abstract void FireCallback();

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
        // The highlight invokes the previously focused button's Unfocus, so only one button per
        // highlight stays focused.
        highlight.Highlight(rectTransform, Unfocus);
        if (Text != null)
        {
            Text.color = Theme.White;
        }
    }
}
