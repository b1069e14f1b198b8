/*
 * Builds one repeated pattern of the chord chart and shows how many repetitions of it remain.
 * Populate lays the pattern's measures into rows, stores each measure's items in the page's shared
 * table for every repetition, and subscribes to the page's playback streams for the lifetime of
 * this object. The position then drives a "×" counter and a highlight. OnEnable does nothing until
 * Populate has run.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static ChordChart;

public class ChordChartPattern : MonoBehaviour
{
	private const float FadeOutDuration = 0.3f;
	private const float FadeInDuration = 0.1f;
	private const float PunchScaleDuration = 0.3f;
	private const float PunchScaleFactor = 0.1f;

	[SerializeField]
	private ChordChartMeasure measurePrefab;

	[SerializeField]
	private GameObject rowPrefab;

	[SerializeField]
	private Transform rowsRoot;

	[SerializeField]
	private Text multiplier;

	[SerializeField]
	private Image highlight;

	private PatternData pattern;

	public ChordChartSongPart ParentPart { get; private set; }

	public void Populate(PatternData patternData, ChordChartItem[][] chordItems, ChordChartSongPart songPart)
	{
		pattern = patternData;
		ParentPart = songPart;
		// The highlight image lives under rowsRoot too, so it is kept while the old rows are
		// removed.
		foreach (Transform item in rowsRoot)
		{
			if (item.gameObject != highlight.gameObject)
			{
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}
		List<MeasureData> rowMeasures = new List<MeasureData>();
		GameObject row = rowsRoot.InstantiateAndPrepare(rowPrefab);
		for (int i = 0; i < patternData.Measures.Length; i++)
		{
			ChordChartMeasure chordChartMeasure = row.InstantiateAndPrepare(measurePrefab);
			ChordChartItem[] measureItems = chordChartMeasure.Populate(patternData.Measures[i], this);
			int id = patternData.Measures[i].Id;
			for (int j = 0; j < patternData.Repetitions; j++)
			{
				// Repetitions occupy consecutive measure blocks. A two-measure pattern starting at
				// id 5 and repeated three times maps measure 5 to 5, 7 and 9, and measure 6 to 6,
				// 8 and 10, all sharing one items array.
				int itemIndex = id + j * patternData.Measures.Length;
				chordItems[itemIndex] = measureItems;
			}
			rowMeasures.Add(patternData.Measures[i]);
			// A new row opens only if more measures remain, so no empty row is left at the end.
			if (ChordChartMenuPage.IsRowComplete(rowMeasures) && i < patternData.Measures.Length - 1)
			{
				row = rowsRoot.InstantiateAndPrepare(rowPrefab);
				rowMeasures.Clear();
			}
		}
		ResetRepetitions();
		songPart.MenuPage.AudioState.Subscribe(delegate(PlaybackController.PlaybackState state)
		{
			if (state == PlaybackController.PlaybackState.Playing)
			{
				UpdateCurrentMeasure(songPart.MenuPage.Position.Value.Measure);
			}
			else if (state == PlaybackController.PlaybackState.Paused)
			{
				// On pause, the counter is reset to the full count after a 0.1 s delay.
				Observable.Timer(TimeSpan.FromSeconds(0.1f)).Subscribe(delegate
				{
					UpdateMultiplier(0);
				}).AddTo(this);
			}
			else
			{
				UpdateMultiplier(0);
			}
		})
			.AddTo(this);
		songPart.MenuPage.Position.Select((MusicScorePosition position) => position.Measure).Subscribe(UpdateCurrentMeasure)
			.AddTo(this);
	}

	private void OnEnable()
	{
		if (pattern != null)
		{
			ResetRepetitions();
		}
	}

	private void ResetRepetitions()
	{
		SetMultiplierText(pattern.Repetitions);
		highlight.SetAlpha(string.IsNullOrEmpty(multiplier.text) ? 0f : 1f);
	}

	private void UpdateCurrentMeasure(int measure)
	{
		int id = pattern.Measures[0].Id;
		// Integer division gives the repetition reached. With a first id of 5 and a length of 2,
		// measure 8 gives 1, and a measure before the pattern gives 0 or less, which the clamp
		// raises to 0.
		int value = (measure - id) / pattern.Measures.Length;
		value = Mathf.Clamp(value, 0, pattern.Repetitions);
		UpdateMultiplier(value);
	}

	private void UpdateMultiplier(int repetition)
	{
		// The counter shows the remaining repetitions, and the highlight shows only while more
		// than one remains.
		int remainingRepetitions = pattern.Repetitions - repetition;
		SetMultiplierText(remainingRepetitions);
		ShowHighlight(remainingRepetitions > 1);
	}

	private void ShowHighlight(bool show)
	{
		highlight.CrossFadeAlpha(show ? 1f : 0f, show ? 0.1f : 0.3f, false);
	}

	private void SetMultiplierText(int repetitions)
	{
		string multiplierText = ((repetitions > 1) ? ("× " + repetitions) : string.Empty);
		// The punch plays only when the counter changes between two visible numbers and no tween
		// is already running on its transform.
		bool countChanged = multiplier.text != multiplierText && multiplier.text != string.Empty && multiplierText != string.Empty;
		if (countChanged && !DOTween.IsTweening(multiplier.transform))
		{
			multiplier.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 0, 0f);
		}
		multiplier.text = multiplierText;
	}
}
