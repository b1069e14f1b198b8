/*
 * Base page that opens itself, creates a rating form in its content and hands it the page's submit
 * button, with Close as the close callback. Close, whether reached by submitting or by Hide, runs
 * the base close and then the caller's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public abstract class RatingMenuPage<Page, T> : AnimatedMenuPage<Page>
where Page : RatingMenuPage<Page, T>
where T : class, IRateable
{
	[SerializeField] private RatingForm ratingFormPrefab;
	[SerializeField] private Button submitButton;

	private Action callback;

	protected RatingMenuPage()
	{
	}

	public T Model { get; private set; }

	protected void ShowInstance(T model, Action callback)
	{
		Open();

		Model = model;
		this.callback = callback;

		var ratingForm = Content.gameObject.InstantiateAndPrepare(ratingFormPrefab);
		ratingForm.Initialize(Model, submitButton, Close, true, true);
	}

	public static void Hide()
	{
		if (Instance == null)
			return;

		Instance.Close();
	}

	protected override void Close()
	{
		base.Close();

		if (callback != null)
			callback();
	}
}
