using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bar that holds a row of icons representing progression in ear puzzles.
/// </summary>
public class EarPuzzleLevelBar : MonoBehaviour
{
	/// <summary>
	/// The icon prefab.
	/// </summary>
	public EarPuzzleLevelIcon LevelIndicatorPrefab;

	/// <summary>
	/// The container of the icons.
	/// </summary>
	public RectTransform LevelIndicatorContainer;

	/// <summary>
	/// Icon pool.
	/// </summary>
	private ObjectPool<EarPuzzleLevelIcon> levelIndicatorPool = null;

	/// <summary>
	/// The instantiated icons.
	/// </summary>
	private List<EarPuzzleLevelIcon> levelIndicators = null;

	/// <summary>
	/// Whether the icons show their active state.
	/// </summary>
	private bool showActiveLevel = false;

	/// <summary>
	/// Initialize the specified levels.
	/// </summary>
	/// <param name="levels">Levels.</param>
	/// <param name="callback">Callback function from icon click.</param>
	/// <param name="showActive">Whether the icons show their active state.</param>
	public void Initialize(List<EarPuzzleLevel> levels, Action<int> callback = null, bool showActive = false)
	{
		// Set before the loop, which reads it to decide each icon's selection.
		showActiveLevel = showActive;

		// Must run before levelIndicators is replaced below, because it only returns the icons
		// held in the current list.
		ReturnAllIndicatorsToPool();

		if (levelIndicatorPool == null)
		{
			levelIndicatorPool = new ObjectPool<EarPuzzleLevelIcon>(InstantiateLevelIcon);
		}

		levelIndicators = new List<EarPuzzleLevelIcon>();

		for (int i = 0; i < levels.Count; i++)
		{
			EarPuzzleLevelIcon icon = levelIndicatorPool.Get();
			icon.IsSelected = showActiveLevel && levels[i] == EarPuzzleMenuPage.Instance.ActiveLevel;
			icon.IconState = levels[i].LevelState;
			// Zero-based index. The icon displays it plus one and passes it back to the click
			// callback.
			icon.LevelNumber = i;

			icon.ButtonCallback = callback;

			// Pooled icons keep their old sibling position, so each is moved to the end to keep
			// screen order equal to level order.
			icon.transform.SetAsLastSibling();
			levelIndicators.Add(icon);
		}
	}

	/// <summary>
	/// Updates the levels states.
	/// </summary>
	/// <param name="levels">Levels.</param>
	public void UpdateLevelStates(List<EarPuzzleLevel> levels)
	{
		// Checks only the last index, so an empty list or more levels than icons leaves every icon
		// unchanged. Requires Initialize to have run.
		if (!IsIndexInsideBounds(levels.Count - 1))
		{
			return;
		}

		for (int i = 0; i < levels.Count; i++)
		{
			// Selection is set before IconState because the IconState setter reads IsSelected to
			// choose the visible content.
			levelIndicators[i].IsSelected = showActiveLevel && levels[i] == EarPuzzleMenuPage.Instance.ActiveLevel;
			levelIndicators[i].IconState = levels[i].LevelState;
		}
	}

	/// <summary>
	/// Determines whether this index is inside the bounds of the indicator object.
	/// </summary>
	/// <returns><c>true</c> if this index is inside the bounds of the indicator; otherwise, <c>false</c>.</returns>
	/// <param name="index">Index.</param>
	private bool IsIndexInsideBounds(int index)
	{
		bool inside = index >= 0 && index < levelIndicators.Count;

		return inside;
	}

	/// <summary>
	/// Callback for instantiating icons.
	/// </summary>
	/// <returns>The level icon.</returns>
	private EarPuzzleLevelIcon InstantiateLevelIcon()
	{
		EarPuzzleLevelIcon icon = LevelIndicatorContainer.InstantiateAndPrepare(LevelIndicatorPrefab);

		return icon;
	}

	/// <summary>
	/// Returns all instantiated icons back to the pool.
	/// </summary>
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
}
