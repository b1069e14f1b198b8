/*
 * Runs a sequence of ear-training puzzle levels for one task. It builds every level up front, from
 * the task's game data or a local JSON example, restores each level's saved state from the task's
 * completion float, and shows one level at a time. The level bar, the completion callback and the
 * skip button all move between levels through GetNextLevelToShow and ShowLevel, which keep
 * PuzzleLevels, CurrentLevelIndex and the bar in step. Leaving by back press or after the last
 * level writes the merged states back to the task as a bitmask float and sends analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class EarPuzzleMenuPage : AnimatedMenuPage<EarPuzzleMenuPage>
{
    /// <summary>
    /// Completion is stored as a 10-bit mask, one bit per level, so at most this many levels fit.
    /// </summary>
    public const int MaxLevels = 10;
    const float TransitionTimeBetweenLevels = 2f;

    /// <summary>
    /// When set, levels come from the DataExample JSON and SavePuzzleCompletion writes nothing
    /// back.
    /// </summary>
    public bool TestLocally;
    public string DataExample;

    public Text Header;
    public EarPuzzleDescription Description;
    public GameObject NextLevelButton;
    public EarPuzzleGoal GoalPrefab;
    public EarPuzzleConnection ConnectionPrefab;
    public EarPuzzleNote NotePrefab;
    public EarPuzzleSlot SlotPrefab;
    public EarPuzzleStart StartPrefab;
    public EarPuzzleLevel LevelPrefab;
    public EarPuzzleLevelBar NavigationBar;

    public List<EarPuzzleLevel> PuzzleLevels;
    private IDltask task;
    private SimplePool<EarPuzzleLevel> levelPool;
    private SimplePool<EarPuzzleNote> notePool;
    private SimplePool<EarPuzzleGoal> goalPool;
    private SimplePool<EarPuzzleConnection> connectionPool;
    private SimplePool<EarPuzzleSlot> slotPool;
    private SimplePool<EarPuzzleStart> startPool;

    public int CurrentLevelIndex;
    public EarPuzzleLevel ActiveLevel
    {
        // Null when no list exists yet or the index lies outside the list.
        get { return CurrentLevelIndex >= 0 && PuzzleLevels != null && CurrentLevelIndex < PuzzleLevels.Count ? PuzzleLevels[CurrentLevelIndex] : null; }
    }

    public int CompletedLevelCount
    {
        get { return PuzzleLevels != null ? PuzzleLevels.Count(level => level.LevelState == EarPuzzleLevelState.Completed) : 0; }
    }

    public static void Show(IDltask newTask, int? levelIndex = null)
    {
        // CreateInstance runs first so that Instance is set before the call on it.
        CreateInstance();
        Instance.ShowInstance(newTask, levelIndex);
    }

    private void ShowInstance(IDltask newTask, int? levelIndex = null)
    {
        Open();

        task = newTask;
        Description.Initialize(newTask.Description);

        InitializeData();

        EarPuzzleLevelData data;
        if (TestLocally)
        {
            data = JsonConvert.DeserializeObject<EarPuzzleLevelData>(DataExample);
        }
        else
        {
            data = task.GameData as EarPuzzleLevelData;
        }
        // CreateLevels also reads task.Completion, so the task must be set before this call.
        CreateLevels(data);

        // Without a requested index the search starts at level 0 and skips completed levels while
        // any unplayed level remains; a requested index is kept as given.
        levelIndex = GetNextLevelToShow(levelIndex.HasValue ? levelIndex.Value : 0, levelIndex.HasValue);

        // Must follow CreateLevels, since it walks PuzzleLevels, and tells each level whether it
        // is the one about to be shown.
        SetNoteAnimationTimes(levelIndex.Value);

        ShowLevel(levelIndex.Value);
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    private void InitializeData()
    {
        // Each show starts with a fresh level list at its first level and fresh pools.
        PuzzleLevels = new List<EarPuzzleLevel>();
        CurrentLevelIndex = 0;

        levelPool = new SimplePool<EarPuzzleLevel>(InstantiateLevel);
        notePool = new SimplePool<EarPuzzleNote>(InstantiateNote);
        goalPool = new SimplePool<EarPuzzleGoal>(InstantiateGoal);
        connectionPool = new SimplePool<EarPuzzleConnection>(InstantiateConnection);
        slotPool = new SimplePool<EarPuzzleSlot>(InstantiateSlot);
        startPool = new SimplePool<EarPuzzleStart>(InstantiateStart);
    }

    private void CreateLevels(EarPuzzleLevelData levelData)
    {
        // Saved states are indexed by level position, one for each level of levelData, the
        // example data too when testing locally.
        List<EarPuzzleLevelState> list = FloatToLevelState(task.Completion, levelData.Levels.Count);

        // Each level takes its node, connection and note objects from the pools and receives them
        // as its own lists through SetData.
        for (int i = 0; i < levelData.Levels.Count; i++)
        {
            EarPuzzleLevel level = levelPool.Get();
            List<EarPuzzleNote> notes = new List<EarPuzzleNote>();
            List<EarPuzzleConnection> connections = new List<EarPuzzleConnection>();
            List<EarPuzzleNode> nodes = new List<EarPuzzleNode>();
            foreach (EarPuzzleNodeData eNode in levelData.Levels[i].Nodes)
            {
                EarPuzzleNode node = null;
                switch (eNode.Type)
                {
                    case EarPuzzleNodeType.Start:
                        node = startPool.Get();
                        break;
                    case EarPuzzleNodeType.Slot:
                        node = slotPool.Get();
                        break;
                    case EarPuzzleNodeType.Goal:
                        node = goalPool.Get();
                        break;
                }
                // Node types other than Start, Slot and Goal get no object and are left out of the
                // level.
                if (node != null)
                {
                    nodes.Add(node);
                    node.NodeData = eNode;
                }
            }
            foreach (EarPuzzleConnectionData eConnection in levelData.Levels[i].Connections)
            {
                var connection = connectionPool.Get();
                connection.ConnectionData = eConnection;
                connections.Add(connection);
            }
            for (int j = 0; j < levelData.Levels[i].Notes.Count; j++)
            {
                var n = notePool.Get();
                n.SetData(levelData.Levels[i].Notes[j]);
                notes.Add(n);
            }
            level.SetData(levelData.Levels[i], notes, connections, nodes);
            // Reads the saved state at the same position, one entry per level as built above.
            level.LevelState = list[i];
            PuzzleLevels.Add(level);
        }

        // The bar highlights the active level and routes icon clicks to OnLevelButtonClicked.
        NavigationBar.Initialize(PuzzleLevels, OnLevelButtonClicked, true);
    }

    private void SetNoteAnimationTimes(int activeLevelIndex)
    {
        for (int i = 0; i < PuzzleLevels.Count; i++)
        {
            // Only the level about to be shown gets true.
            PuzzleLevels[i].SetNoteAnimationTimes(i == activeLevelIndex);
        }
    }

    private void OnLevelButtonClicked(int levelIndex)
    {
        // Clicking the current level does nothing; any other click shows exactly that level, even
        // a completed one, and hides the skip button.
        if (levelIndex != CurrentLevelIndex)
        {
            ShowLevel(GetNextLevelToShow(levelIndex, true));
            ShowSkipButton(false);
        }
    }

    public override void OnBackPressed()
    {
        // Stores partial progress before the end page opens and this page closes.
        SavePuzzleCompletion();
        MinigameEndMenuPage.Show(task);
        Hide();
    }

    private void OnAllLevelsPlayed()
    {
        // Passing true stores full completion whatever the per-level states are.
        SavePuzzleCompletion(true);
        MinigameEndMenuPage.Show(task);
        Hide();
    }

    private void SavePuzzleCompletion(bool allLevelsPlayed = false)
    {
        if (TestLocally)
        {
            return;
        }

        // Merges this session's states with the saved ones, rebuilt from the task's current
        // completion and level count, so that a level completed in either list stays completed.
        List<EarPuzzleLevelState> list = CombineStates(PuzzleLevels, FloatToLevelState(task.Completion, (task.GameData as EarPuzzleLevelData).Levels.Count));

        MinigameAnalyticsUtil.MinigameCompletionState completionState;
        if (allLevelsPlayed)
        {
            task.SetCompletion(1f, true);
            completionState = MinigameAnalyticsUtil.MinigameCompletionState.ExitAfterCompleting;
        }
        else
        {
            // Example: states [Completed, Played, Completed] encode as 1 + 4 = 5 and are stored as
            // 5/1024.
            task.SetCompletion(LevelStateToFloat(list), true);
            completionState = MinigameAnalyticsUtil.MinigameCompletionState.ExitWithoutCompleting;
        }

        SendCompletionAnalytics(completionState, list);
    }

    private void SendCompletionAnalytics(MinigameAnalyticsUtil.MinigameCompletionState completionState, List<EarPuzzleLevelState> levelStates)
    {
        // Analytics receive one flag per level, true when the level is completed.
        List<bool> data = levelStates.Select(state => state == EarPuzzleLevelState.Completed).ToList();
        MinigameAnalyticsUtil.SendCompletionEventForTask(task.Id, completionState, data);
    }

    private List<EarPuzzleLevelState> CombineStates(List<EarPuzzleLevel> levels, List<EarPuzzleLevelState> savedStates)
    {
        // Returns null when the two lists differ in length.
        if (levels.Count != savedStates.Count)
        {
            return null;
        }

        List<EarPuzzleLevelState> list = new List<EarPuzzleLevelState>();
        for (int i = 0; i < levels.Count; i++)
        {
            // Any level not completed in either list comes out as Played, so no Unplayed entry
            // remains after the merge.
            bool flag = levels[i].LevelState == EarPuzzleLevelState.Completed || savedStates[i] == EarPuzzleLevelState.Completed;
            list.Add(flag ? EarPuzzleLevelState.Completed : EarPuzzleLevelState.Played);
        }
        return list;
    }

    private void ShowLevel(int levelIndex)
    {
        foreach (EarPuzzleLevel current in PuzzleLevels)
        {
            current.Hide();
        }

        // CurrentLevelIndex still points at the level being left, which is marked Played unless it
        // is already completed.
        if (PuzzleLevels[CurrentLevelIndex].LevelState != EarPuzzleLevelState.Completed)
        {
            PuzzleLevels[CurrentLevelIndex].LevelState = EarPuzzleLevelState.Played;
        }

        // An index past the last level ends the game: progress is saved as full completion and the
        // page closes. Example: NextLevelClicked on the last of 5 levels asks for index 5.
        if (levelIndex >= PuzzleLevels.Count)
        {
            OnAllLevelsPlayed();
        }
        else
        {
            CurrentLevelIndex = levelIndex;
            EarPuzzleLevel level = PuzzleLevels[CurrentLevelIndex];
            level.Show();
            Header.text = level.LevelName;
            if (level.LevelState != EarPuzzleLevelState.Completed)
            {
                level.LevelState = EarPuzzleLevelState.Played;
            }
            // The description is shown only beside grids that span fewer than four rows.
            Description.gameObject.SetActive(level.NodeGrid.Height < 4);
        }
        // Runs on both branches so the icons reflect the states set above.
        NavigationBar.UpdateLevelStates(PuzzleLevels);
    }

    private int GetNextLevelToShow(int levelIndex, bool keepRequestedLevel = false)
    {
        bool flag = false;
        foreach (EarPuzzleLevel current in PuzzleLevels)
        {
            flag = (flag || current.LevelState == EarPuzzleLevelState.Unplayed);
        }
        // Completed levels are skipped only while some level is still unplayed and no specific
        // level was requested. Example: states [Completed, Completed, Unplayed] starting from
        // index 0 give 2. The result can equal the level count, which ShowLevel treats as the end.
        if (flag && !keepRequestedLevel)
        {
            while (levelIndex < PuzzleLevels.Count && PuzzleLevels[levelIndex].LevelState == EarPuzzleLevelState.Completed)
            {
                levelIndex++;
            }
        }
        return levelIndex;
    }

    #region pool stuff

    private EarPuzzleLevel InstantiateLevel()
    {
        EarPuzzleLevel earPuzzleLevel = Content.transform.InstantiateAndPrepare(LevelPrefab);
        RectTransform component = earPuzzleLevel.GetComponent<RectTransform>();
        // Zero offsets make the level's rect match its anchors inside Content.
        component.offsetMax = new Vector2(0f, 0f);
        component.offsetMin = new Vector2(0f, 0f);
        return earPuzzleLevel;
    }

    private EarPuzzleSlot InstantiateSlot()
    {
        return Content.transform.InstantiateAndPrepare(SlotPrefab);
    }

    private EarPuzzleNote InstantiateNote()
    {
        return Content.transform.InstantiateAndPrepare(NotePrefab);
    }

    private EarPuzzleStart InstantiateStart()
    {
        return Content.transform.InstantiateAndPrepare(StartPrefab);
    }

    private EarPuzzleGoal InstantiateGoal()
    {
        return Content.transform.InstantiateAndPrepare(GoalPrefab);
    }

    private EarPuzzleConnection InstantiateConnection()
    {
        return Content.transform.InstantiateAndPrepare(ConnectionPrefab);
    }

    #endregion

    public void LevelWasCompleted()
    {
        // Needs an active level; the move to the next level follows after
        // TransitionTimeBetweenLevels through NextLevelClicked.
        ActiveLevel.LevelState = EarPuzzleLevelState.Completed;

        this.DelayedCall(TransitionTimeBetweenLevels, NextLevelClicked);
    }

    public void ShowSkipButton(bool show)
    {
        NextLevelButton.gameObject.SetActive(show);
    }

    public void NextLevelClicked()
    {
        // Searches from the following level, skipping completed ones while any level is still
        // unplayed.
        ShowLevel(GetNextLevelToShow(CurrentLevelIndex + 1));
        ShowSkipButton(false);
    }


    #region public static

    public static Color HexToColor(string hex)
    {
        // Reads the first six characters as two-digit hex red, green and blue, with alpha always
        // 255, so "FF8000" gives (255, 128, 0). A string shorter than six characters makes
        // Substring throw.
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, 255);
    }

    public static float LevelStateToFloat(List<EarPuzzleLevelState> levelStates)
    {
        if (levelStates.Count > MaxLevels)
        {
            throw new ArgumentOutOfRangeException("levelStates", "can't have more than " + MaxLevels + " levels");
        }

        float result = 0;
        bool flag = true;

        for (int i = 0; i < levelStates.Count; i++)
        {
            bool completed = levelStates[i] == EarPuzzleLevelState.Completed;
            flag = flag && completed;
            // Bit i is set when level i is completed.
            result += (completed ? 1 : 0) * (1 << i);
        }
        // All levels completed, and also an empty list, give exactly 1. Otherwise the mask is
        // divided by 1024, so even ten levels with one open stay below 1, at most 1023/1024.
        return flag ? 1 : result / Mathf.Pow(2, 10);
    }

    public static List<EarPuzzleLevelState> FloatToLevelState(float completion, int levelCount)
    {
        if (levelCount > MaxLevels)
        {
            throw new ArgumentOutOfRangeException("levelCount", "can't have more than " + MaxLevels + " levels");
        }

        List<EarPuzzleLevelState> list = new List<EarPuzzleLevelState>();
        // Completion of 1 or more means every level is completed, matching what LevelStateToFloat
        // writes for full completion.
        if (completion >= 1f)
        {
            for (int i = 0; i < levelCount; i++)
            {
                list.Add(EarPuzzleLevelState.Completed);
            }
        }
        else
        {
            // Recovers the mask; 5/1024 gives 5.
            int num = Mathf.FloorToInt(completion * Mathf.Pow(2, 10));
            for (int j = 0; j < levelCount; j++)
            {
                // Example with 4 levels and mask 5: [Completed, Played, Completed, Played].
                bool flag = ((num & 1 << j) > 0);
                list.Add(flag ? EarPuzzleLevelState.Completed : EarPuzzleLevelState.Played);
            }
            // Played entries after the last completed level become Unplayed, so the example turns
            // into [Completed, Played, Completed, Unplayed], and a completion of 0 gives all
            // Unplayed.
            for (int k = list.Count - 1; k >= 0; k--)
            {
                if (list[k] == EarPuzzleLevelState.Played)
                {
                    list[k] = EarPuzzleLevelState.Unplayed;
                }
                else if (list[k] == EarPuzzleLevelState.Completed)
                {
                    break;
                }
            }
        }
        return list;
    }

    #endregion
}
