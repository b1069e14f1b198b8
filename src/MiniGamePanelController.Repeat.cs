/*
 * Plays show and hide clips on this object's Animation component in response to static events. The
 * pause menu, the end screen and the empty present screen hide the panel. Resume, either restart
 * button and closing the present screen show it again.
 */
using UnityEngine;

public class MiniGamePanelController : MonoBehaviour
{
	private Animation animator;
	
	private void Awake()
	{
		animator = gameObject.GetComponent<Animation>();
		
		MiniGameMain.OnShow_PauseMenu += Hide;
		MiniGameGeneralLogic.OnShowEndScreen += Hide;
		MiniGameGeneralLogic.OnShowPresent_Empty += Hide;
		MiniGamePresentMenu.OnHidePresentScreen += Show;
		MiniGamePauseMenu.OnResume_Pressed += Show;
		MiniGamePauseMenu.OnRestart_Pressed += Show;
		MiniGameEndMenu.OnRestart_Pressed += Show;
	}

	private void OnDestroy()
	{
		MiniGameMain.OnShow_PauseMenu -= Hide;
		MiniGameGeneralLogic.OnShowEndScreen -= Hide;
		MiniGameGeneralLogic.OnShowPresent_Empty -= Hide;
		MiniGamePresentMenu.OnHidePresentScreen -= Show;
		MiniGamePauseMenu.OnResume_Pressed -= Show;
		MiniGamePauseMenu.OnRestart_Pressed -= Show;
		MiniGameEndMenu.OnRestart_Pressed -= Show;
	}

	private void Hide()
	{
		string hideClip = GetClip("Hide");
		
		if(!string.IsNullOrEmpty(hideClip))
			animator.Play(hideClip);
	}

	private void Show()
	{
		string showClip = GetClip("Show");
		
		if(!string.IsNullOrEmpty(showClip))
			animator.Play(showClip);
	}

	// Animation helper functions
	public string GetClip(string keyword)
	{
		// Returns the first state, in enumeration order, whose name contains the keyword. If no
		// name matches, the empty string makes Show and Hide do nothing.
		foreach (AnimationState state in animator)
		{
			if(state.name.Contains(keyword))
				return state.name;
		}
		return string.Empty;
	}
}
