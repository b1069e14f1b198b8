/*
 * Switches tabs on a menu page. The show action must set CurrentTab, which is then activated and
 * has its anchored position and size delta zeroed. When a tab is already showing on an active
 * page, the content is animated out, swapped, then animated back in.
 */
using System;
using System.Collections;
using UnityEngine;

public class TabbedMenuPage<T> : AnimatedMenuPage<T>
	where T : TabbedMenuPage<T>
{
	public MenuButtonManager ButtonManager;
	public ContentAnimator TabContent;

	protected GameObject CurrentTab { get; set; }

	protected void ShowTab(Action showAction)
	{
		if (CurrentTab == null || !gameObject.activeSelf)
		{
			SwitchTabs(showAction);
		}
		else
		{
			// Stops any reload still running, so only the newest tab switch completes.
			StopAllCoroutines();
			StartCoroutine(ReloadCoroutine(showAction));
		}
	}

	protected virtual IEnumerator ReloadCoroutine(Action showAction)
	{
		TabContent.Hide();

		while(TabContent.AnimationState != ContentAnimator.States.Hidden)
		{
			yield return null;
		}

		SwitchTabs(showAction);
		TabContent.Show();
	}

	private void SwitchTabs(Action showAction)
	{
		if (CurrentTab != null)
		{
			CurrentTab.SetActive(false);
		}

		// Run the passed 'show' action
		showAction();

		CurrentTab.SetActive(true);
		PrepareTab();
	}

	// prepare the (most recently shown) CurrentTab
	private void PrepareTab()
	{
		RectTransform t = CurrentTab.transform as RectTransform;

		t.anchoredPosition = Vector2.zero;
		t.sizeDelta = Vector2.zero;
	}
}
