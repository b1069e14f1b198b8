using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// <see cref="YUIAbstractFloatingBox"/> with content that stays on screen.
/// </summary>
public class YUIFloatingBoxView : YUIAbstractFloatingBox
{
    [SerializeField]
    protected Image innerBoxImage;

    /// <summary>
    /// Holds other <see cref="RectTransform"/> that will get integrated into its <see cref="RectTransform"/>.
    /// </summary>
    [SerializeField]
    protected RectTransform contentTransform;

    // needs to be instantiated for layout to work
    private static readonly GameObjectPrototype<YUIFloatingBoxView> prototype = new GameObjectPrototype<YUIFloatingBoxView>("YUIFloatingBox");

    protected virtual Color Color
    {
        get
        {
            return innerBoxImage.color;
        }
        set
        {
            innerBoxImage.color = value;
        }
    }

    /// <summary>
    /// Creates and returns a floating box instance.
    /// </summary>
    /// <param name="anchor">Container with the target to anchor the floating box to as well as parameters to aid in the position, offset, size, and arrow size.</param>
    /// <returns>The newly created floating box instance.</returns>
    public static YUIFloatingBoxView Create(YUIFloatingBoxAnchor anchor)
    {
        return Create(prototype, anchor, options: TooltipOptions.None);
    }

    /// <summary>
    /// Creates another type of floating box instance.
    /// </summary>
    /// <param name="prototype">The new floating box to base the instance on.</param>
    /// <param name="anchor">Container with the target to anchor the floating box to as well as parameters to aid in the position, offset, size, and arrow size.</param>
    /// <param name="options">How to behave as content is added.</param>
    /// <returns>The newly created floating box instance.</returns>
    public static T Create<T>(GameObjectPrototype<T> prototype, YUIFloatingBoxAnchor anchor, TooltipOptions options = TooltipOptions.None) where T : YUIFloatingBoxView
    {
        var view = Instantiate(prototype, anchor, options);
        view.Setup();
        return view;
    }

    /// <summary>
    /// Takes a horizontal or vertical LayoutInfo and attaches it to the <see cref="contentTransform"/>.
    /// </summary>
    /// <param name="layoutInfo">The layout info to attach to the object</param>
    /// <returns>The YUIFloatingBoxView the info was attached to</returns>
    public YUIFloatingBoxView SetContentLayout(LayoutInfo layoutInfo)
    {
        LayoutInfo.AttachLayoutGroup(layoutInfo, contentTransform.gameObject);
        return this;
    }

    /// <summary>
    /// Sets the specified <see cref="color"/>.
    /// </summary>
    public YUIFloatingBoxView SetColor(Color color)
    {
        this.Color = color;
        return this;
    }

    /// <summary>
    /// Places the given transform inside the content of the floating box.
    /// </summary>
    public YUIFloatingBoxView AddContent(RectTransform contentTransform)
    {
        contentTransform.SetParent(this.contentTransform, false);
        return this;
    }

    protected static T Instantiate<T>(GameObjectPrototype<T> prototype, YUIFloatingBoxAnchor anchor, TooltipOptions options = TooltipOptions.None) where T : YUIFloatingBoxView
    {
        // The view is created under the given parent or the default one, and the options are
        // stored after Initialize.
        var instance =
            anchor.ParentOrDefault.InstantiateAndPrepare<T>(
                prototype.Reference);
        instance.Initialize(anchor, options, 0f);
        instance.options = options;
        return instance;
    }

    protected override void Anchor()
    {
        selfRectTransform.position = anchor.Target.position;
        base.Anchor();
    }

    /// <inheritdoc />
    protected override void OnHidden()
    {
        base.OnHidden();
        // Hiding destroys the view, so every new show creates a fresh view through CreateView.
        Destroy(gameObject);
    }
}
