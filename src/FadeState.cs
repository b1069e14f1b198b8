/// <summary>
/// Where a fading or sliding UI element is: hidden (Out), on its way in (Appearing), shown (In),
/// or on its way out (Disappearing).
/// </summary>
public enum FadeState
{
    Out,
    Appearing,
    In,
    Disappearing
}
