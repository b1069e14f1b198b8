/// <summary>
/// Which input troubleshooting screen is open: the general one or the one about a clipping (too loud) input.
/// </summary>
public enum InputTroubleshootMenuType
{
    InputTroubleshoot,
    Clipping,
}
