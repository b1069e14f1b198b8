/*
 * Draws beat grid lines for the voice view, showing only the beats within a fixed mapped distance
 * around the current beat. Each UpdateGridObjects call computes the visible beat range, clears
 * lines for beats that left it, renders lines for beats that entered it, and stores the range for
 * the next call's comparison. Lines come from an injected pool and are tracked by beat id in
 * shownBeats. Initialize supplies the tempo track and mapper, and Start caches the two per-beat
 * callbacks the range comparison uses.
 */
using System;

using UnityEngine;

using Zenject;

using Object = UnityEngine.Object;

public class VoiceBeatGridObjects : MonoBehaviour
{
	// constants
	public static float BlocksTopYPosition = 0;

	//inputs
	private TempoTrack tempoTrack;
	private KeyValueTimeCurve<float> timeToPositionMapper;
	private BeatGridLine.Pool beatGridLinePool;

	private IntRange previouslyRenderedBeats;
	private IntRange currentlyRenderedBeats;

	/// <summary>
	/// Cached delegates for the range comparison, set in Start. Reusing them avoids converting the
	/// method groups into new delegates on every update.
	/// </summary>
	private System.Action<int> clearBeatAction;
	private System.Action<int> renderBeatAction;
	
	/// <summary>
	/// Maps each rendered beat id to its pooled line, so ClearBeat can return exactly that line to
	/// the pool.
	/// </summary>
	private readonly KeyedList<int, BeatGridLine> shownBeats = new KeyedList<int, BeatGridLine>(0); // BeatId -> BeatView
		
	#region init
	[Inject]
	public void Initialize(TempoTrack tempoTrack_, KeyValueTimeCurve<float> timeToPositionMapper_, 
		BeatGridLine.Pool beatLinesPool_)
	{
		tempoTrack = tempoTrack_;
		timeToPositionMapper = timeToPositionMapper_;
		beatGridLinePool = beatLinesPool_;
	}

	/// <summary>
	/// Despawns every pooled line and resets both ranges, so the next update renders the whole
	/// visible range from scratch.
	/// </summary>
	public void Setup()
	{
		ClearDrawnBeats();
	}
	#endregion
	
	#region rendering
	public void UpdateGridObjects(TimeSpan currentTime)
	{
		// Skipped until injection has supplied both inputs.
		if (tempoTrack == null || timeToPositionMapper == null)
			return;
		
		currentlyRenderedBeats = DetermineVisibleBeatsRange(tempoTrack, currentTime, timeToPositionMapper);

		ShowBeatsOnRange(previouslyRenderedBeats, currentlyRenderedBeats);

		previouslyRenderedBeats = currentlyRenderedBeats;
	}
	
	/// <summary>
	/// Walks outward from the current beat, one beat at a time, until it reaches a beat at least 70
	/// mapped units away on each side or hits the end of the track. For example, with beats 10
	/// units apart and current beat 20, the result is beats 13 through 27, returned as the range 13
	/// to 28. An empty beat list yields an empty range.
	/// </summary>
	private static IntRange DetermineVisibleBeatsRange(TempoTrack tempoTrack, TimeSpan time, KeyValueTimeCurve<float> timeToPositionMapper)
	{
		int									firstRenderedBeatId, lastRenderedBeatId;
		ReadonlyArray<TimeSpan>				beatPositions;
		TimeSpan							firstVisibleBeatTime;
		TimeSpan							lastVisibleBeatTime;

		beatPositions = tempoTrack.BeatPositions;
		if (beatPositions.Length == 0)
			return new IntRange();

		int currentBeat = tempoTrack.GetBeatIndex(time);
		int lastBeatIndex = beatPositions.Length - 1;
		// Clamping keeps the start beat a valid index, whatever GetBeatIndex returns for times
		// before the first beat or after the last.
		currentBeat = Mathf.Clamp(currentBeat, 0, lastBeatIndex);

		const float NeededWidth = 70;

		#region FindFirstVisibleBeat
		int firstVisibleBeat = currentBeat;

		firstVisibleBeatTime	  = beatPositions[firstVisibleBeat];
		float firstVisibleBeatPosition = timeToPositionMapper.GetPosition(firstVisibleBeatTime);

		float firstRenderedPosition   = firstVisibleBeatPosition - NeededWidth;

		while (firstVisibleBeatPosition > firstRenderedPosition && firstVisibleBeat > 0)
		{
			firstVisibleBeat--;
			firstVisibleBeatPosition = timeToPositionMapper.GetPosition(beatPositions[firstVisibleBeat]);
		}
		#endregion

		#region FindLastVisibleBeat
		int lastVisibleBeat = currentBeat;
			
		lastVisibleBeatTime		  = beatPositions[lastVisibleBeat];
		float lastVisibleBeatPosition = timeToPositionMapper.GetPosition(lastVisibleBeatTime);

		float lastRenderedPosition	= lastVisibleBeatPosition + NeededWidth;

		while (lastVisibleBeatPosition < lastRenderedPosition && lastVisibleBeat < lastBeatIndex)
		{
			lastVisibleBeat++;
			lastVisibleBeatPosition = timeToPositionMapper.GetPosition(beatPositions[lastVisibleBeat]);
		}
		#endregion
		
		firstRenderedBeatId = firstVisibleBeat;
		lastRenderedBeatId  = lastVisibleBeat;

		// The end is exclusive, which is why 1 is added to the last beat.
		return new IntRange(firstRenderedBeatId, lastRenderedBeatId + 1);
	}
	#endregion

