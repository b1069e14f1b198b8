using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Summary: The GenericSlidingSelectorOption is a UI component that the user may select and highlight. Highlighting is dependant upon the SlidingSelector component which identifies which option mapps to a On Released or Tap Event.
/// </summary>
public class GenericSlidingSelectorOption : YUIAbstractButton
{
    [SerializeField]
    private int index;

    [SerializeField]
    private Graphic[] graphicsToColor;

    /// <summary>
    /// If several options share an index, all of them turn active and the slider goes to the last
    /// one.
    /// </summary>
    public int Index
    {
        get
        {
            return index;
        }
    }

    public Color Color
    {
        set
        {
            foreach(var graphic in graphicsToColor)
            {
                graphic.color = value;
            }
        }
    }

    #region Initializers

    protected override void InitializeComponent()
    {
        base.InitializeComponent();

        doesColorHighlighting = false;
    }

    #endregion
}
