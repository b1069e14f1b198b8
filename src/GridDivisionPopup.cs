using UnityEngine;

/// <summary>
/// Popup of the editor's top bar for choosing the grid division: it holds the division chosen so
/// far, which the top bar reads back when the popup closes. At most one is open (Instance).
/// </summary>
public class GridDivisionPopup : PositionedPopup
{
    public static GridDivisionPopup Instance { get; private set; }

    public GridDivision GridDivision { get; set; }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>Called by a division button of the popup.</summary>
    public void SelectGridDivision(GridDivisionButton button)
    {
        GridDivision = button.GridDivision;
    }
}
