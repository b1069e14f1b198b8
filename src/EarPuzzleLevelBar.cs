/*
 * Builds and refreshes a row of level icons, one per puzzle level, taking them from a pool so that
 * repeated setups reuse icon objects. Initialize hands every current icon back to the pool, then
 * takes one icon per level in list order and fills in its selection, state, number and click
 * callback. UpdateLevelStates later rewrites selection and state in place for the same list. An
 * icon counts as selected only when highlighting was requested and its level is the active level
 * of the EarPuzzleMenuPage instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EarPuzzleLevelBar : MonoBehaviour
{
    public EarPuzzleLevelIcon LevelIndicatorPrefab;
    public RectTransform LevelIndicatorContainer;

    private Pool<EarPuzzleLevelIcon> levelIndicatorPool;
    private List<EarPuzzleLevelIcon> levelIndicators;
    /// <summary>
    /// Stored by Initialize so that UpdateLevelStates highlights the active level the same way.
    /// </summary>
    private bool showActiveLevel;

    public void Initialize(List<EarPuzzleLevel> levels, Action<int> callback = null, bool highlightActiveLevel = false)
    {
        showActiveLevel = highlightActiveLevel;

        // On the first call the pool and list are both null, so nothing is returned.
        ReturnAllIndicatorsToPool();

        if (levelIndicatorPool == null)
        {
            levelIndicatorPool = new Pool<EarPuzzleLevelIcon>(InstantiateLevelIcon);
        }

        levelIndicators = new List<EarPuzzleLevelIcon>();

        for (int i = 0; i < levels.Count; i++)
        {
            EarPuzzleLevelIcon icon = levelIndicatorPool.Get();
            // IsSelected is set before IconState because the IconState setter reads it to choose
            // which content to show.
            icon.IsSelected = showActiveLevel && levels[i] == MenuPage<EarPuzzleMenuPage>.Instance.ActiveLevel;
            icon.IconState = levels[i].LevelState;
            icon.LevelNumber = i;
            icon.ButtonCallback = callback;
            // Moving each icon to the end keeps sibling order in the container equal to level
            // order, even for icons reused from the pool.
            icon.transform.SetAsLastSibling();
            levelIndicators.Add(icon);
        }
    }

    public void UpdateLevelStates(List<EarPuzzleLevel> levels)
    {
        // Skips the refresh when the list is empty or has more levels than there are icons, so the
        // loop never indexes past levelIndicators.
        if(!IsIndexInsideBounds(levels.Count - 1))
        {
            return;
        }
        for (int i = 0; i < levels.Count; i++)
        {
            // Same order as in Initialize: selection first, then state, so the shown content
            // matches both.
            levelIndicators[i].IsSelected = showActiveLevel && levels[i] == MenuPage<EarPuzzleMenuPage>.Instance.ActiveLevel;
            levelIndicators[i].IconState = levels[i].LevelState;
        }
    }

    private bool IsIndexInsideBounds(int index)
    {
        return index >= 0 && index < levelIndicators.Count;
    }

    #region pool stuff

    private EarPuzzleLevelIcon InstantiateLevelIcon()
    {
        EarPuzzleLevelIcon component = LevelIndicatorContainer.InstantiateAndPrepare(LevelIndicatorPrefab);
        return component;
    }

    private void ReturnAllIndicatorsToPool()
    {
        if (levelIndicatorPool == null || levelIndicators == null)
        {
            return;
        }

        while (levelIndicators.Count > 0)
        {
            levelIndicatorPool.Return(levelIndicators[0]);
            levelIndicators.RemoveAt(0);
        }
    }

    #endregion
}
