/*
 * Pooled list of content rows that shows its no-data text when the base list reports no results
 * and hides it otherwise.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;

public class ContentDataListView : PooledListView<ContentListRow, IContentData>
{
    public Text NoDataText;

    public void ClearListView()
    {
        this.Clear();
    }

    protected override void HideNoResults()
    {
        this.NoDataText.gameObject.SetActive(false);
    }

    protected override void ShowNoResults()
    {
        this.NoDataText.gameObject.SetActive(true);
    }
}
