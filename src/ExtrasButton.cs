/*
 * Button that opens a contextual menu of song actions, floating above itself. It stays
 * non-interactable from Awake until Initialize builds the menu, and the menu is disposed both when
 * Initialize runs again and on destroy.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Privaren.Models;


[RequireComponent(typeof(CanvasGroup))]
public class ExtrasButton : YUIAbstractButton
{
	private YUIContextualMenu<SongContextAction> contextualMenu;

	protected override void Awake()
	{
		base.Awake();
		SetInteractable(false);
	}

	/// <summary>The menu of the song's actions among those asked for; task is the task the song is played for.</summary>
	public void Initialize(SongContextualActionResult songActions, Task task, List<SongContextAction> actions, string analyticsId = null)
	{
		// Disposes the menu from any earlier call, so calling Initialize again replaces it instead
		// of leaving the old one alive.
		Disposable.SafeDispose(ref contextualMenu);
		contextualMenu = new YUIContextualMenu<SongContextAction>(songActions.GetActions(actions, analyticsId), new YUIFloatingBoxAnchor(this, null, YUIFloatingBoxAnchor.Side.Top, -5f));

		// Analytics tracking is turned on only when a non-empty id is given.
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
