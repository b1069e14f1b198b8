using UnityEngine;

public class NGUIAnchorUpdater : MonoBehaviour
{
	void Start()
	{		
		// The static event outlives this component, so the handler must be removed on destroy as
		// well.
		UICamera.onScreenResize += OnScreenSizeChanged;
	}
	
	/// <summary>
	/// Without this, the static event would keep calling a destroyed component after every resize.
	/// </summary>
	void OnDestroy()
	{
		UICamera.onScreenResize -= OnScreenSizeChanged;
	}
	
	void OnScreenSizeChanged ()
	{		
		RefreshAnchors();
	}
	
	/// <summary>
	/// Recomputes the anchors for all NGUI UI elements.
	/// </summary>
	/// <param name='trans'>
	/// If non-null, only the anchors of this element and its children will be refreshed.
	/// <para>If this argument is not supplied, the anchors of all scene elements will be updated</para>
	/// </param>
	public static void RefreshAnchors( Transform trans = null )
	{
		UIRect[] anchors = null;
		if ( trans == null )
		{
			// Search everything
			anchors = FindObjectsOfType<UIRect>();
		}
		else
		{
			// Search transform hierarchy only
			anchors = trans.GetComponentsInChildren<UIRect>();
		}
		
		for ( int i = 0 ; i < anchors.Length ; i++ )
		{
			anchors[i].ResetAnchors();
		}
	}
}
