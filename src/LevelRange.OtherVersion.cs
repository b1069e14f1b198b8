/// <summary>
/// Holds lowest and highest levels as two public integer bounds.
/// </summary>
public class LevelRange
{
	public int Lowest;
	public int Highest;	
}
