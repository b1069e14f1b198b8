/// <summary>The side of its target that a tooltip hint appears on.</summary>
public enum TooltipSide
{
    Left,
    Right,
    Top,
    Bottom
}
