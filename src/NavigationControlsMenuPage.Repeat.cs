/*
 * Shows a panel for moving between keytimes, which are titled playback positions. It has previous
 * and next buttons, the current title, and a scrollable row per keytime; every control seeks the
 * DspEngine playback. Show stores the array, and CurrentKeytimeIndexChanged supplies the current
 * index that drives the buttons and title. Rows are pooled children of the scroll content, reused
 * across arrays. The panel toggles between an expanded list and a collapsed bar through tweens.
 */
using System;
using DG.Tweening;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using LanleTor;

public class NavigationControlsMenuPage : AnimatedMenuPage<NavigationControlsMenuPage>
{
	private static readonly Vector2 MenuOpenedPanelSizeDelta = new Vector2(380.0f, 320.0f);
	private static readonly Vector2 MenuClosedPanelSizeDelta = new Vector2(300.0f, 90.0f);

	private const double PreviousTrackOffsetInSeconds = 1.0;
	private static readonly TimeSpan JumpToPreviousThreshold = TimeSpan.FromSeconds(PreviousTrackOffsetInSeconds);
	private const float AnimationDuration = 0.2f;
	private const float MenuOpenedImageZRotation = 90.0f;
	private const float MenuClosedImageZRotation = -90.0f;

	public Button PreviousTrackButton;
	public Button NextTrackButton;
	public Button OpenCloseMenuButton;
	public Image OpenCloseMenuButtonImage;
	public Text TrackTitleLabel;
	public RectTransform PanelRectTransform;
	public CanvasGroup ScrollRectCanvasGroup;
	public RectTransform ScrollContentViewRectTransform;
	public NavigationControlsRow NavigationRowPrefab;

	private KeytimeList.Keytime[] keytimeArray;

	/// <summary>
	/// While it holds -1 s, the elapsed time in PreviousTrackButtonPressed is negative and so stays
	/// under the threshold.
	/// </summary>
	private TimeSpan lastUpdatedPlaybackPosition = TimeSpan.FromSeconds(-1.0);

	private bool panelIsOpened = true;

	/// <summary>
	/// -1 means no current keytime: the title and previous button are hidden, and next targets
	/// index 0.
	/// </summary>
	private int currentKeytimeIndex = -1;

	public static void Show(KeytimeList.Keytime[] keytimeList)
	{
		NavigationControlsMenuPage instance = MenuPage<NavigationControlsMenuPage>.CreateInstance(null);
		instance.ShowInstance(keytimeList);
	}

	private void ShowInstance(KeytimeList.Keytime[] keytimeList)
	{
		keytimeArray = keytimeList;
		// Reset so an index from an earlier, possibly longer array is not applied to the new one.
		currentKeytimeIndex = -1;
		Open();
		RefreshKeytimeListUserInterface();
		RefreshCurrentRangeUserInterface();
	}

	public void CurrentKeytimeIndexChanged(int index)
	{
		// Out-of-range indices are ignored, leaving the current index and controls unchanged.
		if (index < 0 || index >= keytimeArray.Length)
			return;
		currentKeytimeIndex = index;
		RefreshCurrentRangeUserInterface();
	}

	public static void Hide()
	{
		if (MenuPage<NavigationControlsMenuPage>.Instance == null)
		{
			return;
		}

		MenuPage<NavigationControlsMenuPage>.Instance.Close();
	}

	protected override void Awake()
	{
		base.Awake();
		// If no array is assigned yet, both refreshes hide the buttons, title and rows; the panel
		// then starts collapsed with zero tween time.
		RefreshCurrentRangeUserInterface();
		RefreshKeytimeListUserInterface();
		SetPanelIsOpened(false, animate: false);
	}

	#region Button Events

	public void PreviousTrackButtonPressed()
	{
		if (keytimeArray == null)
		{
			return;
		}
		if (currentKeytimeIndex < 0)
		{
			return;
		}

		KeytimeList.Keytime currentTrack = keytimeArray[currentKeytimeIndex];
		var elapsedTime = lastUpdatedPlaybackPosition - currentTrack.Time;
		var previousIndex = currentKeytimeIndex - 1;
		// With the 1 s threshold, if the current keytime starts at 60 s and the position is 60.5
		// s, playback seeks to the previous keytime's start. At 75 s, or at index 0, it restarts
		// the current keytime instead.
		bool goToPreviousTrack = elapsedTime < JumpToPreviousThreshold && previousIndex >= 0;

		var timeToJump = goToPreviousTrack
			? keytimeArray[previousIndex].Time
			: currentTrack.Time;
	
		DspEngine.GetInstance().SeekPlaybackPosition(timeToJump, true, false);
	}

