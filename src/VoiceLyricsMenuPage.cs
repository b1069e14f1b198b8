/*
 * Shows karaoke lyrics for the current exercise in two phrase slots, with a mask that tracks
 * progress through the current phrase. When exercise data arrives, LoadNewLyrics parses the
 * phrases, records each phrase's overall time range and rebuilds the slots. Each frame, Update
 * takes a six-second window starting at the backing track position. It adds phrases that start
 * inside that window to an index buffer, keeps the buffer in ascending order and drops phrases
 * that no longer overlap the window. It then fills at most one free slot and refreshes the mask.
 * Subscriptions made in Awake switch colour palettes, clear slots on restart, hide the page on
 * exit and toggle visibility when the lyrics mode changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evaluation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Privaren.Utilities;
using Zenject;
using UniRx;

public class VoiceLyricsMenuPage : MenuPage<VoiceLyricsMenuPage>
{
	/// <summary>
	/// Awake reads mainGameplayEvents and exerciseDataSource, so these fields must be assigned
	/// before Awake runs.
	/// </summary>
	[Inject]
	public void Initialize(EvaluationInput mainGameplayArgs, UniRx.IObservable<ExerciseData> exerciseDataSource, IBackingTrackStateProvider backingTrackState, ILyricsModeSwitcher lyricsManager, MainGameplayEvents mainGameplayEvents)
	{
		this.mainGameplayArgs = mainGameplayArgs;
		this.exerciseDataSource = exerciseDataSource;
		this.backingTrackState = backingTrackState;
		this.lyricsManager = lyricsManager;
		this.mainGameplayEvents = mainGameplayEvents;
	}

	public static void Show()
	{
		VoiceLyricsMenuPage voiceLyricsMenuPage = CreateInstance();
		voiceLyricsMenuPage.ShowInstance();
	}

	public static void Hide()
	{
		// Does nothing when no instance exists, so the MainGameplayExited subscription can call it
		// unconditionally.
		if (!(Instance == null))
		{
			Instance.Close();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The UniRx subscriptions are tied to this component with AddTo, but OnDisplayingPopup is
		// a plain C# event, so OnDestroy must unsubscribe it by hand.
		MainGameplayController.LegacyPracticeModeEnabled.Subscribe(HandleOnPracticeModeEnabled).AddTo(this);
		mainGameplayEvents.SongRestarted.Subscribe(delegate
		{
			HandleOnSongRestarted();
		}).AddTo(this);
		MainGameplayController.MainGameplayExited.Subscribe(delegate
		{
			Hide();
		}).AddTo(this);
		LyricsModeController.LyricsModeSwitched.Subscribe(HandleOnLyricsModeChanged).AddTo(this);
		GameplayStatusNotifierUI.OnDisplayingPopup += HandleOnShowingPopup;
		// Null data is filtered out here, so LoadNewLyrics always receives a value to parse.
		exerciseDataSource.Where((ExerciseData data) => data != null).Subscribe(LoadNewLyrics)
			.AddTo(this);
	}

	private void HandleOnLyricsModeChanged(LyricsMode mode)
	{
		// Being in karaoke mode alone does not show the page; UpdateLyricsVisibility also requires
		// loaded phrases.
		isKaraokeLyrics = mode == LyricsMode.Karaoke;
		UpdateLyricsVisibility();
	}

	private void Update()
	{
		// Nothing runs until lyrics have loaded; lyricPhrases is null before then, so this check
		// also covers the case where LoadNewLyrics has not run yet.
		if (lyricPhrases == null || lyricPhrases.Count == 0)
		{
			return;
		}
		playbackPosition = backingTrackState.CurrentPlaybackPositionInAir;
		// With playback at 10 s, the window covers 10 s to 16 s.
		TimeRange timeRange = TimeRange.FromStartAndDuration(playbackPosition, TimeSpan.FromSeconds(6.0));
		// The order matters: the order check may empty the buffer before removal, and slots are
		// filled only after stale phrases have freed theirs.
		AddNewPhrasesToBuffer(timeRange);
		CheckAndFixPhraseOrder();
		RemoveOldPhrases(timeRange);
		AddNewPhrasesToSlots();
		UpdateCurrentPhraseProgress();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		GameplayStatusNotifierUI.OnDisplayingPopup -= HandleOnShowingPopup;
	}

	private void ShowInstance()
	{
		// A match value of 0 makes the canvas scale by screen width.
		CanvasScaler.matchWidthOrHeight = 0f;
		Open();
	}

	private void HandleOnPracticeModeEnabled(bool enabled)
	{
		inPracticeMode = enabled;
		currentPalette = (inPracticeMode ? LyricColorPalette.PracticeMode : LyricColorPalette.Default);
		UpdateLyricColors();
		// Resets mask progress to zero, so the old fill is not left under the new palette.
		UpdateCurrentPhraseProgress(true);
	}

	private void HandleOnShowingPopup(bool isShowing)
	{
		if (isShowing)
		{
			currentPalette = LyricColorPalette.ShowingPopup;
		}
		else
		{
			// When a popup closes, the palette goes back to whichever one the practice-mode flag
			// selects.
			currentPalette = (inPracticeMode ? LyricColorPalette.PracticeMode : LyricColorPalette.Default);
		}
		UpdateLyricColors();
	}

	private void UpdateLyricColors()
	{
		for (int i = 0; i < lyricPhraseSlots.Count; i++)
		{
			lyricPhraseSlots[i].SetColorPalette(currentPalette);
		}
		phraseSlotMask.SetColorPalette(currentPalette);
	}

	private void HandleOnSongExited()
	{
		Hide();
	}

	private void HandleOnSongRestarted()
	{
		ClearPhraseSlots();
	}

	private void UpdateLyricsVisibility()
	{
		// Deactivating the GameObject also stops Update, so no buffering happens while hidden or
		// before any phrases exist.
		bool active = isKaraokeLyrics && lyricPhrases != null && lyricPhrases.Count > 0;
		base.gameObject.SetActive(active);
	}

	private void LoadNewLyrics(ExerciseData exerciseData)
	{
		lyricPhrases = LyricPhraseParser.Parse(exerciseData).ToList();
		lyricPhraseTimeRanges.Clear();
		lyricsCount = lyricPhrases.Count;
		int maxWordCount = 0;
		for (int i = 0; i < lyricsCount; i++)
		{
			List<string> words = lyricPhrases[i].Words;
			maxWordCount = ((words.Count > maxWordCount) ? words.Count : maxWordCount);
			// A phrase's range runs from the start of its first sub-range to the end of its last.
			// A phrase with no ranges gets a default TimeRange, which keeps this list
			// index-aligned with lyricPhrases.
			TimeRange item = ((lyricPhrases[i].TimeRanges.Count != 0) ? lyricPhrases[i].TimeRanges.First().Union(lyricPhrases[i].TimeRanges.Last(), false) : default(TimeRange));
			lyricPhraseTimeRanges.Add(item);
		}
		if (mainGameplayArgs != null && mainGameplayArgs.StartInPracticeMode)
		{
			currentPalette = LyricColorPalette.PracticeMode;
		}
		// Example: a longest phrase of 4 words gives 7 word slots.
		int wordSlotCount = maxWordCount * 2 - 1;
		// The old slots and buffer refer to the previous phrase list, so both are discarded before
		// the two new slots are built.
		for (int k = 0; k < lyricPhraseSlots.Count; k++)
		{
			UnityEngine.Object.Destroy(lyricPhraseSlots[k].gameObject);
		}
		lyricPhraseSlots.Clear();
		lyricPhraseIndexBuffer.Clear();
		for (int j = 0; j < 2; j++)
		{
			LyricPhraseSlot lyricPhraseSlot = UnityEngine.Object.Instantiate(phraseSlotProto);
			lyricPhraseSlot.Initialize(CurrentLinePosition, CurrentPhraseFontSize, NextPhraseFontSize, wordSlotCount, currentPalette, phraseSlotRoot);
			lyricPhraseSlots.Add(lyricPhraseSlot);
		}
		phraseSlotMask.SetColorPalette(currentPalette);
		phraseSlotMask.SetFontSize(CurrentPhraseFontSize);
		phraseSlotMask.SetPosition(CurrentLinePosition);
		// Reads the current mode directly, so visibility is correct even without a later
		// LyricsModeSwitched event.
		isKaraokeLyrics = lyricsManager.CurrentMode == LyricsMode.Karaoke;
		UpdateLyricsVisibility();
	}

	private void UpdateCurrentPhraseProgress(bool reset = false)
	{
		if (reset)
		{
			phraseSlotMask.SetProgress(0f);
			return;
		}
		foreach (LyricPhraseSlot lyricPhraseSlot in lyricPhraseSlots)
		{
			if (!lyricPhraseSlot.IsFree && lyricPhraseSlot.IsCurrentPhrase)
			{
				// The mask mirrors whichever occupied slot reports itself as current. Its fill
				// advances only while that slot is not moving.
				phraseSlotMask.SetPhrase(lyricPhraseSlot.Phrase.PhraseString, lyricPhraseSlot.GetWidth());
				if (!lyricPhraseSlot.IsMoving)
				{
					phraseSlotMask.SetProgress(lyricPhraseSlot.GetProgress(playbackPosition));
				}
				else
				{
					phraseSlotMask.SetProgress(0f);
				}
			}
		}
		// If the mask's LastUpdateTimeStamp is more than 2 seconds of real time behind, its
		// progress is zeroed.
		if (Time.realtimeSinceStartup - phraseSlotMask.LastUpdateTimeStamp > 2f)
		{
			phraseSlotMask.SetProgress(0f);
		}
	}

	private void AddNewPhrasesToBuffer(TimeRange window)
	{
		for (int phraseIndex = 0; phraseIndex < lyricsCount; phraseIndex++)
		{
			// A phrase enters the buffer once, when its start falls inside the window. Clearing
			// the buffer lets phrases be added again.
			if (Range.Contains(window, lyricPhraseTimeRanges[phraseIndex].Start) && !lyricPhraseIndexBuffer.Any((LyricPhrase.SettableValue entry) => entry.Value == phraseIndex))
			{
				lyricPhraseIndexBuffer.Add(new LyricPhrase.SettableValue(phraseIndex));
			}
		}
	}

	private void RemoveOldPhrases(TimeRange window)
	{
		// Iterates backwards so that removing an entry does not skip the next one.
		for (int i = lyricPhraseIndexBuffer.Count - 1; i >= 0; i--)
		{
			LyricPhrase.SettableValue entry = lyricPhraseIndexBuffer[i];
			// Removes a phrase only when it and the window do not overlap at all. With a 10–16 s
			// window, a 3–8 s phrase is removed. An 8–20 s phrase stays, because the window start
			// lies inside it.
			if (!Range.Contains(window, lyricPhraseTimeRanges[entry.Value].End) && !Range.Contains(window, lyricPhraseTimeRanges[entry.Value].Start) && !Range.Contains(lyricPhraseTimeRanges[entry.Value], window.Start) && !Range.Contains(lyricPhraseTimeRanges[entry.Value], window.End))
			{
				lyricPhraseIndexBuffer.Remove(entry);
				int slotIndex = lyricPhraseSlots.FindIndex((LyricPhraseSlot slot) => slot.PhraseIndex == entry.Value);
				if (slotIndex >= 0)
				{
					lyricPhraseSlots[slotIndex].FreeSlot();
				}
				// Runs after each removal so the remaining slots are re-ranked.
				UpdateSlotOrder();
			}
		}
	}

	/// <summary>
	/// A phrase with a lower index can be appended after higher ones, for example after playback
	/// jumps back. ClearPhraseSlots then empties the buffer, so the next frame's
	/// AddNewPhrasesToBuffer rebuilds it in ascending order.
	/// </summary>
	private void CheckAndFixPhraseOrder()
	{
		tempSortingList.Clear();
		for (int i = 0; i < lyricPhraseIndexBuffer.Count; i++)
		{
			int phraseIndex = lyricPhraseIndexBuffer[i].Value;
			tempSortingList.Add(phraseIndex);
		}
		tempSortingList.Sort();
		for (int i = 0; i < lyricPhraseIndexBuffer.Count; i++)
		{
			if (tempSortingList[i] != lyricPhraseIndexBuffer[i].Value)
			{
				ReorderPhraseIndexBuffer();
				ClearPhraseSlots();
				break;
			}
		}
	}

	private void ReorderPhraseIndexBuffer()
	{
		// OrderBy builds a new list. HasBeenSet is reset so that every entry becomes eligible for
		// a slot again.
		lyricPhraseIndexBuffer = lyricPhraseIndexBuffer.OrderBy((LyricPhrase.SettableValue entry) => entry.Value).ToList();
		for (int i = 0; i < lyricPhraseIndexBuffer.Count; i++)
		{
			lyricPhraseIndexBuffer[i].HasBeenSet = false;
		}
	}

	private void ClearPhraseSlots()
	{
		for (int i = 0; i < lyricPhraseSlots.Count; i++)
		{
			lyricPhraseSlots[i].FreeSlot();
		}
		lyricPhraseIndexBuffer.Clear();
		UpdateCurrentPhraseProgress(true);
	}

	/// <summary>
	/// Compares the sorted phrase indexes of slots holding a PhraseIndex with the previous
	/// snapshot, and reassigns orders only when they differ. Example: slots hold 5 and 6 and 5 is
	/// freed, so the slot holding 6 gets order 0.
	/// </summary>
	private void UpdateSlotOrder()
	{
		tempSortingList.Clear();
		tempSortingList.AddRange(slotIndexes);
		slotIndexes.Clear();
		for (int i = 0; i < lyricPhraseSlots.Count; i++)
		{
			if (lyricPhraseSlots[i].PhraseIndex.HasValue)
			{
				slotIndexes.Add(lyricPhraseSlots[i].PhraseIndex.Value);
			}
		}
		slotIndexes.Sort();
		if (slotIndexes.SequenceEqual(tempSortingList))
		{
			return;
		}
		for (int j = 0; j < lyricPhraseSlots.Count; j++)
		{
			if (!lyricPhraseSlots[j].IsFree && lyricPhraseSlots[j].PhraseIndex.HasValue)
			{
				int order = slotIndexes.IndexOf(lyricPhraseSlots[j].PhraseIndex.Value);
				lyricPhraseSlots[j].SetOrder(order);
			}
		}
	}

	private void AddNewPhrasesToSlots()
	{
		// Assigns at most one phrase per frame, to the first free slot. Its order equals the
		// number of occupied slots, so with one slot in use the new phrase gets order 1.
		for (int i = 0; i < lyricPhraseIndexBuffer.Count; i++)
		{
			if (lyricPhraseIndexBuffer[i].HasBeenSet)
			{
				continue;
			}
			LyricPhraseSlot lyricPhraseSlot = lyricPhraseSlots.FirstOrDefault((LyricPhraseSlot slot) => slot.IsFree);
			if (lyricPhraseSlot != null)
			{
				int phraseIndex = lyricPhraseIndexBuffer[i].Value;
				int order = lyricPhraseSlots.FindAll((LyricPhraseSlot slot) => !slot.IsFree).Count;
				LyricPhrase phrase = lyricPhrases[phraseIndex];
				lyricPhraseSlot.SetPhrase(phrase, phraseIndex);
				lyricPhraseSlot.SetOrder(order);
				lyricPhraseIndexBuffer[i].HasBeenSet = true;
				break;
			}
		}
	}

    [SerializeField]
    private LyricPhraseSlot phraseSlotProto;

    [SerializeField]
    private RectTransform phraseSlotRoot;

    [SerializeField]
    private LyricPhraseSlotMask phraseSlotMask;

	private IBackingTrackStateProvider backingTrackState;

	private UniRx.IObservable<ExerciseData> exerciseDataSource;

    private EvaluationInput mainGameplayArgs;

	private ILyricsModeSwitcher lyricsManager;

	private MainGameplayEvents mainGameplayEvents;

    /// <summary>
    /// Holds the two slots created by LoadNewLyrics.
    /// </summary>
    private List<LyricPhraseSlot> lyricPhraseSlots = new List<LyricPhraseSlot>(2);

    private int lyricsCount;

    private List<LyricPhrase> lyricPhrases;

    /// <summary>
    /// Each entry holds a phrase index and a flag that is set once that phrase has been placed in a
    /// slot.
    /// </summary>
    private List<LyricPhrase.SettableValue> lyricPhraseIndexBuffer = new List<LyricPhrase.SettableValue>();

    /// <summary>
    /// Index-aligned with lyricPhrases; it is rebuilt on each load.
    /// </summary>
    private List<TimeRange> lyricPhraseTimeRanges = new List<TimeRange>();

	private TimeSpan playbackPosition;

	private LyricColorPalette currentPalette;

    private bool inPracticeMode;

	private const int NextPhraseFontSize = 70;

	private const int CurrentPhraseFontSize = 90;

	private const float CurrentLinePosition = 170f;

	private const int NumPhraseSlots = 2;

	private const int NextLyricLookAheadSeconds = 6;

	/// <summary>
	/// A scratch list shared by CheckAndFixPhraseOrder and UpdateSlotOrder. Each clears it before
	/// use.
	/// </summary>
	private List<int> tempSortingList = new List<int>();

	/// <summary>
	/// The last sorted snapshot of phrase indexes held by slots, which UpdateSlotOrder compares
	/// against.
	/// </summary>
	private List<int> slotIndexes = new List<int>(2);

	private bool isKaraokeLyrics;
}
