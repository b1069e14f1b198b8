/// <summary>The vibrato levels met inside a chord region (flags: a region may hold both).</summary>
[System.Flags]
public enum VibratoLevelForEvents
{
    None = 0,
    Weak = 1,
    Strong = 2,
}
