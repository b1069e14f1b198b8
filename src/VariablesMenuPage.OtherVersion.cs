/*
 * Lists only the variables CanEdit accepts and swaps places with the dev menu on open and close.
 */
using System.Linq;
using UnityEngine;

	public class VariablesMenuPage : SimpleMenuPage<VariablesMenuPage> {

		public VariableList VariableList;

		protected override void Open()
		{
			base.Open();
            VariableList.AddItems(
                VariableDeclarations.AllVariables.Where(VariableRow.CanEdit).ToList(),
                false
			);
			SimpleMenuPage<DevMenu>.Hide();
        }

		protected override void Close()
		{
			base.Close();
			SimpleMenuPage<DevMenu>.Show();
        }

		public void OnResetClicked()
		{
			// Reset clears every declared variable's override, listed or not, then redraws the
			// rows.
			foreach (IVariable variable in VariableDeclarations.AllVariables) {
				variable.ClearValueOverride();
			}
			VariableList.Refresh();
		}
	}
