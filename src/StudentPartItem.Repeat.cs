/*
 * Holds the label, star view and connector line for one task part.
 */
using UnityEngine;
using UnityEngine.UI;

public class StudentPartItem : MonoBehaviour
{
	public Text Label;
	public SongStarView StarView;
	public Image Line;
}
