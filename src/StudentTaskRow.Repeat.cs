/*
 * Fills one task row of the mission popup: the title, a completion checkmark and an optional star
 * count. When stars were earned on a task that has parts, it also fills a second row listing each
 * part with its own stars.
 */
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

	public void Initialize(StudentMissionTask task)
	{
        this.Title.text = task.Title;
        // The checkmark is green only at full completion, otherwise grey.
        this.Checkmark.color = task.Completion >= 1f ? Colors.Green : Colors.Grey5;
		
		// Only show stars if there are any
        if (task.MaxStars > 0) {
            this.Star.MaxValue = task.MaxStars;
            this.Star.Value = task.Stars;
        } else {
            this.Star.gameObject.SetActive(false);
        }
		
		// If there are no parts, only one checkmark is fine
        if (task.Stars > 0 && task.Parts.Count > 0) {
            // Part items are numbered from 1, matching the "Part N" labels.
            this.SecondRow.SetActive(true);
            int i = 1;
            foreach(var part in task.Parts) 
            {
                StudentPartItem partItem = InstantiateExtensions.InstantiateAndPrepare<StudentPartItem>(
                    this.PartsLayoutGroup, 
                    this.PartItemPrefab,
                    false,
                    null
                );
                // Every part shows its connecting line except the last; with 3 parts, only parts 1
                // and 2 show it.
                partItem.Line.gameObject.SetActive(i < task.Parts.Count);
                partItem.Label.text = "Part " + i;
                // A gold part counts as one extra star, so 2 stars plus gold displays 3.
                partItem.StarView.SetStars(part.Stars + (part.Gold ? 1 : 0), false, 0f);
                i++;
            }
        } else {
            this.SecondRow.SetActive(false);
        }
	}
}
