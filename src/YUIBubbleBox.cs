/*
 * A floating box whose CreateView passes a YUIBubbleBoxView prototype, constructed with the name
 * "YUIBubbleBox", to the base CreateView overload; only subclasses can construct it.
 */
using UnityEngine;
using UnityEngine.UI;




/// <summary>
/// Floating box using the YUIBubbleBoxView prototype.
/// </summary>
public class YUIBubbleBox : YUIFloatingBox<YUIBubbleBoxView>
{
    protected YUIBubbleBox(YUIFloatingBoxAnchor newAnchor) : base(newAnchor)
    {
    }




    protected override YUIBubbleBoxView CreateView()
    {
        return base.CreateView(YUIBubbleBox.Prototype);
    }




    private static readonly GameObjectPrototype<YUIBubbleBoxView> Prototype = new GameObjectPrototype<YUIBubbleBoxView>("YUIBubbleBox");
}
