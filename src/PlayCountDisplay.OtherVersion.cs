/*
 * Shows the number with invariant thousands separators, so 1234567 becomes "1,234,567" and 0 stays
 * "0".
 */
using System.Globalization;
using UnityEngine;

public class PlayCountDisplay : ColoredNumberDisplay {

	protected override void UpdateValue () {
		base.UpdateValue ();
		Text.text = GetFormattedValue ();
	}

	private string GetFormattedValue () {
		return Value.ToString ("##,0", CultureInfo.InvariantCulture);
	}
}
