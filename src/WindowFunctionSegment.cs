/// <summary>
/// Selects the whole window or only its first or latter half.
/// </summary>
public enum WindowFunctionSegment { FullWindow, FirstHalf, LatterHalf }
