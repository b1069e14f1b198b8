using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An ear puzzle menu page that is used to display and solve ear puzzles.
/// </summary>
public class EarPuzzleMenuPage : AnimatedMenuPage<EarPuzzleMenuPage>
{
	/// <summary>
	/// The maximum amount of levels in an ear puzzle.
	/// Each level's completion is saved as one bit of the saved progress value.
	/// </summary>
	private const int MaxLevels = 10;

	/// <summary>
	/// The factor that tells us the time between cycling from one level to the other.
	/// </summary>
	private const float TransitionTimeBetweenLevels = 2.0f;

	/// <summary>
	/// Test locally.
	/// </summary>
	public bool TestLocally = false;

	/// <summary>
	/// This is a example string for local tests with JsonDotNet. It needs double quotes for every json string, because inside unity editor the normal json quotes aren't recognized and will fail.
	/// </summary>
	public string DataExample;

	/// <summary>
	/// The header of the ear puzzle.
	/// </summary>
	public Text Header;

	/// <summary>
	/// The skip button.
	/// </summary>
	public GameObject NextLevelButton;

	/// <summary>
	/// The goal prefab, defined in editor.
	/// </summary>
	public EarPuzzleGoal GoalPrefab;

	/// <summary>
	/// The connection prefab, defined in editor.
	/// </summary>
	public EarPuzzleConnection ConnectionPrefab;

	/// <summary>
	/// The note prefab, defined in editor.
	/// </summary>
	public EarPuzzleNote NotePrefab;

	/// <summary>
	/// The slot prefab, defined in editor.
	/// </summary>
	public EarPuzzleSlot SlotPrefab;

	/// <summary>
	/// The start prefab, defined in editor.
	/// </summary>
	public EarPuzzleStart StartPrefab;

	/// <summary>
	/// The level prefab, defined in editor.
	/// </summary>
	public EarPuzzleLevel LevelPrefab;

	/// <summary>
	/// The level navigation bar.
	/// </summary>
	public EarPuzzleLevelBar NavigationBar;

	/// <summary>
	/// The index order here is also the order of the bar icons and of the completion bits in the
	/// saved value.
	/// </summary>
	public List<EarPuzzleLevel> PuzzleLevels;

	/// <summary>
	/// The Data Task.
	/// </summary>
	private MinigameTask task;

	/// <summary>
	/// The level pool.
	/// </summary>
	private Pool<EarPuzzleLevel> levelPool;

	/// <summary>
	/// The note pool.
	/// </summary>
	private Pool<EarPuzzleNote> notePool;

	/// <summary>
	/// The goal pool.
	/// </summary>
	private Pool<EarPuzzleGoal> goalPool;

	/// <summary>
	/// The connection pool.
	/// </summary>
	private Pool<EarPuzzleConnection> connectionPool;

	/// <summary>
	/// The slot pool.
	/// </summary>
	private Pool<EarPuzzleSlot> slotPool;

	/// <summary>
	/// The start pool.
	/// </summary>
	private Pool<EarPuzzleStart> startPool;

    /// <summary>
    /// The current index inside the puzzle levels.
    /// </summary>
    public int CurrentLevelIndex = 0;

    /// <summary>
    /// The currently active level
    /// </summary>
    public EarPuzzleLevel ActiveLevel
    {
        get
        {
            // Null while there is no level list or the index is out of range.
            if (CurrentLevelIndex >= 0 && PuzzleLevels != null && CurrentLevelIndex < PuzzleLevels.Count)
            {
                return PuzzleLevels[CurrentLevelIndex];
            }

            return null;
        }
    }

    /// <summary>
    /// Gets the amount of completed levels of this ear puzzle.
    /// </summary>
    public int CompletedLevelCount
    {
        get
        {
            if (PuzzleLevels != null)
            {
                return PuzzleLevels.Count(level => level.LevelState == EarPuzzleLevelState.Completed);
            }

            return 0;
        }
    }

