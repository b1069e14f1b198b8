/*
 * Component exposing one Text label for inspector assignment.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyGoalGraphLine : MonoBehaviour
{
	public Text Label;
}
