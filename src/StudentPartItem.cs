/*
 * Holds the label, star view and connector line for one part shown in a task row.
 */
using UnityEngine;
using UnityEngine.UI;

public class StudentPartItem : MonoBehaviour
{
	public Text Label;
	
	public SongStarView StarView;
	
	public Image Line;
}
