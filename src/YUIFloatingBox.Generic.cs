using UnityEngine;
using UnityEngine.UI;




/// <summary>
/// Generic floating box creator class that also holds the box color.
/// </summary>
public abstract class YUIFloatingBox<T> : FloatingBox<T> where T : YUIFloatingBoxView
{
    protected YUIFloatingBox(YUIFloatingBoxAnchor newAnchor) : base(newAnchor)
    {
    }




    /// <summary>
    /// The colour subclasses pass to the view they create.
    /// </summary>
    protected Color color;
}
