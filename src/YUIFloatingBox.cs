using UnityEngine;
using UnityEngine.UI;

using System;

/// <summary>
/// An abstraction-only class that shares common logic between all of its subclasses, including instantiation.
/// The purpose of this class is to avoid unnecessary nesting of controls.
/// </summary>
public class YUIFloatingBox : FloatingBox<YUIFloatingBoxView>
{
    /// <summary>
    /// Needs to be instantiated for animations to work.
    /// </summary>
    private static readonly GameObjectPrototype<YUIFloatingBoxView> prototype = new GameObjectPrototype<YUIFloatingBoxView>("YUIFloatingBox");

    protected YUIFloatingBox(YUIFloatingBoxAnchor anchor) : base(anchor)
    {
        
    }

    /// <summary>
    /// Closes <see cref="view"/> by using its internal <see cref="YUIFloatingBoxView.Show(bool, Action)"/> method.
    /// </summary>
    public virtual void Close()
    {
        // Closing goes through Show, so a box already hidden does nothing.
        Show(false);
    }

    /// <inheritdoc />
    protected override YUIFloatingBoxView CreateView()
    {
        return CreateView(prototype);
    }
}