	#region Beats rendering
	private void Start()
	{
		clearBeatAction    = ClearBeat;
		renderBeatAction   = RenderBeat;
	}

	private void ClearDrawnBeats()
	{
		beatGridLinePool.DespawnAll();

		currentlyRenderedBeats = new IntRange();
		previouslyRenderedBeats = new IntRange();
	}

	/// <summary>
	/// Clearing runs before rendering. Each pass is given the other range as its exception, so only
	/// the beats that differ between the two ranges are touched.
	/// </summary>
	private void ShowBeatsOnRange(IntRange oldRange, IntRange newRange)
	{
		oldRange.ForEachInRangeExcept(newRange, clearBeatAction);
		newRange.ForEachInRangeExcept(oldRange, renderBeatAction);
	}

	private void RenderBeat(int beatId)
	{
		var					line			  = beatGridLinePool.Spawn();
		ReadonlyArray<TimeSpan>	tempoTrackBeats   = tempoTrack.BeatPositions;
		TimeSpan				beatTime		  = tempoTrackBeats[beatId];
		float					beatXPosition	  = timeToPositionMapper.GetPosition(beatTime);
		
		// I checked that currently we can safely not adjust local z axis to zero.
		line.transform.localPosition = new Vector3(beatXPosition, 0, 0);

		// Bar-start beats draw as background blocks, and only every other bar is filled. All other
		// beats draw as plain grid lines.
		int barIndex				   = tempoTrack.GetMeasureIndexForBeatId(beatId);
		bool isBeatBarStart			   = tempoTrack.BarStartIndices[barIndex] == beatId;

		if (isBeatBarStart)
		{
			// Even bar indices are filled, so bars 0, 2 and 4 show a block and odd bars don't.
			bool blocked = barIndex % 2 == 0;
			line.SetDisplayMode(BeatGridLine.Mode.BackgroundBlock, blocked);

			if (blocked)
			{
				// The block reaches the next bar start; after the last bar it covers only 0.1 s past
				// the beat.
				TimeSpan backgroundBlockEndTime = beatTime + TimeSpan.FromSeconds(0.1);
				int blockToTime = barIndex + 1;
				if (blockToTime < tempoTrack.BarStartIndices.Length)
				{
					int nextBarStartBeatId = tempoTrack.BarStartIndices[blockToTime];
					backgroundBlockEndTime = tempoTrackBeats[nextBarStartBeatId];
				}

				float voidBlockEndBeatPosition = timeToPositionMapper.GetPosition(backgroundBlockEndTime);
				// Adds 0.05 past the block's end. For example, a beat at 100 with the next bar
				// start at 140 gives a width of 40.05.
				float backgroundBlockWidth = voidBlockEndBeatPosition - beatXPosition + 0.05f;
				line.SetBackgroundBlockWidth(backgroundBlockWidth);
			}
		}
		else
		{
			line.SetDisplayMode(BeatGridLine.Mode.GridLine, false);
		}
		
		// Records the line under its beat id so ClearBeat can find it later.
		shownBeats.Update(beatId, line);
	}

	private void ClearBeat(int beatId)
	{
		// Ids that were never rendered are ignored, so clearing an unknown beat does nothing.
		if (shownBeats.TryGetValue(beatId, out var animatedView))
		{
			beatGridLinePool.Despawn(animatedView);
			shownBeats.Remove(beatId);
		}
	}
	#endregion
}
