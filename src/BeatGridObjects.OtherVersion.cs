/*
 * Draws one stretched block per beat of the tempo track around the playback position, reusing
 * blocks from a pool. UpdateGridObjects computes the visible beat index range and compares it with
 * the previous one, so only beats leaving view are returned to the pool and only newly visible
 * beats are rendered. shownBeats maps each drawn beat index to its block so it can be returned
 * later. Start connects the pool, the rod color event and a loop-or-level-change trigger that
 * wipes every drawn block. Setup also clears the beats and records the top Y of the blocks.
 */
using System;
using System.Collections.Generic;
using Drasaren.Pitch;
using Drasaren.UI;
using QG;
using UniRx;
using UnityEngine;
using Zenject;

public class BeatGridObjects : MonoBehaviour
{
	[SerializeField]
	private Transform gridObjectsParent; // We will drop all the small blocks under this game object. 

	[SerializeField]
	private GameObject gridObjectPrefab;

	/// <summary>
	/// Component on the prefab asset rather than on an instance; rod color changes go through it
	/// via SetSharedRodColor.
	/// </summary>
	private FretboardBlock singleFretboardBlockRef = null;

	[SerializeField]
	private ScoreMultiplierColorChanger rodColorChanger;

	private TempoTrack tempoTrack;
	private ITimeToPositionMapper<float> timeToPositionMapper;
	/// <summary>
	/// The end of these ranges is exclusive, because DetermineVisibleBeatsRange builds them with
	/// last index + 1.
	/// </summary>
	private IntRange previouslyRenderedBeats;
	private IntRange currentlyRenderedBeats;

	/// <summary>
	/// A null container makes the pool create blocks with Object.Instantiate.
	/// </summary>
	private readonly GameObjectPoolGeneric<FretboardBlock> blocksPool = new GameObjectPoolGeneric<FretboardBlock>(null);
	private readonly KeyedList<int, FretboardBlock> shownBeats = new KeyedList<int, FretboardBlock>();

	/// <summary>
	/// Cached once in Start so that the per-frame ForEachInRange calls do not allocate a new
	/// delegate from the method group each time.
	/// </summary>
	private Action<int> clearBeatAction;
	private Action<int> renderBeatAction;

	/// <summary>
	/// Added to every block's width so neighbouring blocks overlap slightly and leave no seam.
	/// </summary>
	private const float ExtraBlockWidthToFillGap = 0.05f;
	/// <summary>
	/// Static, so it is shared by all instances, and the last Setup call sets it.
	/// </summary>
	public static float BlocksTopYPosition = 0;

	public void Setup(float stringSpanZ)
	{
		SetBlockStringSpan(stringSpanZ);
		ClearDrawnBeats();
		// Local y plus the prefab's y scale; for example, y 2 and scale 0.5 give 2.5.
		BlocksTopYPosition = transform.localPosition.y + gridObjectPrefab.transform.localScale.y;
	}

	public void UpdateGridObjects(TempoTrack trackData, ITimeToPositionMapper<float> mapper, TimeSpan playbackPosition)
	{
		tempoTrack = trackData;
		timeToPositionMapper = mapper;
		
		// A null track or mapper leaves the drawn beats untouched, although the null references
		// are still stored.
		if (tempoTrack == null || timeToPositionMapper == null)
		{
			return;
		}

		currentlyRenderedBeats = DetermineVisibleBeatsRange (tempoTrack, playbackPosition, timeToPositionMapper);
		ShowBeatsOnRange(previouslyRenderedBeats, currentlyRenderedBeats);
		// Stored so that the next call only compares against what is now on screen.
		previouslyRenderedBeats = currentlyRenderedBeats;
	}

	public static float GetBlocksTopYPosition()
	{
		return BlocksTopYPosition;
	}

	static IntRange DetermineVisibleBeatsRange(
		TempoTrack trackData, 
		TimeSpan playbackPosition,
		ITimeToPositionMapper<float> mapper)
	{
		var beatPositions = trackData.BeatPositions;
		if (beatPositions.Length == 0)
		{
			// An empty beat list returns the default IntRange.
			return new IntRange();
		}

		var currentBeatPosition = trackData.GetBeatIndex (playbackPosition);
		var maxBeatIndex = beatPositions.Length - 1;
		// Clamping keeps the index inside 0..maxBeatIndex for playback positions before the first
		// or after the last beat.
		currentBeatPosition = Mathf.Clamp (currentBeatPosition, 0, maxBeatIndex);

		const float previewWidth = 30.0f;

		var firstVisibleBeatIndex = currentBeatPosition;
		var firstVisibleBeatPosition = mapper.GetPosition(beatPositions [firstVisibleBeatIndex]);
		var previewMinimum = firstVisibleBeatPosition - previewWidth;
		// Steps back until a beat's position is at most 30 below the current beat's, or index 0 is
		// reached. The beat where it stops is included in the range.
		while (firstVisibleBeatPosition > previewMinimum && firstVisibleBeatIndex > 0)
		{
			firstVisibleBeatIndex--;
			firstVisibleBeatPosition = mapper.GetPosition(beatPositions [firstVisibleBeatIndex]);
		}

		var lastVisibleBeatIndex = currentBeatPosition;
		var lastVisibleBeatPosition = mapper.GetPosition(beatPositions [lastVisibleBeatIndex]);
		var previewMaximum = lastVisibleBeatPosition + previewWidth;
		// Mirrors the backward walk, stepping forward until a beat's position is at least 30 above
		// the current beat's, or the last beat is reached.
		while (lastVisibleBeatPosition < previewMaximum && lastVisibleBeatIndex < maxBeatIndex)
		{
			lastVisibleBeatIndex++;
			lastVisibleBeatPosition = mapper.GetPosition(beatPositions [lastVisibleBeatIndex]);
		}

		// For example, beats 3 through 8 give IntRange(3, 9).
		return new IntRange(firstVisibleBeatIndex, lastVisibleBeatIndex + 1);
	}

