using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a floating box with one arrow that points to the source content.
/// </summary>
public class YUIBubbleBoxView : YUIFloatingBoxView
{
    /// <summary>
    /// Up, Right, Bottom, and Left arrows UI instances handled by this floating box.
    /// </summary>
    [SerializeField]
    [Tooltip("Indices should go like: 0 -> Top, 1 -> Right, 2 -> Bottom, 3 -> Left")]
    private RectTransform[] arrows;

    /// <summary>
    /// Up, Right, Bottom, and Left arrow images handled by this floating box.
    /// </summary>
    [SerializeField]
    [Tooltip("Indices should go like: 0 -> Top, 1 -> Right, 2 -> Bottom, 3 -> Left")]
    private Image[] arrowImages;

    // needs to be instantiated for layout to work
    private static readonly GameObjectPrototype<YUIBubbleBoxView> prototype = new GameObjectPrototype<YUIBubbleBoxView>("YUIBubbleBox");

    /// <inheritdoc />
    protected override float ArrowPaddingScaled => 27f * Canvas.scaleFactor;

    /// <inheritdoc />
    protected override Color Color {
        get => base.Color;
        set
        {
            // Arrows are tinted along with the inner box so the bubble reads as one shape.
            base.Color = value;
            foreach (var arrowImage in arrowImages)
            {
                arrowImage.color = value;
            }
        }
    }

    /// <summary>
    /// Creates and returns a bubble box instance.
    /// </summary>
    /// <param name="anchor">Container with the target to anchor the bubble box to as well as parameters to aid in the position, offset, size, and arrow size.</param>
    /// <returns>The newly created bubble box instance.</returns>
    public static YUIBubbleBoxView Create(YUIFloatingBoxAnchor anchor)
    {
        return Create<YUIBubbleBoxView>(prototype, anchor, TooltipOptions.None);
    }

    /// <inheritdoc />
    protected override void Anchor()
    {
        // Anchoring starts from zero so a previous overflow shift does not accumulate on each
        // re-anchor.
        selfRectTransform.localPosition = Vector2.zero; // reset position always
        base.Anchor();

        // Only the arrow whose index matches the content side stays active, so the arrows array
        // must hold exactly four entries in Top, Right, Bottom, Left order.
        var activeArrowIndex = (int)YUIAnnotationExtensions.Invert(anchor.AnchorOfContent);
        for (var i = 0; i < 4; i++)
        {
            arrows[i].gameObject.SetActive(i == activeArrowIndex);
        }
    }

    /// <inheritdoc />
    protected override void FixOverflow(Vector2 sign)
    {
        base.FixOverflow(sign);

        // The active arrow is moved by the box size times the sign, which undoes the base shift
        // for the arrow so it keeps pointing at the target. For example, a 200 wide box at scale 2
        // with sign x of 1 moves the arrow by 400.
        var activeArrow = arrows[(int)YUIAnnotationExtensions.Invert(anchor.AnchorOfContent)];
        activeArrow.position += Vector3.Scale(selfRectTransform.rect.size * Canvas.scaleFactor, sign);
    }
}
