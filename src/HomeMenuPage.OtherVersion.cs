/*
 * Builds the home screen. Awake creates one smart-link view per static entry, and all of them
 * share one ReactiveProperty with the main action button, then sizes the link strip. From Start,
 * each distinct lesson status, and each resume from pause, runs Refresh. Refresh sets the
 * headline, the message, the accent colour and what the main button does.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren;
using Zenject;

public class HomeMenuPage : TopMenuPage<HomeMenuPage>
{
	private const int LinksPerPage = 4;

	public Text Headline;

	public Text Message;

	public Text MainActionText;

	public GenericTimerDisplay Timer;

	public ResponsiveCover CoverImage;

	public Image MainButtonBaseImage;

	public Button MainActionButton;

	public HomeSmartLinkView SmartLinkPrefab;

	public RectTransform LinksWrapper;

	public Sprite[] SmartLinkIcons;

	private Action mainAction;

	private ShopManager shopManager;

	private PlaytimeManager playtimeManager;

	/// <summary>
	/// List order sets display order. Each Icon value indexes SmartLinkIcons, so that array needs a
	/// sprite at every index used here.
	/// </summary>
	private static List<HomeSmartLinkData> smartLinks = new List<HomeSmartLinkData>
	{
		new HomeSmartLinkData("Discover songs\nfor your level", "collection/discover", IconName.Discover, false),
		new HomeSmartLinkData("Continue your\ncurrent mission", "mission/current", IconName.Play, true),
		new HomeSmartLinkData("Play your\nfavorite songs", "collection/favorites", IconName.Favorite, false),
		new HomeSmartLinkData("Go to your\nsong history", "collection/history", IconName.History, false)
	};

	public static ReactiveProperty<bool> SharedCommandCanExecute { get; private set; }

	[Inject]
	public void InjectDependencies(ShopManager sm, PlaytimeManager pm)
	{
		shopManager = sm;
		playtimeManager = pm;
	}

	public void InvokeDailyLesson()
	{
		MainActionButton.onClick.Invoke();
	}

	protected override void Awake()
	{
		base.Awake();
		// Replaced on every Awake, so the static property exposes the most recently awakened
		// page's gate.
		SharedCommandCanExecute = new ReactiveProperty<bool>(initialValue: true);
		foreach (HomeSmartLinkData smartLink in smartLinks)
		{
			GameObjectUtils.InstantiateAndPrepare(LinksWrapper, SmartLinkPrefab).Initialize(smartLink, SmartLinkIcons[(int)smartLink.Icon], SharedCommandCanExecute);
		}
		// Width in page units. With four links or fewer anchorMax.x is 1 and the strip fills its
		// parent; with six links it is 6/4 - 0.4 = 1.1.
		int num = Mathf.Max(4, smartLinks.Count);
		float num2 = (num > 4) ? (-0.4f) : 0f;
		LinksWrapper.anchorMax = new Vector2((float)num / 4f + num2, LinksWrapper.anchorMax.y);
		// The shared can-execute source is set false while the returned one-second timer runs.
		// This disables the main button and every smart link for that second, which blocks double
		// taps.
		MainActionButton.BindToOnClick(SharedCommandCanExecute, delegate
		{
			// mainAction stays null until the first Refresh, so an early tap only sends analytics.
			Action action = mainAction;
			if (action != null)
			{
				action();
			}
			AnalyticsForwarder.SendButtonPressEvent(MainActionText.text, new Dictionary<string, object>
			{
				{ "Source", "Home Screen" }
			});
			return Observable.Timer(TimeSpan.FromSeconds(1.0)).AsUnitObservable();
		}).AddTo(this);
		(from _ in Observable.EveryApplicationPause()
		where !_
		select _).Subscribe(delegate
		{
			Refresh(UserLesson.StatusCode.Value);
		}).AddTo(this);
	}

	/// <summary>
	/// Any status other than Completed gets the greeting. Dummy profiles get it without a name.
	/// </summary>
	private static string GetHeadlineForStatus(UserLesson.Status status)
	{
		return status switch
		{
			UserLesson.Status.Completed => "Congrats! You’ve completed today’s lesson.", 
			_ => string.Format("Hi{0}!\nHere’s your personalized lesson for today.", SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile ? string.Empty : (" " + SingletonBehaviour<ProfileManager>.Instance.Current.DisplayName)), 
		};
	}

	private static string GetMessageForStatus(UserLesson.Status status)
	{
		if (status == UserLesson.Status.Completed)
		{
			return "Practice makes perfect. Come back tomorrow for your next lesson.";
		}
		return string.Empty;
	}

	private static Color GetAccentForStatus(UserLesson.Status status)
	{
		if (status != UserLesson.Status.Completed)
		{
			return Colors.Green;
		}
		return Colors.Badges.Gold;
	}

	private void Start()
	{
		CoverImage.Populate(ApiAddresses.CloudFrontBaseUrl + "/home/cover_test.jpg");
		(from _ in UserLesson.StatusCode.DistinctUntilChanged()
		select _).Subscribe(delegate(UserLesson.Status s)
		{
			Refresh(s);
		}).AddTo(this);
	}

	private void Refresh(UserLesson.Status status)
	{
		Headline.text = GetHeadlineForStatus(status);
		Message.text = GetMessageForStatus(status);
		// The message line is hidden when empty, which is every status except Completed.
		Message.gameObject.SetActive(!string.IsNullOrEmpty(Message.text));
		MainButtonBaseImage.color = GetAccentForStatus(status);
		switch (status)
		{
		case UserLesson.Status.Completed:
		{
			MainActionText.text = "Take another lesson now";
			mainAction = delegate
			{
				if (UserLesson.CanUserPlayAnotherLesson)
				{
					UserLesson.StartRandomLesson();
					DailyLessonMenuPage.Show();
				}
				else
				{
					shopManager.ShowAvailablePurchases();
				}
			};
			// The countdown runs only when no further lesson is allowed today; the button then
			// leads to purchases.
			if (!UserLesson.CanUserPlayAnotherLesson)
			{
				Timer.Begin(UserLesson.TimeLeftForNextLesson, GenericTimerDisplay.Mode.CountDown, "NEXT LESSON AVAILABLE IN <b>", "</b>");
			}
			break;
		}
		// Both statuses share one action and differ only in the "Start" or "Continue" label.
		// Statuses not listed in this switch keep the previous text and action.
		case UserLesson.Status.Available:
		case UserLesson.Status.Ongoing:
		{
			MainActionText.text = $"{((status == UserLesson.Status.Available) ? "Start" : "Continue")} your lesson";
			mainAction = delegate
			{
				// Opens the lesson only when ShowFeedbackToUser is true; otherwise it shows the
				// purchase options.
				if (playtimeManager.ShowFeedbackToUser.Value)
				{
					DailyLessonMenuPage.Show();
				}
				else
				{
					shopManager.ShowAvailablePurchases();
				}
			};
			break;
		}
		}
	}
}
