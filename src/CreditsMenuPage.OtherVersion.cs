/*
 * Credits page that builds one row per listed name when it wakes, writing each name into the row's
 * child Text, then moves the final row after all of them. Opening the page logs a Credits page
 * view.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsMenuPage : TopMenuPage<CreditsMenuPage>
{
	public GameObject ContentRoot;
	public GameObject CreditsRowPrefab;
	public LayoutElement FinalRow;

	/// <summary>
	/// Rows are created in this array's order, so adding or reordering entries here changes what
	/// Awake builds.
	/// </summary>
	private static readonly string[] Credits = new string[]
	{
		"Contributor 01",
		"Contributor 02",
		"Contributor 03",
		"Contributor 04",
		"Contributor 05",
		"Contributor 06",
        "Contributor 07",
		"Contributor 08",
		"Contributor 09",
		"Contributor 10",
		"Contributor 11",
		"Contributor 12",
		"Contributor 13",
		"Contributor 14",
		"Contributor 15",
		"Contributor 16",
        "Contributor 17",
		"Contributor 18",
		"Contributor 19",
		"Contributor 20",
		"Contributor 21",
		"Contributor 22",
		"Contributor 23",
		"Contributor 24",
		"Contributor 25",
		"Contributor 26",
		"Contributor 27",
		"Contributor 28",
		"Contributor 29",
		"Contributor 30",
		"Contributor 31",
		"Contributor 32",
		"Contributor 33",
		"Contributor 34",
		"Contributor 35",
		"Contributor 36",
		"Contributor 37",
		"Contributor 38",
        "Contributor 39",
		"Contributor 40",
		"Contributor 41",
		"Contributor 42",
		"Contributor 43",
		"Contributor 44",
		"Contributor 45",
		"Contributor 46",
		"Contributor 47",
		"Contributor 48",
		"Contributor 49",
		"Contributor 50",
		"Contributor 51",
		"Contributor 52",
        "Contributor 53",
		"Contributor 54",
		"Contributor 55",
		"Contributor 56",
		"Contributor 57",
		"Contributor 58",
		"Contributor 59",
		"Contributor 60",
		"Contributor 61",
		"Contributor 62",
		"Contributor 63",
		"Contributor 64",
        "Contributor 65",
		"Contributor 66",
		"Contributor 67"
	};

	protected override void Awake ()
	{
		base.Awake ();

		foreach (string credit in Credits) {
			// Rows are built once in Awake rather than on each Open, so reopening the page does
			// not duplicate them.
			GameObject rowInst = ContentRoot.InstantiateAndPrepare (this.CreditsRowPrefab, false);
			Text text = rowInst.GetComponentInChildren<Text> ();
			text.text = credit;
		}

		// Without this, the final row would stay wherever it sat in the hierarchy, ahead of the
		// rows appended above.
		this.FinalRow.transform.SetAsLastSibling ();
	}

	protected override void Open ()
	{
		base.Open ();
		Analytics.LogPageView ("Credits");
	}
}
