/*
 * Plays voice-over clips named by /voiceover annotations as playback reaches them, and pauses or
 * resumes the playing clip to follow the pause menu. ParseAnnotations unloads the clips preloaded
 * for the previous list and preloads the new ones. CurrentIndexChanged stops all clips and may
 * start the new one. Update follows the pause menu while a clip plays, and playingClip and
 * isPaused carry that state between calls.
 */
using UniRx;
using System.Collections.Generic;
using System.Linq;

public class VoiceAnnotationsGroup : AnnotationGroup {
    private const string VoiceOverPrefix = "/voiceover ";

    private List<string> preloadedClips;

    private string playingClip;

    private bool isPaused;

    public VoiceAnnotationsGroup() {
        annotationPrefixes = new string[] {VoiceOverPrefix};
    }

    protected override void CurrentIndexChanged() {
        ExerciseAnnotation? annotation = CurrentAnnotation;

        VoiceOverPlayer.StopAll();
        playingClip = null;

        // Only a cue reached less than a second ago plays, so jumping far past a cue makes it
        // current without sound. With a cue at 10 s, a position of 10.4 s plays it and 12 s does
        // not.
        if (annotation.HasValue && IsRecent(annotation.Value)) {
            string clipName = GetClipName(annotation.Value);

            playingClip = clipName;
            isPaused = false;
            VoiceOverPlayer.Play(playingClip, delegate { OnClipFinished(clipName); });
        }
    }

    private void OnClipFinished(string clipName) {
        // A finish callback from a clip that has since been replaced is ignored, so it cannot
        // clear the newer clip's name.
        if (playingClip != clipName) {
            return;
        }

        playingClip = null;
    }

    protected override void ParseAnnotations(List<ExerciseAnnotation> annotations) {
        base.ParseAnnotations(annotations);

        if (preloadedClips != null) {
            VoiceOverPlayer.UnloadKeys(preloadedClips);
        }

        preloadedClips = Annotations.Select(SelectClipName).ToList();
        VoiceOverPlayer.LoadKeys(preloadedClips).Subscribe();
    }

    private string GetClipName(ExerciseAnnotation annotation) {
        return annotation.Annotation.Substring(VoiceOverPrefix.Length).Trim();
    }

    private bool IsRecent(ExerciseAnnotation annotation) {
        return (PlaybackPosition - annotation.Time).TotalSeconds < 1;
    }

    public override void Update(System.TimeSpan position) {
        base.Update(position);

        // With no clip playing there is nothing to pause or resume.
        if (string.IsNullOrEmpty(playingClip)) {
            return;
        }

        if (!isPaused && InterpolatedMenuPage<PauseMenuPage>.Visible.Value) {
            VoiceOverPlayer.Pause(playingClip);
            isPaused = true;
        }
        else if (isPaused && !InterpolatedMenuPage<PauseMenuPage>.Visible.Value) {
            VoiceOverPlayer.Resume(playingClip);
            isPaused = false;
        }
    }

    private string SelectClipName(ExerciseAnnotation annotation) {
        return GetClipName(annotation);
    }
}
