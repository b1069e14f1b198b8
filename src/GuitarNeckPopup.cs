/// <summary>
/// Menu page with no members of its own; all behaviour comes from SimpleMenuPage.
/// </summary>
public class GuitarNeckPopup : SimpleMenuPage<GuitarNeckPopup>
{
}
