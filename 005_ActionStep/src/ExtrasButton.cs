using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Privaren.Models;


[RequireComponent(typeof(CanvasGroup))]
public class ExtrasButton : YUIAbstractButton
{
	private ExtrasContextualMenu contextualMenu;

	protected override void Awake()
	{
		base.Awake();
		// Stays non-interactive until Initialize has built a menu.
		SetInteractable(false);
	}

	public void Initialize(SongEntry songEntry, Mission mission, List<ExtrasAction> actions, string analyticsId = null)
	{
		// The previous menu is disposed before a new one is built, so calling Initialize again
		// leaves no stale menu behind.
		Disposable.SafeDispose(ref contextualMenu);
		contextualMenu = ExtrasContextualMenuFactory.InitAndPopulate(this, songEntry, mission, actions, ContextualMenu.MenuPosition.Top, -5f);

		if (!string.IsNullOrEmpty(analyticsId))
		{
			contextualMenu.EnableAnalyticsTracking("Song Overview And End Screen Contextual Menu", analyticsId);
		}
		SetInteractable(true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Disposable.SafeDispose(ref contextualMenu);
	}
}
