/// <summary>
/// Fixes SimpleBarGraph to plain BarGraphBar bars and BarGraphScaleMark marks, adding no members.
/// </summary>
public class BarGraph : SimpleBarGraph<BarGraphBar, BarGraphScaleMark>
{
}