    /// <summary>
    /// Show the ear puzzle menu page as overlay with a specific task and optionally, which level to show first.
    /// </summary>
    /// <param name="puzzleTask">The task of the lesson.</param>
    /// <param name="levelIndex">The nullable level index.</param>
    public static void Show(MinigameTask puzzleTask, int? levelIndex = null)
	{
		// Creates the instance before the next line uses it.
		MenuPage<EarPuzzleMenuPage>.CreateInstance();
		MenuPage<EarPuzzleMenuPage>.Instance.ShowInstance(puzzleTask, levelIndex);
	}

    /// <summary>
    /// Shows the ear puzzle menu page as overlay with a specific task and optionally, which level to show first.
    /// </summary>
    /// <param name="puzzleTask">The task.</param>
    /// <param name="levelIndex">The nullable level index.</param>
    private void ShowInstance(MinigameTask puzzleTask, int? levelIndex = null)
	{
		Open();
		task = puzzleTask;

		// Each show gets fresh pools, a fresh level list and the first level as the current one, so
		// objects and the level index from an earlier show are not reused.
		InitializeData();

		EarPuzzleTaskData data;
		if (TestLocally)
		{
			data = JsonConvert.DeserializeObject<EarPuzzleTaskData>(DataExample);
		}
		else
		{
            // Null when GameData is not EarPuzzleTaskData.
            data = task.GameData as EarPuzzleTaskData;
		}

		CreateLevels(data);

		// Without an index, start at the first level and skip completed ones. An explicit index is
		// forced and shown as is.
		levelIndex = GetNextLevelToShow(levelIndex.HasValue ? levelIndex.Value : 0, levelIndex.HasValue);

		// Only the level about to be shown gets true.
		SetNoteAnimationTimes(levelIndex.Value);
		ShowLevel(levelIndex.Value);
	}

	/// <summary>
	/// Hide the ear puzzle menu page.
	/// </summary>
	public static void Hide()
	{
		if (MenuPage<EarPuzzleMenuPage>.Instance == null)
		{
			return;
		}
		MenuPage<EarPuzzleMenuPage>.Instance.Close();
	}

	/// <summary>
	/// Initializes the data.
	/// </summary>
	private void InitializeData()
	{
		PuzzleLevels = new List<EarPuzzleLevel>();
		CurrentLevelIndex = 0;
		levelPool = new Pool<EarPuzzleLevel>(InstantiateLevel);
		notePool = new Pool<EarPuzzleNote>(InstantiateNote);
		goalPool = new Pool<EarPuzzleGoal>(InstantiateGoal);
		connectionPool = new Pool<EarPuzzleConnection>(InstantiateConnection);
		slotPool = new Pool<EarPuzzleSlot>(InstantiateSlot);
		startPool = new Pool<EarPuzzleStart>(InstantiateStart);
	}

	/// <summary>
	/// Creates the levels.
	/// </summary>
	/// <param name="puzzleData">Puzzle data.</param>
	private void CreateLevels(EarPuzzleTaskData puzzleData)
	{
		EarPuzzleLevel puzzleLevel;
		// Gives one state per level of puzzleData, the example data too when testing locally.
		// Throws when that count exceeds MaxLevels.
		var states = FloatToLevelState(task.Completion, puzzleData.Levels.Count);

		for (var level = 0; level < puzzleData.Levels.Count; level++)
		{
			puzzleLevel = levelPool.Get();
			var notes = new List<EarPuzzleNote>();
			var connections = new List<EarPuzzleConnection>();
			var nodes = new List<EarPuzzleNode>();

			foreach (var node in puzzleData.Levels[level].Nodes)
			{
				EarPuzzleNode puzzleNode = null;
				// Node types other than Start, Slot and Goal get no object and are dropped from
				// the level.
				switch (node.Type)
				{
					case EarPuzzleNodeType.Start:
						puzzleNode = startPool.Get();
						break;
					case EarPuzzleNodeType.Slot:
						puzzleNode = slotPool.Get();
						break;
					case EarPuzzleNodeType.Goal:
						puzzleNode = goalPool.Get();
						break;
				}

				if (puzzleNode != null)
				{
					nodes.Add(puzzleNode);
					puzzleNode.NodeData = node;
				}
			}

			foreach (var connection in puzzleData.Levels[level].Connections)
			{
				EarPuzzleConnection puzzleConnection = connectionPool.Get();
				puzzleConnection.ConnectionData = connection;
				connections.Add(puzzleConnection);
			}

			for (int n = 0; n < puzzleData.Levels[level].Notes.Count; n++)
			{
				EarPuzzleNote puzzleNote = notePool.Get();
				puzzleNote.SetData(puzzleData.Levels[level].Notes[n]);
				notes.Add(puzzleNote);
			}

			puzzleLevel.SetData(puzzleData.Levels[level], notes, connections, nodes);
			puzzleLevel.LevelState = states[level];
			PuzzleLevels.Add(puzzleLevel);
		}

		// Runs after all levels are added so each icon's number matches its index in PuzzleLevels.
		NavigationBar.Initialize(PuzzleLevels, OnLevelButtonClicked, true);
	}

