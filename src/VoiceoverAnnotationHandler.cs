/*
 * Plays voiceover clips named by annotations. ParseAnnotations collects one asset path per
 * annotation, which LoadResources preloads and Reset unloads. Each change of the current
 * annotation stops every voiceover and plays the new clip if its time is less than a second behind
 * playback. Update pauses and resumes the active clip as the pause menu opens and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanleTor;
using UniRx;
using UnityEngine;

public class VoiceoverAnnotationHandler : AnnotationProcessingBase
{
	private const string VOICE_PREFIX = "/voiceover ";

	private List<string> vocalAssetPaths;
	private string currentlyPlayingVoiceAssetPath = null;
	private bool isPlaying;

	public VoiceoverAnnotationHandler()
	{
		_prefixes = new[] { VOICE_PREFIX };
	}

	protected override void CurrentIndexChanged()
	{
		var currentAnnotation = CurrentAnnotation;

		VoiceOverPlayer.StopAll();

		currentlyPlayingVoiceAssetPath = null;
		// CanPlay skips annotations more than a second behind playback, for example after a seek:
		// 0.4 s late plays, 1.5 s does not.
		if (currentAnnotation != null && CanPlay(currentAnnotation.Value))
		{
			var assetPath = GetAssetPathForAnnotation(currentAnnotation.Value);

			currentlyPlayingVoiceAssetPath = assetPath;
			// Update sets this to true after pausing the clip, so it starts false for each new
			// clip.
			isPlaying = false;

			VoiceOverPlayer.Play(assetPath, () =>
			{
				// If the user has left a lesson very quickly, the callback might be called 
				// too late to affect the voiceover for the next lesson.
				if (currentlyPlayingVoiceAssetPath != assetPath)
				{
					return;
				}

				currentlyPlayingVoiceAssetPath = null;
			});
		}
	}

	public override IObservable<Unit> LoadResources(IProgress<float> progressCallback)
	{
		if (vocalAssetPaths == null)
		{
			// With no parsed annotations, progress is reported as complete and the observable
			// finishes at once.
			progressCallback.Report(1.0f);
			return Observable.ReturnUnit();
		}

		return VoiceOverPlayer.LoadKeys(vocalAssetPaths, progressCallback);
	}

	public override void ParseAnnotations(List<ExerciseAnnotation> annotations)
	{
		base.ParseAnnotations(annotations);

		vocalAssetPaths = Annotations.Select(annotation => GetAssetPathForAnnotation(annotation)).ToList();
	}

	public override void Reset()
	{
		base.Reset();

		if (vocalAssetPaths != null)
		{
			VoiceOverPlayer.UnloadKeys(vocalAssetPaths);
		}
	}

	private string GetAssetPathForAnnotation(ExerciseAnnotation annotation)
	{
		return annotation.Annotation.Substring(VOICE_PREFIX.Length).Trim();
	}

	private bool CanPlay(ExerciseAnnotation annotation)
	{
		return (PlaybackPosition - annotation.Time).TotalSeconds < 1.0;
	}

	public override void Update(TimeSpan deltaTime)
	{
		base.Update(deltaTime);
		if (string.IsNullOrEmpty(currentlyPlayingVoiceAssetPath))
			return;

		// Pauses once when the menu becomes visible and resumes once when it hides; the flag
		// prevents repeated calls every frame.
		if (!isPlaying && MenuPage<PauseMenuPage>.Visible.Value)
		{
			VoiceOverPlayer.Pause(currentlyPlayingVoiceAssetPath);
			isPlaying = true;
		}
		else if (isPlaying && !MenuPage<PauseMenuPage>.Visible.Value)
		{
			VoiceOverPlayer.Resume(currentlyPlayingVoiceAssetPath);
			isPlaying = false;
		}
	}
}
