/// <summary>
/// Base of the interpolators that give a value of T between timed points (PositionInterpolator
/// gives positions). It holds nothing of its own: each interpolator keeps its points.
/// </summary>
public abstract class Interpolator<T>
{
}
