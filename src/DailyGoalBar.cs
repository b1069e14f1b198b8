/*
 * Bar that hides its star while the base scroll animation runs, then shows the star if it was
 * requested once that animation finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DailyGoalBar : BarGraphBar {

	//--- Fields ---
	[SerializeField] private GameObject highlight;
	[SerializeField] private GameObject star;
	private bool showStar;

	//--- Methods ---

	public void ShowHighlight (bool show) {
		highlight.SetActive(show);
	}

	public void ShowStar (bool show) {
		// The requested state is only applied when ScrollRoutine ends.
		star.SetActive(false);
		showStar = show;
	}

	protected override IEnumerator ScrollRoutine (float startValue, float endValue) {
		yield return base.ScrollRoutine(startValue, endValue);
		star.SetActive(showStar);
	}
}
