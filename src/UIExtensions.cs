/// <summary>
/// Checks of values typed or dragged in the editor's UI.
/// </summary>
public static class UIExtensions
{
    /// <summary>
    /// True for a value that is present and a finite number (not NaN, not infinite).
    /// </summary>
    public static bool IsValidNumber(double? value)
    {
        return value.HasValue && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value);
    }
}