	/// <summary>
	/// Sets the note animation times.
	/// </summary>
	/// <param name="index">Index.</param>
	private void SetNoteAnimationTimes(int index)
	{
		for (int i = 0; i < PuzzleLevels.Count; i++)
		{
			PuzzleLevels[i].SetNoteAnimationTimes(i == index);
		}
	}

	/// <summary>
	/// Called when a navigation button is clicked.
	/// </summary>
	/// <param name="i">Index.</param>
	private void OnLevelButtonClicked(int i)
	{
		// Clicking the current level does nothing. Forcing lets completed levels be replayed.
		if (i != CurrentLevelIndex)
		{
			ShowLevel(GetNextLevelToShow(i, true));
			ShowSkipButton(false);
		}
	}

	/// <summary>
	/// Called when the back button or X-button is pressed.
	/// </summary>
	public override void OnBackPressed()
	{
		// Progress is saved before the end page opens and this page closes.
		SavePuzzleCompletion();
		MinigameEndMenuPage.Show(task);
		Hide();
	}

	/// <summary>
	/// Takes the state of all levels and concatenates a float that represents it. Then saves it to the web request.
	/// </summary>
	private void SavePuzzleCompletion()
	{
		if (TestLocally)
		{
			return;
		}

		// Combining with the loaded progress saves a level as completed if either source has it
		// completed, so saving never clears a completion.
		var combinedLevelStates = CombineStates(PuzzleLevels, FloatToLevelState(task.Completion, (task.GameData as EarPuzzleTaskData).Levels.Count));
		var floatToSave = LevelStateToFloat(combinedLevelStates);
		task.SetCompletion(floatToSave, true, true);
	}

	/// <summary>
	/// Operator to check both given list for the maximum level. If either one is completed, they'll be completed.
	/// </summary>
	/// <returns>The combined state list.</returns>
	/// <param name="levelStates">Level states.</param>
	/// <param name="loaded">Loaded states.</param>

	private List<EarPuzzleLevelState> CombineStates(List<EarPuzzleLevel> levelStates, List<EarPuzzleLevelState> loaded)
	{
		if (levelStates.Count != loaded.Count)
		{
			return null;
		}

		List<EarPuzzleLevelState> combined = new List<EarPuzzleLevelState>();

		for (int i = 0; i < levelStates.Count; i++)
		{
			// Only Completed survives in the save, so every other state is folded into Played.
			var comp = levelStates[i].LevelState == EarPuzzleLevelState.Completed || loaded[i] == EarPuzzleLevelState.Completed ? EarPuzzleLevelState.Completed : EarPuzzleLevelState.Played;
			combined.Add(comp);
		}

		return combined;
	}

