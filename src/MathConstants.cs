/// <summary>
/// Numeric constants shared by the analysis code.
/// </summary>
public static class MathConstants
{
    /// <summary>
    /// Square root of the single-precision machine epsilon (2^-23): a small guard added to
    /// divisors and used as a tolerance when comparing floats.
    /// </summary>
    public const float sqrtEpsilon = 3.4526698e-4f;
}
