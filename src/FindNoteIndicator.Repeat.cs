/*
 * Keeps exactly one of two UI objects active, and gives the enabled object's position as the place
 * for effects.
 */
using UnityEngine;

public class FindNoteIndicator : MonoBehaviour
{
	public GameObject DisabledUI;
	public GameObject EnabledUI;

	public Vector3 EffectPosition
	{
		get
		{
			return this.EnabledUI.transform.position;
		}
	}
	
	public void SetEnabled( bool enabled = true )
	{
		this.DisabledUI.SetActive( !enabled );
		this.EnabledUI.SetActive( enabled );
	}
}
