/*
 * Tags a UI object with the TagTypes value that ContentListRow checks per song.
 */
using UnityEngine;

public class ContentTagDisplay : MonoBehaviour {

	public TagTypes TagType;
}
