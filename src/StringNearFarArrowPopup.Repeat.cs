/*
 * A menu page type with no members of its own; all behavior comes from SimpleMenuPage.
 */
using DSP;
using UnityEngine.UI;

public class StringNearFarArrowPopup : SimpleMenuPage<StringNearFarArrowPopup>
{
}
