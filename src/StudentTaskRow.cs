/*
 * Fills one task row on the mission detail page: title, completion checkmark, a star counter when
 * the task awards stars, and a second row of parts once the task has earned stars.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StudentTaskRow : MonoBehaviour
{
	public Text Title;
	public Image Checkmark;
	public ColoredMaxNumberDisplay Star;
	public GameObject SecondRow;
	public GameObject PartsLayoutGroup;
	public StudentPartItem PartItemPrefab;

	public void Initialize(GFEventResult task)
	{
		Title.text = task.Title;
		Checkmark.color = task.Completion >= 1f ? Theme.Green : Theme.Grey5;
		if (task.MaxStars > 0)
		{
			Star.MaxValue = task.MaxStars;
			Star.Value = task.Stars;
		}
		else
		{
			Star.gameObject.SetActive(false);
		}
		
		if (task.Stars > 0 && task.Parts.Count > 0)
		{
			SecondRow.SetActive(true);
			
			var index = 1;
			foreach (var meta in task.Parts)
			{
				var part = PartsLayoutGroup.InstantiateAndPrepare(PartItemPrefab);
				// The connector line is hidden on the last part; e.g. with 3 parts, only parts 1
				// and 2 show it.
				part.Line.gameObject.SetActive(index < task.Parts.Count);
				part.Label.text = "Part " + index;
				// A gold part counts as one extra star.
				part.StarView.SetStars(meta.Stars + (meta.Gold ? 1 : 0));
				index++;
			}
		}
		else
			SecondRow.SetActive(false);
	}
}