	public void NextTrackButtonPressed()
	{
		// From index -1 this gives 0, so next goes to the first keytime.
		int nextIndex = currentKeytimeIndex + 1;
		if (keytimeArray == null || nextIndex >= keytimeArray.Length)
		{
			return;
		}

		TimeSpan timeToJump = keytimeArray[nextIndex].Time;
		DspEngine.GetInstance().SeekPlaybackPosition(timeToJump, true, false);
	}

	public void MenuButtonPressed()
	{
		SetPanelIsOpened(!panelIsOpened, animate: true);
	}
	
	private void SetPanelIsOpened(bool isOpen, bool animate)
	{
		// Zero duration makes the tweens apply the end state at once.
		float animationTime = animate ? AnimationDuration : 0.0f;
		float imageZRotation = isOpen ? MenuOpenedImageZRotation : MenuClosedImageZRotation;
		float scrollContentViewAlpha = isOpen ? 1.0f : 0.0f;
		Vector2 panelSizeDelta = isOpen ? MenuOpenedPanelSizeDelta : MenuClosedPanelSizeDelta;

		OpenCloseMenuButtonImage.rectTransform
			.DORotate(new Vector3(0.0f, 0.0f, imageZRotation), animationTime)
			.SetEase(Ease.OutCubic);

		ScrollRectCanvasGroup
			.DOFade(scrollContentViewAlpha, animationTime)
			.SetEase(Ease.OutCubic);

		PanelRectTransform
			.DOSizeDelta(panelSizeDelta, animationTime, false)
			.SetEase(Ease.OutCubic);

		// Recorded here because MenuButtonPressed toggles from this value.
		panelIsOpened = isOpen;
	}

	#endregion

	#region User Interface

	private void RefreshKeytimeListUserInterface()
	{
		// Existing children are reused and only the shortfall is instantiated. For example, 3 rows
		// and 5 keytimes create 2 more; a later array of 2 hides rows 2 to 4 without destroying
		// them.
		int instantiatedRowsCount = ScrollContentViewRectTransform.childCount;
		int numberOfRowsRequired = keytimeArray != null ? keytimeArray.Length : 0;
		if (instantiatedRowsCount < numberOfRowsRequired)
		{
			InstantiateRows(numberOfRowsRequired - instantiatedRowsCount);
		}

		for (int i = 0; i < ScrollContentViewRectTransform.childCount; i++)
		{
			var navigationRowScript = ScrollContentViewRectTransform.GetChild(i).GetComponent<NavigationControlsRow>();
			if (navigationRowScript == null)
			{
				continue;
			}

			if (i < numberOfRowsRequired)
			{
				// Captured per row for the click listener below
				var track = keytimeArray[i];

				navigationRowScript.RowLabel.text = track.Title;
				// Cleared first so a reused row does not also seek to a keytime from an earlier
				// array.
				navigationRowScript.MainButton.onClick.RemoveAllListeners();
				navigationRowScript.MainButton.onClick.AddListener(() => {
					DspEngine.GetInstance().SeekPlaybackPosition(track.Time, true, false);
				});
				navigationRowScript.gameObject.SetActive(true);
			}
			else
			{
				// Hide unused rows
				navigationRowScript.gameObject.SetActive(false);
			}
		}
	}

	private void RefreshCurrentRangeUserInterface()
	{
		int nextIndex = currentKeytimeIndex + 1;
		int previousIndex = currentKeytimeIndex - 1;
		bool showPreviousButton = keytimeArray != null && previousIndex >= 0;
		bool showNextButton = keytimeArray != null && nextIndex < keytimeArray.Length;
		// The title needs a valid index, unlike the buttons, which only check their neighbour.
		bool showTrackTitleLabel = keytimeArray != null && currentKeytimeIndex >= 0 && currentKeytimeIndex < keytimeArray.Length;

		PreviousTrackButton.gameObject.SetActive(showPreviousButton);
		NextTrackButton.gameObject.SetActive(showNextButton);
		TrackTitleLabel.gameObject.SetActive(showTrackTitleLabel);
		if (showTrackTitleLabel)
		{
			TrackTitleLabel.text = keytimeArray[currentKeytimeIndex].Title;
		}
	}

	/// <summary>
	/// Creates the given number of new rows
	/// </summary>
	private void InstantiateRows(int count)
	{
		if (count <= 0)
		{
			return;
		}

		for (int i = 0; i < count; i++)
		{
			InstantiationUtilities.InstantiateAndPrepare(ScrollContentViewRectTransform, NavigationRowPrefab, false, null);
		}
	}

	#endregion
}
