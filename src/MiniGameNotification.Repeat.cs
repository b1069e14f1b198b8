/*
 * Shows a popup with a title and text on a singleton root, then hides it after a delay. Each label
 * is shown only when its string is non-empty. Every SetText call restarts the hide timer, so a new
 * notification gets its full display time instead of being cut short by an earlier timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MiniGameNotification : SingletonBehaviour<MiniGameNotification> {
	public GameObject root;
	public UILabel notificationTitle;
	public UILabel notificationText;
	private Coroutine hideRoutine;

	private void Awake()
	{
		base.RegisterSingleton();
		root.SetActive(false);
		SetText(string.Empty, string.Empty);
	}

	public void SetText(string notificationTitle, string notificationText)
	{
		if(!string.IsNullOrEmpty(notificationTitle))
		{
			this.notificationTitle.gameObject.SetActive(true);
			this.notificationTitle.text = notificationTitle;
		}
		else
		{
			this.notificationTitle.gameObject.SetActive(false);
		}
		
		if(!string.IsNullOrEmpty(notificationText))
		{
			this.notificationText.gameObject.SetActive(true);
			this.notificationText.text = notificationText;
		}
		else
		{
			this.notificationText.gameObject.SetActive(false);
		}
		
		// Text alone does not open the root, so with an empty title the panel keeps its current
		// visibility.
		if(!string.IsNullOrEmpty(notificationTitle))
		{
			root.SetActive(true);
		}
		
		if(hideRoutine != null)
		{
			StopCoroutine(hideRoutine);
		}
		hideRoutine = StartCoroutine(HideAutomatically());
	}
		
	private IEnumerator HideAutomatically()
	{
		// The labels are cleared after 3 seconds and the root closes 0.25 seconds later, 3.25
		// seconds after the latest SetText.
		yield return new WaitForSeconds(3f);
		notificationTitle.text = string.Empty;
		notificationText.text = string.Empty;
		
		yield return new WaitForSeconds(0.25f);
		root.SetActive(false);
	}
}
