/// <summary>
/// Menu page with no members of its own beyond SimpleMenuPage.
/// </summary>
public class StringNearFarArrowPopup : SimpleMenuPage<StringNearFarArrowPopup>
{

}
