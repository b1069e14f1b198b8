using System;

/// <summary>
/// Easing for the voice camera's page moves.
/// </summary>
public static class MathExtensions
{
    /// <summary>
    /// The logistic curve between -absEdge and +absEdge, scaled so that progress 0 gives 0 and
    /// progress 1 gives 1 (0.5 gives 0.5): a move that starts slowly, speeds up and slows down
    /// again. A larger absEdge makes the middle steeper.
    /// </summary>
    public static double GetSigmoid(double progress, double absEdge)
    {
        double low = Logistic(-absEdge);
        double high = Logistic(absEdge);
        double value = Logistic((2.0 * progress - 1.0) * absEdge);
        return (value - low) / (high - low);
    }

    private static double Logistic(double x)
    {
        return 1.0 / (1.0 + Math.Exp(-x));
    }
}
