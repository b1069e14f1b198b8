/*
 * Label that turns bold green when highlighted and normal grey otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyGoalLabel : BarGraphLabel {

	//--- Fields ---
	[SerializeField] private Font normalFont;
	[SerializeField] private Font boldFont;

	//--- Methods ---

	public void ShowHighlight (bool show) {
		labelText.font = show ? boldFont : normalFont;
		labelText.color = show ? Colors.Green : Colors.Grey6;
	}
}