	void Start()
	{
		clearBeatAction = ClearBeat;
		renderBeatAction = RenderBeat;
		blocksPool.prototype = gridObjectPrefab;
		blocksPool.storageRoot = gridObjectsParent;
		singleFretboardBlockRef = gridObjectPrefab.GetComponent<FretboardBlock>();

		rodColorChanger.CurrentColorChanged += UpdateColor;
		var player = MusicPlayer.Instance.GetExerciseAudioTrack();
		// CombineLatest fires once both loop and level have emitted, then again on every later
		// change of either. Each firing wipes all drawn beats so the next update redraws them.
		player.LoopChanged.CombineLatest (LevelManager.LevelChanged, 
			(loopStart, loopEnd) => loopStart)
			.Subscribe ((_) => this.ClearDrawnBeats()).AddTo(this);
	}

	void OnDestroy()
	{
		rodColorChanger.CurrentColorChanged -= UpdateColor;
		// Sets the prefab's shared rod color back to white so the last multiplier color does not
		// remain after destruction.
		SetRodColoring(Color.white);
	}

	private void UpdateColor(Color color)
	{
		SetRodColoring(color);
	}

	private void SetRodColoring(Color color)
	{
		if (singleFretboardBlockRef != null)
		{
			singleFretboardBlockRef.SetSharedRodColor(color);
		}
	}

	private void ClearDrawnBeats()
	{
		// Shown blocks are first returned to the pool. Then every pooled object is destroyed and
		// the pool emptied, so fresh blocks are instantiated on demand.
		currentlyRenderedBeats.ForEachInRange(clearBeatAction);

		blocksPool.ForEachInPool(item => Destroy(item.gameObject));
		blocksPool.ClearPool();

		// Resetting both ranges makes the next UpdateGridObjects render the whole visible range
		// again.
		currentlyRenderedBeats = new IntRange();
		previouslyRenderedBeats = new IntRange();
	}

	private void ShowBeatsOnRange(IntRange previousRange, IntRange nextRange)
	{
		// Clearing runs before rendering, so blocks freed by beats leaving view go back on the
		// pool stack and GetFromPool can reuse them in the same update.
		previousRange.ForEachInRangeExcept(nextRange, clearBeatAction);
		nextRange.ForEachInRangeExcept(previousRange, renderBeatAction);
	}

	private void RenderBeat(int index)
	{
		var gridObject = blocksPool.GetFromPool();

		var beatPositions = tempoTrack.BeatPositions;
		var beatTime = beatPositions[index];

		// The last beat has no successor, so its block covers a fixed 0.1 s.
		var endOfBeatTime = beatTime + TimeSpan.FromSeconds(0.1f);
		if (index + 1 < beatPositions.Length)
		{
			// Set the end position of the block to the time stamp of the next beat
			endOfBeatTime = beatPositions[index + 1];
		}

		// We project the begin and end positions of the block. Giving us stretched blocks. 
		var beatTimeInPixels = timeToPositionMapper.GetPosition(beatTime);
		var blockEndPositionInPixels = timeToPositionMapper.GetPosition(endOfBeatTime);
		// Width in mapped units. For example, a beat at 10 with the next beat at 12 gives 12 - 10
		// + 0.05 = 2.05.
		var blockWidth = blockEndPositionInPixels - beatTimeInPixels + ExtraBlockWidthToFillGap;

		gridObject.gameObject.SetActive(true);
		var transform = gridObject.transform;
		// Centering at the start plus half the width puts the left edge on the beat: 10 + 1.025 =
		// 11.025.
		var gridObjectPosition = beatTimeInPixels + (0.5f * blockWidth);
		transform.localPosition = new Vector3(gridObjectPosition, 0f, 0f);
		transform.localScale = new Vector3(blockWidth, 1f, 1f);
		transform.localRotation = Quaternion.identity;

		var measureIndex = tempoTrack.GetMeasureIndexForBeatId(index);
		var isMasteryAndOutsideLoop = MenuPage<MasteryModeUI>.Instance != null && !MenuPage<MasteryModeUI>.Instance.IsBeatWithinLoop(index);
		// Measures alternate between two colorings by parity. The second flag is set only while a
		// mastery mode page exists and this beat is outside its loop.
		var segmentIndex = measureIndex % 2;
		gridObject.SetBasicColoring(segmentIndex == 0, isMasteryAndOutsideLoop);
		
		// The rod is shown only on the beat whose index equals its measure's entry in
		// BarStartIndices.
		var isLastBeatInBar = tempoTrack.BarStartIndices[measureIndex] == index;
		gridObject.SetRodEnabled(isLastBeatInBar);
		
		// Records the block under this index so ClearBeat can find it later.
		shownBeats.Update(index, gridObject);
	}

	private void ClearBeat(int index)
	{
		FretboardBlock block;
		if (shownBeats.TryGetValue(index, out block))
		{
			// Deactivated here because ReturnToPool only reparents and GetFromPool does not change
			// active state; RenderBeat turns the block on again.
			block.gameObject.SetActive(false);
			blocksPool.ReturnToPool(block);
			shownBeats.Remove(index);
		}
	}

	private void SetBlockStringSpan(float stringSpanZ)
	{
		// Only the z scale changes, which stretches every child block across the string span.
		gridObjectsParent.localScale = new Vector3(1f, 1f, stringSpanZ); 
	}
}
