/*
 * Shows one smart link and binds its button to the page's shared can-execute property, so any tap
 * locks every bound button for one second. A dummy profile tapping a link that does not allow it
 * is sent to account creation. The link is then opened from the callback given to that page. Other
 * taps open the deep link and log analytics.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren;

public class HomeSmartLinkView : MonoBehaviour
{
	public Text Label;

	public Image IconImage;

	public Button Button;

	private HomeSmartLinkData model;

	public void Initialize(HomeSmartLinkData smartLink, Sprite icon, ReactiveProperty<bool> commandSource, Color? iconColor = default(Color?))
	{
		model = smartLink;
		Label.text = model.Label;
		IconImage.sprite = icon;
		// Without iconColor, the prefab's own image colour is kept.
		if (iconColor.HasValue)
		{
			IconImage.color = iconColor.Value;
		}
		Button.BindToOnClick(commandSource, delegate
		{
			if (!model.AllowDummyUser && SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
			{
				// Newlines are replaced by spaces so multi-line labels arrive as one line in
				// analytics.
				AnalyticsForwarder.SendSmartLinkTapEvent("Smart Link: " + model.Label.Replace("\n", " "));
				AuthSignUpMenuBase<CreateAccountMenuPage>.Show((Action)delegate
				{
					ActionButtonClicked();
				});
			}
			else
			{
				ActionButtonClicked();
			}
			return Observable.Timer(TimeSpan.FromSeconds(1.0)).AsUnitObservable();
		}).AddTo(this);
	}

	private void ActionButtonClicked()
	{
		DeepLinkManager.Open(model.DeepLink);
		AnalyticsForwarder.SendButtonPressEvent(model.Label.Replace("\n", " "), new Dictionary<string, object>
		{
			{ "Source", "Home Screen Suggestions" }
		});
	}
}
