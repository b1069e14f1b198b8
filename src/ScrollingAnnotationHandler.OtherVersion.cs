/*
 * Drives scrolling from timed annotations through two shared subjects: one is a flag that stops
 * scrolling and the other is a time offset. ParseAnnotations pairs each /skip with the next
 * /endskip. CurrentIndexChanged then acts on the current annotation's prefix: it sets offsets,
 * seeks past skip ranges, or pauses the track and starts a coroutine. SetOffset stores
 * resumePosition, and ResumeAfterOffset reads the value it last stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UniRx;
using UnityEngine;

public class ScrollingAnnotationHandler : AnnotationProcessingBase
{
	private readonly BehaviorSubject<bool> isScrollingStopped;
	private readonly BehaviorSubject<TimeSpan> timeOffset;

	private Dictionary<ExerciseAnnotation, ExerciseAnnotation> skipRanges;
	private TimeSpan resumePosition;
	
	public ScrollingAnnotationHandler(BehaviorSubject<bool> isScrollingStopped, BehaviorSubject<TimeSpan> timeOffset)
	{
		_prefixes = new [] {NoScrolling, ContinueScrolling, Jump, Skip, EndSkip};
		this.isScrollingStopped = isScrollingStopped;
		this.timeOffset = timeOffset;
	}

	private const string NoScrolling = "/noscrolling";
	private const string ContinueScrolling = "/continuescrolling";
	private const string Jump = "/jump";
	private const string Skip = "/skip";
	private const string EndSkip = "/endskip";
	
	protected override void ParseAnnotations(List<ExerciseAnnotation> annotations)
	{
		base.ParseAnnotations(annotations);

		// Rebuilt on every parse; a /skip with no later /endskip gets no entry.
		skipRanges = new Dictionary<ExerciseAnnotation, ExerciseAnnotation>();
		using(var exerciseAnnotationEnumerator = annotations.GetEnumerator())
		{
			while(exerciseAnnotationEnumerator.MoveNext())
			{
				var annotation = exerciseAnnotationEnumerator.Current;
				if(!annotation.Annotation.StartsWith(Skip)) continue;
				// This advances the same enumerator, so anything between a /skip and its /endskip,
				// even another /skip, is never tested as a start.
				while(exerciseAnnotationEnumerator.MoveNext())
				{
					var end = exerciseAnnotationEnumerator.Current;
					if(!end.Annotation.StartsWith(EndSkip)) continue;
					skipRanges.Add(annotation, end);
					break;
				}
			}
		}
	}

	protected override void CurrentIndexChanged()
	{
		if(!CurrentAnnotation.HasValue)
		{
			// No current annotation always releases scrolling.
			isScrollingStopped.OnNext(false);
			return;
		}

		var annotation = CurrentAnnotation.Value;
		
		if (annotation.Annotation.StartsWith(NoScrolling))
		{
			isScrollingStopped.OnNext(true);
			SetOffset(ParseSeconds(annotation, NoScrolling));
		}
		else if (annotation.Annotation.StartsWith(ContinueScrolling))
		{
			LanleTor.VfNRIWf.GetExerciseAudioTrack().PauseSong(false);

			SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(
				ResumeAfterOffset(LanleTor.VfNRIWf.GetExerciseAudioTrack().CurrentPlaybackPosition));
		} 
		else if (annotation.Annotation.StartsWith(Jump))
		{
			SetOffset(ParseSeconds(annotation, Jump));
		}
		else if (annotation.Annotation.StartsWith(Skip))
		{
			ExerciseAnnotation end;
			// An unpaired /skip does nothing.
			if (!skipRanges.TryGetValue(annotation, out end)) return;
			LanleTor.VfNRIWf.GetExerciseAudioTrack().SeekPlaybackPosition(end.Time, true, false);
			// The offset comes from the number after /endskip, not after /skip.
			SetOffset(ParseSeconds(end, EndSkip));
		}
	}

	private static TimeSpan ParseSeconds(ExerciseAnnotation annotation, string prefix)
	{
		// For example, "/jump 2.5" leaves "2.5", which gives 2.5 seconds; text that does not parse
		// gives zero.
		var text2 = annotation.Annotation.Substring(prefix.Length).Trim();
		float num;
		var seconds = float.TryParse(text2, NumberStyles.Float, CultureInfo.InvariantCulture, out num)
			? TimeSpan.FromSeconds(num)
			: TimeSpan.Zero;
		return seconds;
	}

	private void SetOffset(TimeSpan offset)
	{
		timeOffset.OnNext(offset);
		// For example, position 10s with offset -3s stores 7s.
		resumePosition = LanleTor.VfNRIWf.GetExerciseAudioTrack().CurrentPlaybackPosition + offset;
	}

	private IEnumerator ResumeAfterOffset(TimeSpan startPosition)
	{
		// With resume 7s and start 10s, num starts at -3s and climbs by each frame's deltaTime,
		// published as the offset. Once it is no longer negative, playback restarts; a
		// non-negative start resumes at once.
		var num = resumePosition - startPosition;
		while (num < TimeSpan.Zero)
		{
			yield return null;
			num += TimeSpan.FromSeconds(Time.deltaTime);
			timeOffset.OnNext(num);
		}

		LanleTor.VfNRIWf.GetExerciseAudioTrack().StartSong(false);

		isScrollingStopped.OnNext(false);
	}
}
