/*
 * Lists IVariable rows in a pooled view and filters them by a case-insensitive substring match on
 * the filter field's text. Rows that don't match are hidden, not removed.
 */
using UnityEngine.UI;

public class VariableList : PooledListView<VariableRow, IVariable>
{
	public InputField FilterInputField;

	protected override void ShowNoResults()
	{
	}

	protected override void HideNoResults()
	{
	}

	/// <summary>
	/// Re-reads every row, e.g. after overrides are cleared.
	/// </summary>
	public void Refresh()
	{
		foreach (var item in Items)
		{
			item.Populate();
		}
	}

	public void UpdateFilter()
	{
		foreach (var item in Items)
		{
			item.gameObject.SetActive(ShouldShow(item));
		}
	}

	bool ShouldShow(VariableRow item)
	{
		// An empty filter shows every row.
		if (string.IsNullOrEmpty(FilterInputField.text))
		{
			return true;
		}

		return item.Model.Name.IndexOf(FilterInputField.text, System.StringComparison.InvariantCultureIgnoreCase) >= 0;
	}
}
