/*
 * List entry for one part of a song. Play starts that single part, taking the ball bouncing, note
 * duration and gentle timing settings from the current mission task when it is a song task, and
 * leaving all three off otherwise.
 */
using DG.Tweening;
using UnityEngine;

public class SongPartItem : PartItem<SongData>
{
	public void Initialize(SongData songData, SongData exerciseData, int part, int? currentPart, bool showStars = false, float animationDelay = 0)
	{
		Populate(songData, part, currentPart, showStars, animationDelay);
		// When time sections exist, the label shows the section id at this item's PartID instead
		// of the default text.
		if (exerciseData.IncompleteTimeSections != null)
		{
			Label.text = exerciseData.IncompleteTimeSections[PartID].SectionId;
		}
	}
	
	protected override void Play()
	{
		bool disableBallBouncing = false;
		bool isNoteDurationVisualisationEnabled = false;
		bool useGentleTimingTexts = false;
		SongTask songTask = MissionManager.CurrentTask as SongTask;
		if (songTask != null)
		{
			disableBallBouncing = songTask.CurrentSongTaskData.IsBallBouncingBeforeSongDisabled;
			isNoteDurationVisualisationEnabled = songTask.CurrentSongTaskData.IsNoteDurationVisualisationEnabled;
			useGentleTimingTexts = songTask.CurrentSongTaskData.UseGentleTimingTexts;
		}
		// Only this part plays, passed as a one-element array.
		SongLoader.PlaySong(Item, false, false, useGentleTimingTexts, new[] { PartID }, null, disableBallBouncing, isNoteDurationVisualisationEnabled, PlayMode.Normal);
	}
}
