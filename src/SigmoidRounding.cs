/*
 * Replaces rounding's step with a rescaled logistic curve in each unit interval: n stays n, n +
 * 0.5 stays n + 0.5, and higher sharpness approaches plain rounding.
 */
using System;

public static class SigmoidRounding
{
    public static double SoftRound(double value, double sharpness)
    {
        double a = Sigmoid(-sharpness);
        double b = Sigmoid(sharpness);
        double d = Math.Floor(value);
        double c = Sigmoid((value - d - 0.5) * 2.0 * sharpness);
        return d + (c - a) / (b - a);
    }

    private static double Sigmoid(double value)
    {
        return 1.0 / (1.0 + Math.Exp(-value));
    }
}
