/*
 * Pooled list of content rows that shows or hides a no-data label when the base list reports no
 * results.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentDataListView : PooledListView<ContentListRow, IContentData>
{
	public Text NoDataText;

	public void ClearListView()
	{
		Clear();
	}

	protected override void HideNoResults()
    {
		NoDataText.gameObject.SetActive(false);
	}

	protected override void ShowNoResults()
    {
        NoDataText.gameObject.SetActive(true);
	}
}
