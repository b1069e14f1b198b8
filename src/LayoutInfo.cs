/*
 * Describes a layout (type, padding, alignment, spacing and expansion flags) and applies it to a
 * GameObject by adding a matching layout group component. The two static instances are shared
 * presets with upper-left alignment, no padding, no spacing, and children expanded in both
 * directions.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutInfo
{
    public enum LayoutType
    {
        Horizontal = 0,
        Vertical = 1,
        Grid = 2
    }

    /// <summary>
    /// These presets are shared by all callers; every field is private and Type has a private
    /// setter, so the presets cannot be altered through this class.
    /// </summary>
    public static readonly LayoutInfo Horizontal = new LayoutInfo(LayoutInfo.LayoutType.Horizontal, null, TextAnchor.UpperLeft, 0.0f, true, true);

    public static readonly LayoutInfo Vertical = new LayoutInfo(LayoutInfo.LayoutType.Vertical, null, TextAnchor.UpperLeft, 0.0f, true, true);

    public LayoutInfo.LayoutType Type { get; private set; }

    private TextAnchor alignment;

    private RectOffset padding;

    private float spacing;

    private bool forceExpandWidth;

    private bool forceExpandHeight;

    public LayoutInfo(LayoutInfo.LayoutType Type, RectOffset padding = null, TextAnchor alignment = TextAnchor.UpperLeft, float spacing = 0.0f, bool forceExpandWidth = true, bool forceExpandHeight = true)
    {
        this.Type = Type;
        this.alignment = alignment;
        this.padding = padding;
        this.spacing = spacing;
        this.forceExpandWidth = forceExpandWidth;
        this.forceExpandHeight = forceExpandHeight;
    }

    /// <summary>
    /// Takes a horizontal or vertical LayoutInfo and attaches it to a game object.
    /// </summary>
    /// <param name="layoutInfo">The layout info to attach to the object</param>
    /// <param name="containerObject">The game object the layout component will be attached to</param>
    /// <returns>The LayoutGroup component attached to the containerObject</returns>
    public static LayoutGroup AttachLayoutGroup(LayoutInfo layoutInfo, GameObject containerObject)
    {
        HorizontalOrVerticalLayoutGroup horizontalOrVerticalLayoutGroup = null;
        // Adds a HorizontalLayoutGroup or a VerticalLayoutGroup to match Type.
        switch (layoutInfo.Type)
        {
            case LayoutInfo.LayoutType.Horizontal:
                horizontalOrVerticalLayoutGroup = containerObject.AddComponent<HorizontalLayoutGroup>();
                break;
            case LayoutInfo.LayoutType.Vertical:
                horizontalOrVerticalLayoutGroup = containerObject.AddComponent<VerticalLayoutGroup>();
                break;
        }
        // A null padding leaves the component's own default padding in place.
        if(layoutInfo.padding != null)
        {
            horizontalOrVerticalLayoutGroup.padding = layoutInfo.padding;
        }
        horizontalOrVerticalLayoutGroup.spacing = layoutInfo.spacing;
        horizontalOrVerticalLayoutGroup.childAlignment = layoutInfo.alignment;
        horizontalOrVerticalLayoutGroup.childForceExpandWidth = layoutInfo.forceExpandWidth;
        horizontalOrVerticalLayoutGroup.childForceExpandHeight = layoutInfo.forceExpandHeight;
        // The control flags are the inverse of force-expand. For example, forceExpandWidth true
        // gives childControlWidth false, while forceExpandWidth false lets the group control child
        // widths.
        horizontalOrVerticalLayoutGroup.childControlWidth = !layoutInfo.forceExpandWidth;
        horizontalOrVerticalLayoutGroup.childControlHeight = !layoutInfo.forceExpandHeight;
        return horizontalOrVerticalLayoutGroup;
    }
}
