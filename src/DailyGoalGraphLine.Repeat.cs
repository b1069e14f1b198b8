/*
 * Component that only exposes a Text label for a graph line.
 */
using UnityEngine;

using UnityEngine.UI;



public class DailyGoalGraphLine : MonoBehaviour

{

	#region References

	public Text Label;

	#endregion


}
