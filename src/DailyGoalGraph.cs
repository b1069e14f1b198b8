/*
 * Daily goal bar graph whose bars and guide lines share one square-root scale. UpdateScale sets
 * that scale from the goal and the largest count, then rebuilds the lines. UpdateBarValues scales
 * each value with whatever UpdateScale last set, updates stars and highlight, and passes the
 * values to the base graph.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyGoalGraph : BarGraphView<DailyGoalBar, DailyGoalLabel> {

	//--- Fields ---

	public DailyGoalGraphLine LineProto;
	private float maxCompletionMultiplier;

	//--- Methods ---

	public override void SetupGraph(string title, string[] labels, float[] values, Color[] colors = null) {
		base.SetupGraph(title, labels, values, colors);

		for(int i = 0; i < barList.Count; i++) {
			barList[i].ShowStar(false);
			barList[i].ShowHighlight(false);
		}
	}

	public void UpdateLabelTexts (string[] labels, int highlightIndex = -1) {
		base.UpdateLabelTexts(labels);

		for(int i = 0; i < labelList.Count; i++) {
			labelList[i].ShowHighlight(i == highlightIndex);
		}
	}

	public void UpdateBarValues(float[] values, bool[] showStars, bool animate = true, int highlightIndex = -1) {
		for(int i = 0; i < barList.Count; i++) {
			if (i < values.Length) {
				barList[i].ShowStar(showStars[i]);

				// Overwrites the caller's array in place with the scaled height.
				values[i] = AdjustCompletion(values[i]);
			} else {
				barList[i].ShowStar(false);
			}

			barList[i].ShowHighlight(i == highlightIndex);
		}

		base.UpdateBarValues(values, animate);
	}

	public void UpdateScale(int goal, int maxCount) {
		// Integer division, so goal 10 with maxCount 25 gives 2 + 1 = 3.
		maxCompletionMultiplier = maxCount / goal + 1;
		float graphHeight = ((RectTransform)LineProto.transform.parent).GetHeight();

		//Destroy all existing lines
		foreach(Transform t in LineProto.transform.parent) {
			if (t != LineProto.transform)
				Destroy(t.gameObject);
		}

		int lineCount = (int)maxCompletionMultiplier;
		int createdLines = 0;
		RectTransform graphParentTransform = (RectTransform)LineProto.transform;

		for(int i = 1; i <= lineCount; i++) {
			//Only show lines 1, max, max * 1/3 and max * 2/3
			//if there are more than 4 lines
			if (lineCount > 4) {
				// For example, 9 lines keep only 1, 3, 6 and 9.
				if (i != 1 && i != lineCount && i != lineCount/3 && i != lineCount*2/3)
					continue;
			}

			createdLines++;
			DailyGoalGraphLine graphLine = LineProto.transform.parent.InstantiateAndPrepare(LineProto);
			RectTransform lineRect = (RectTransform)graphLine.transform;
			lineRect.CopyFrom(graphParentTransform);

			float lineHeight = AdjustCompletion(i);
			lineRect.SetAnchoredPositionY(lineHeight * graphHeight);

			graphLine.Label.text = (i * goal).ToString();
			// The nth created line's label gets scale 1/n.
			graphLine.Label.transform.SetScale(1.0f / createdLines);

			if (i == 1) {
				graphLine.Label.color = Colors.Green;
			}
		}
	}


	private float AdjustCompletion(float completion) {
		// Multiplier 4 maps a completion of 1 to 0.5.
		return Mathf.Sqrt(completion / maxCompletionMultiplier);
	}

}