	/// <summary>
	/// Shows the level at the given index, or closes the puzzle when the index is past the last level.
	/// </summary>
	/// <param name="index">Index.</param>
	private void ShowLevel(int index)
	{
		foreach (EarPuzzleLevel level in PuzzleLevels)
		{
			level.Hide();
		}

		// Marks the level being left as Played unless it is completed. This must run before
		// CurrentLevelIndex changes below.
		if (PuzzleLevels[CurrentLevelIndex].LevelState != EarPuzzleLevelState.Completed)
		{
			PuzzleLevels[CurrentLevelIndex].LevelState = EarPuzzleLevelState.Played;
		}

		// If this happens then the player has completed the last level of this puzzle.
		if (index >= PuzzleLevels.Count)
		{
			// An index past the last level saves progress and closes the page.
			OnBackPressed();
		}
		else
		{
			CurrentLevelIndex = index;
			PuzzleLevels[CurrentLevelIndex].Show();
			Header.text = PuzzleLevels[CurrentLevelIndex].LevelName;

			// The newly shown level counts as Played, so its icon leaves the Unplayed look.
			if (PuzzleLevels[CurrentLevelIndex].LevelState != EarPuzzleLevelState.Completed)
			{
				PuzzleLevels[CurrentLevelIndex].LevelState = EarPuzzleLevelState.Played;
			}
		}

		// Runs after CurrentLevelIndex changes so the bar's selection follows ActiveLevel.
		NavigationBar.UpdateLevelStates(PuzzleLevels);
	}

	/// <summary>
	/// Gets the next level to show.
	/// </summary>
	/// <returns>The next level to show.</returns>
	/// <param name="index">Index.</param>
	private int GetNextLevelToShow(int index, bool forceShow = false)
	{
		// True when at least one level is Unplayed.
		bool noCompleteds = false;

		foreach (var level in PuzzleLevels)
		{
			noCompleteds = noCompleteds || level.LevelState == EarPuzzleLevelState.Unplayed;
		}

		// Completed levels are skipped only when not forced and some level is still Unplayed. The
		// result can equal PuzzleLevels.Count, which ShowLevel treats as the end.
		if (noCompleteds && !forceShow)
		{
			while (index < PuzzleLevels.Count && PuzzleLevels[index].LevelState == EarPuzzleLevelState.Completed)
			{
				index++;
			}
		}

		return index;
	}

	/// <summary>
	/// Instantiate a level.
	/// </summary>
	/// <returns>The level.</returns>
	private EarPuzzleLevel InstantiateLevel()
	{
        var level = Content.transform.InstantiateAndPrepare(LevelPrefab);

        RectTransform ltf = level.GetComponent<RectTransform>();
		// Zero offsets make the level's rect edges coincide with its anchors.
		ltf.offsetMax = new Vector2(0, 0);
		ltf.offsetMin = new Vector2(0, 0);

		return level;
	}

	/// <summary>
	/// Instantiate a slot node.
	/// </summary>
	/// <returns>The slot.</returns>
	private EarPuzzleSlot InstantiateSlot()
	{
        var slot = Content.transform.InstantiateAndPrepare(SlotPrefab);
        return slot;
	}

	/// <summary>
	/// Instantiate a note.
	/// </summary>
	/// <returns>The note.</returns>
	private EarPuzzleNote InstantiateNote()
	{
        var note = Content.transform.InstantiateAndPrepare(NotePrefab);
        return note;
	}

	/// <summary>
	/// Instantiate a start node.
	/// </summary>
	/// <returns>The start.</returns>
	private EarPuzzleStart InstantiateStart()
	{
        var start = Content.transform.InstantiateAndPrepare(StartPrefab);
        return start;
	}

	/// <summary>
	/// Instantiate a goal node.
	/// </summary>
	/// <returns>The goal.</returns>
	private EarPuzzleGoal InstantiateGoal()
	{
        var goal = Content.transform.InstantiateAndPrepare(GoalPrefab);
        return goal;
	}

	/// <summary>
	/// Instantiate a connection between two nodes.
	/// </summary>
	/// <returns>The connection.</returns>
	private EarPuzzleConnection InstantiateConnection()
	{
        var connnection = Content.transform.InstantiateAndPrepare(ConnectionPrefab);
        return connnection;
	}

	/// <summary>
	/// Called when a level is completed.
	/// </summary>
	public void LevelWasCompleted()
	{
		// Requires a shown level, since ActiveLevel is null otherwise.
		ActiveLevel.LevelState = EarPuzzleLevelState.Completed;
		// Waits TransitionTimeBetweenLevels seconds, then advances like the skip button, passing
		// over completed levels.
		CoroutineExtensions.SafelyStartDelayedCoroutine(this, TransitionTimeBetweenLevels, NextLevelClicked);
	}

