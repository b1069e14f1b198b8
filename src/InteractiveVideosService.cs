/*
 * Holds the string constants and one shared sound helper for the interactive video editor: the
 * video data URL, bracketed action prefixes, and display labels for actions, end actions and event
 * types. The chase-the-note popup calls defaultPlaySound to reject invalid input, and the
 * chase-note event page uses EventChaseTheNoteText as its event title.
 */
using System;

/// <summary>
/// Support data for the interactive videos and methods.
/// </summary>
public class InteractiveVideosService 
{
    // Strings
    public const string InteractiveVideosURL = "https://media.example/InteractiveVideos/";
    /// <summary>
    /// Built at compile time from InteractiveVideosURL, so changing the base URL moves this one
    /// too.
    /// </summary>
    public const string VideoDataUrl = InteractiveVideosURL + "videosData.json";
    public const string VideoAction = "[video]:";
    public const string GoToAction = "[goto]:";
    public const string ContinueAction = "[continue]";
    /// <summary>
    /// Unlike VideoAction and GoToAction, which end in a colon so a value can be appended, this one
    /// already carries its value.
    /// </summary>
    public const string CompletionAction = "[completion]:1";
    public const string TrainingPlanAction = "[trainingplan]";

    public const string LabelNoAction = "No action";
    public const string LabelCompletion = "Action: Completion";
    public const string LabelGoTo = "Action: GoTo";
    public const string LabelContinue = "Action: Continue";
    public const string LabelShowVideo = "Action: Show Video";

    public const string EndActionNoneText = "No video end action";
    public const string EndActionCompletionText = "Video End Action: Completion";
    public const string EndActionTrainingText = "Video End Action: Training Plan";
    public const string EndActionShowVideoText = "Video End Action: Show Video";

    public const string EventPitchDrawerText = "Pitch Drawer";
    public const string EventPitchRangeTestText = "Pitch Range Test";
    public const string EventSpectrogramText = "Spectrogram";
    public const string EventChaseTheNoteText = "Chase The Note";

    /// <summary>
    /// Plays the "not available" click at volume 0.8, the same sound and volume the chase-note
    /// event page uses for its wrong-action sound.
    /// </summary>
    public static void defaultPlaySound()
    {
        MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE, 0.8f);
    }
}
