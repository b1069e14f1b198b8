/*
 * Keeps a pooled grid line object for each beat near the playback time and swaps beats in and out
 * as time moves. UpdateGridObjects finds the window of beat indices around the current time.
 * ShowBeatsOnRange then despawns beats that left the window and spawns those that entered,
 * tracking them in shownBeats by beat index. Initialize must supply the track, mapper and pool,
 * and Start must set the cached delegates, before updates run; Setup returns every line to the
 * pool and resets both windows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class VoiceBeatGridObjects : MonoBehaviour
{
	public const float BlocksTopYPosition = 0.0f;
	
	TempoTrack tempoTrack;
	ITimeToPosition<float> timeToPositionMapper;
	BeatGridLine.Pool beatGridLinePool;

	/// <summary>
	/// Maps each beat index to its spawned line; an entry exists only while that beat is shown.
	/// </summary>
	readonly KeyedList<int, BeatGridLine> shownBeats = new KeyedList<int, BeatGridLine>();
	IntRange previouslyRenderedBeats;
	IntRange currentlyRenderedBeats;
	Action<int> clearBeatAction;
	Action<int> renderBeatAction;

	public void Setup()
	{
		ClearDrawnBeats();
	}
	
	[Inject]
	public void Initialize(TempoTrack tempoTrack, ITimeToPosition<float> mapper, BeatGridLine.Pool beatFactory)
	{
		this.tempoTrack = tempoTrack;
		timeToPositionMapper = mapper;
		beatGridLinePool = beatFactory;
	}

	public void UpdateGridObjects(TimeSpan time)
	{
		// Updates are skipped until injection has supplied the track and mapper.
		if (tempoTrack == null || timeToPositionMapper == null)
			return;
		
		currentlyRenderedBeats = DetermineVisibleBeatsRange(tempoTrack, time, timeToPositionMapper);
		ShowBeatsOnRange(previouslyRenderedBeats, currentlyRenderedBeats);
		
		// This window becomes the old one on the next update, so beats already shown are not
		// spawned again.
		previouslyRenderedBeats = currentlyRenderedBeats;
	}
	
	static IntRange DetermineVisibleBeatsRange(TempoTrack tempoTrack, TimeSpan time, ITimeToPosition<float> mapper)
	{
		var beats = tempoTrack.BeatPositions;
		if (beats.Length == 0)
			return default;
		
		int currentBeat = tempoTrack.GetBeatIndex(time);
		int lastBeat = beats.Length - 1;
		// Clamping lets a time before the first beat or after the last still index the array.
		currentBeat = Mathf.Clamp(currentBeat, 0, lastBeat);
		
		// Used as a distance in mapped position units, not as a count of beats.
		const float beatsToDisplay = 70;
		
		int firstBeatToRender = currentBeat;
		float firstPositionToRender = mapper.GetPosition(beats[firstBeatToRender]);
		float firstTargetPosition = firstPositionToRender - beatsToDisplay;
		// Walks back until a beat lies at least 70 units before the current one: with the current
		// beat at 100 and 10-unit spacing, it stops 7 beats earlier, at 30.
		while (firstPositionToRender > firstTargetPosition && firstBeatToRender > 0)
		{
			firstBeatToRender--;
			firstPositionToRender = mapper.GetPosition(beats[firstBeatToRender]);
		}
		
		int lastBeatToRender = currentBeat;
		float lastPositionToRender = mapper.GetPosition(beats[lastBeatToRender]);
		float lastTargetPosition = lastPositionToRender + beatsToDisplay;
		while (lastPositionToRender < lastTargetPosition && lastBeatToRender < lastBeat)
		{
			lastBeatToRender++;
			lastPositionToRender = mapper.GetPosition(beats[lastBeatToRender]);
		}
		
		// The end is exclusive, hence the +1.
		return new IntRange(firstBeatToRender, lastBeatToRender + 1);
	}

	void Start()
	{
		// Assigned once so every update passes the same delegate instances.
		clearBeatAction = ClearBeat;
		renderBeatAction = RenderBeat;
	}

	void ClearDrawnBeats()
	{
		foreach (var pair in shownBeats)
			beatGridLinePool.Despawn(pair.Value);
		
		shownBeats.Clear();
		
		currentlyRenderedBeats = default;
		previouslyRenderedBeats = default;
	}

	void ShowBeatsOnRange(IntRange oldRange, IntRange newRange)
	{
		oldRange.ForEachInRangeExcept(newRange, clearBeatAction);
		newRange.ForEachInRangeExcept(oldRange, renderBeatAction);
	}

	void RenderBeat(int beatId)
	{
		var beatRenderer = beatGridLinePool.Spawn();
		
		var beatPositions = tempoTrack.BeatPositions;
		
		var beatTime = beatPositions[beatId];
		float beatPosition = timeToPositionMapper.GetPosition(beatTime);
		beatRenderer.transform.localPosition = new Vector3(beatPosition, BlocksTopYPosition, 0);

		int measureIndex = tempoTrack.GetMeasureIndexForBeatId(beatId);

		// Only the first beat of a bar is drawn as a background block; every other beat is drawn
		// as a plain grid line.
		bool isMeasureBeat = tempoTrack.BarStartIndices[measureIndex] == beatId;
		if (isMeasureBeat)
		{
			bool isEvenMeasure = (measureIndex % 2) == 0;
			beatRenderer.SetDisplayMode(BeatGridLine.DisplayMode.BackgroundBlock, isEvenMeasure);
			if (isEvenMeasure)
			{
				// Determine beat block width
				var nextBeatTime = beatTime + System.TimeSpan.FromSeconds(0.1); // Fallback to 100ms offset
				
				// The last measure has no next bar start, so its width comes from the 100 ms
				// fallback.
				int nextMeasureIndex = measureIndex + 1;
				if (nextMeasureIndex < tempoTrack.BarStartIndices.Length)
				{
					int nextBeatIndex  = tempoTrack.BarStartIndices[nextMeasureIndex];
					nextBeatTime = beatPositions[nextBeatIndex];
				}
				
				float nextPosition = timeToPositionMapper.GetPosition(nextBeatTime);
				// The block reaches 0.05 past the next bar start.
				float length = nextPosition - beatPosition + 0.05f;
				beatRenderer.SetBackgroundBlockWidth(length);
			}
		}
		else
		{
			beatRenderer.SetDisplayMode(BeatGridLine.DisplayMode.GridLine, false);
		}

		shownBeats.Update(beatId, beatRenderer);
	}

	void ClearBeat(int beatId)
	{
		// A beat that is not shown is ignored, so clearing it does nothing.
		if (shownBeats.TryGetValue(beatId, out var beatGridLine))
		{
			beatGridLinePool.Despawn(beatGridLine);
			shownBeats.Remove(beatId);
		}
	}
}