	/// <summary>
	/// Sets the show status of the skip button.
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	public void ShowSkipButton(bool show)
	{
		NextLevelButton.gameObject.SetActive(show);
	}

	/// <summary>
	/// Called when the skipbuttton is clicked, shows the next level in the list (if possible).
	/// </summary>
	public void NextLevelClicked()
	{
		ShowLevel(GetNextLevelToShow(CurrentLevelIndex + 1));
		ShowSkipButton(false);
	}

	/// <summary>
	/// Converts a hex string to color.
	/// </summary>
	/// <returns>The color.</returns>
	/// <param name="hex">Hex string.</param>
	public static Color HexToColor(string hex)
	{
		// Expects at least six hex digits with no leading '#', and alpha is always 255. "FF8000"
		// gives (255, 128, 0).
		var hexR = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
		var hexG = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
		var hexB = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
		return new Color32(hexR, hexG, hexB, 255);
	}

	/// <summary>
	/// Converts a list of LevelStates to a float.
	/// </summary>
	/// <returns>The float value of the list.</returns>
	/// <param name="levelStates">List of LevelStates.</param>
	public static float LevelStateToFloat(List<EarPuzzleLevelState> levelStates)
	{
		// Each level needs its own bit below 2^MaxLevels.
		if (levelStates.Count > MaxLevels)
		{
			throw new ArgumentOutOfRangeException("levelStates", "can't have more than " + MaxLevels + " levels");
		}

		float number = 0;
		bool allCompleted = true;

		for (int i = 0; i < levelStates.Count; i++)
		{
			bool isComplete = levelStates[i] == EarPuzzleLevelState.Completed;
			allCompleted = allCompleted && isComplete;
			// Bit i is set for completed level i, so levels 0 and 2 completed gives 1 + 4 = 5.
			number += (isComplete ? 1 : 0) * (1 << (i & 31));
		}

		// The bits are divided by 2^10 = 1024, so 5 saves as 5/1024 ≈ 0.0049. The value stays at
		// most 1023/1024 unless every level is completed, which saves exactly 1. An empty list
		// also saves 1.
		return allCompleted ? 1 : number / Mathf.Pow(2, MaxLevels);
	}

	/// <summary>
	/// Converts a float back into the list of LevelStates.
	/// </summary>
	/// <returns>List of LevelStates.</returns>
	/// <param name="percentage">Percentage value inside the float.</param>
	/// <param name="levelCount">Level count.</param>
	public static List<EarPuzzleLevelState> FloatToLevelState(float percentage, int levelCount)
	{
		if (levelCount > MaxLevels)
		{
			throw new ArgumentOutOfRangeException("levelCount", "can't have more than " + MaxLevels + " levels");
		}

		List<EarPuzzleLevelState> states = new List<EarPuzzleLevelState>();

		// A value of 1 or more means every level is completed, whatever the bits.
		if (percentage >= 1.0f)
		{
			for (int i = 0; i < levelCount; i++)
			{
				states.Add(EarPuzzleLevelState.Completed);
			}
		}
		else
		{
			// Multiples of 1/1024 are exact in float, so 5/1024 × 1024 floors back to 5.
			var number = Mathf.FloorToInt(percentage * Mathf.Pow(2, MaxLevels));

			for (int i = 0; i < levelCount; i++)
			{
				// Shift binds tighter than &, so this tests bit i.
				bool comp = (number & 1 << i) > 0;
				states.Add(comp ? EarPuzzleLevelState.Completed : EarPuzzleLevelState.Played);
			}

			// Going from the back. As long as the states are played, set them as unplayed. Once hitting a completed, stop.
			for (int i = states.Count - 1; i >= 0; i--)
			{
				// With value 5 and four levels the result is Completed, Played, Completed,
				// Unplayed. With no bits set, every level is Unplayed.
				if (states[i] == EarPuzzleLevelState.Played)
				{
					states[i] = EarPuzzleLevelState.Unplayed;
				}
				else if (states[i] == EarPuzzleLevelState.Completed)
				{
					break;
				}
			}
		}

		return states;
	}
}
