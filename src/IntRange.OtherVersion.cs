/// <summary>
/// Plain pair of integer bounds in public fields; nothing checks that Lowest does not exceed
/// Highest.
/// </summary>
public class IntRange
{
    public int Lowest;
    public int Highest;
}
