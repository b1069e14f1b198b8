/*
 * Dev menu page that lists editable variables sorted by name on open; reset clears every override,
 * then repopulates rows and reapplies the filter.
 */
using System.Linq;

public class VariablesMenuPage : SimpleMenuPage<VariablesMenuPage>
{
	public VariableList VariableList;

	protected override void Open()
	{
		base.Open();
		// CanEdit keeps only bool, string, int and float overrides, the types a row can change.
		VariableList.AddItems(
			LeanplumVariableRegistry.AllVariables
				.Where(VariableRow.CanEdit)
				.OrderBy(k => k.Name)
				.ToList(),
			false);
	}

	public void OnResetClicked()
	{
		// This covers every variable, including types the list filters out.
		foreach (var variable in LeanplumVariableRegistry.AllVariables)
		{
			variable.ClearValueOverride();
		}

		VariableList.Refresh();
		VariableList.UpdateFilter();
	}
}
