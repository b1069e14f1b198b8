/*
 * Reads timeline annotations once to collect key times, evaluation sections and instruction-video
 * layouts, then reacts as the current annotation index moves. ParseAnnotations fills the lookup
 * tables that every later step reads. Each index change is replayed over the annotations crossed
 * since the last change, so a jump or rewind still acts on what it passed. Crossing into an
 * evaluation section hands a SectionScoreEvaluator to evaluatorObserver, and its averaged score
 * later picks a key time for the audio track to seek to. Key times and layouts go out through
 * their own observers, and seeking needs SetAudioTrack first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UniRx;
using UnityEngine;

public class EvaluationAnnotationHandler : AnnotationProcessingBase
{
    /// <summary>
    /// A named seek target from a /keytime annotation. OriginalAnnotation keeps the full text so
    /// that PublishKeyTimes can find the entry for the annotation just crossed.
    /// </summary>
    public struct KeyTime
    {
        public readonly string Id;
        public readonly string Title;
        public readonly TimeSpan Time;
        public readonly string OriginalAnnotation;

        public KeyTime(string id, string title, TimeSpan time, string originalAnnotation)
        {
            Id = id;
            Title = title;
            Time = time;
            OriginalAnnotation = originalAnnotation;
        }
    }

    /// <summary>
    /// Stored under its /starteval annotation. It holds the matching /endeval annotation, whose
    /// time ends the scored range, and the threshold and key-time-id pairs parsed from it.
    /// </summary>
    private struct EvaluationSection
    {
        public readonly ExerciseAnnotation Annotation;
        public readonly UniRx.Tuple<float, string>[] EvaluationPaths;

        public EvaluationSection(ExerciseAnnotation endAnnotation, UniRx.Tuple<float, string>[] evaluationPaths)
        {
            Annotation = endAnnotation;
            EvaluationPaths = evaluationPaths;
        }
    }

    private const string KeyTimePrefix = "/keytime ";
    private const string StartEvalPrefix = "/starteval";
    private const string EndEvalPrefix = "/endeval ";
    private const string VideoFullscreenPrefix = "/IVFullscreen";
    private const string VideoRightCornerPrefix = "/IVRightCorner";

    private const int NoIndex = -1;

    private const int KeyTimeGroupCount = 3;
    private const int KeyTimeIdGroup = 1;
    private const int KeyTimeTitleGroup = 2;

    private readonly UniRx.IObserver<WdZWUQB.KeyTimes> keyTimesObserver;
    private readonly UniRx.IObserver<IXQZETB> evaluatorObserver;
    private readonly UniRx.IObserver<InstructionVideoLayout> videoLayoutObserver;

    /// <summary>
    /// The index seen on the last change, or null before the first. It is read as -1, so a move to
    /// index 0 counts as forward.
    /// </summary>
    private int? previousIndex = default(int?);
    private List<KeyTime> keyTimes;
    private Dictionary<string, KeyTime> keyTimesById;
    private Dictionary<ExerciseAnnotation, EvaluationSection> evaluationSections;
    private Dictionary<ExerciseAnnotation, ExerciseAnnotation> startByEndAnnotation;
    /// <summary>
    /// The most recent /starteval not yet closed. A later /starteval replaces it, and an /endeval
    /// is paired only while one is pending.
    /// </summary>
    private ExerciseAnnotation? pendingEvaluationStart = default(ExerciseAnnotation?);
    private List<InstructionVideoLayout> videoLayouts;
    private InstructionVideoLayout currentVideoLayout;

    private static readonly char[] Separators = { ' ' };
    /// <summary>
    /// Group 1 is the bracketed id and group 2 the title: "[intro] First verse" gives id "[intro]"
    /// and title "First verse".
    /// </summary>
    private readonly Regex keyTimeRegex = new Regex(@"^\s*(\[.+\])\s*(.+)\s*", RegexOptions.Singleline);
    private ExerciseAudioTrack audioTrack;

    public EvaluationAnnotationHandler(UniRx.IObserver<WdZWUQB.KeyTimes> keyTimesObserver, UniRx.IObserver<IXQZETB> evaluatorObserver, UniRx.IObserver<InstructionVideoLayout> videoLayoutObserver)
        : base(KeyTimePrefix, StartEvalPrefix, EndEvalPrefix, VideoFullscreenPrefix, VideoRightCornerPrefix)
    {
        this.keyTimesObserver = keyTimesObserver;
        this.evaluatorObserver = evaluatorObserver;
        this.videoLayoutObserver = videoLayoutObserver;
    }

    public override void ParseAnnotations(List<ExerciseAnnotation> annotations)
    {
        base.ParseAnnotations(annotations);
        keyTimes = new List<KeyTime>();
        keyTimesById = new Dictionary<string, KeyTime>();
        evaluationSections = new Dictionary<ExerciseAnnotation, EvaluationSection>();
        startByEndAnnotation = new Dictionary<ExerciseAnnotation, ExerciseAnnotation>();
        pendingEvaluationStart = null;
        videoLayouts = new List<InstructionVideoLayout>();

        for (int index = 0; index < annotations.Count; index++)
        {
            ExerciseAnnotation annotation = annotations[index];
            if (annotation.Annotation == null)
            {
                continue;
            }

            if (annotation.Annotation.StartsWith(KeyTimePrefix))
            {
                ParseKeyTime(annotation);
            }
            else if (annotation.Annotation.StartsWith(StartEvalPrefix))
            {
                ParseEvaluationStart(annotation);
            }
            else if (annotation.Annotation.StartsWith(EndEvalPrefix))
            {
                ParseEvaluationEnd(annotation);
            }
            else if (annotation.Annotation.StartsWith(VideoFullscreenPrefix))
            {
                videoLayouts.Add(InstructionVideoLayout.CreateFullScreen(annotation.Time));
            }
            else if (annotation.Annotation.StartsWith(VideoRightCornerPrefix))
            {
                videoLayouts.Add(InstructionVideoLayout.CreateSmallScreenRightBottom(annotation.Time));
            }
        }
    }

    protected override void CurrentIndexChanged()
    {
        // Null on either side becomes -1. A change from null to null gives 0, counts as backward,
        // and HandleBackward returns at once.
        int previous = previousIndex ?? -1;
        int current = CurrentIndex ?? -1;
        HandleIndexChange(previous, current);
        UpdateVideoLayout();
        previousIndex = CurrentIndex;
    }

    private void ParseKeyTime(ExerciseAnnotation annotation)
    {
        string text = annotation.Annotation.Substring(KeyTimePrefix.Length).Trim();
        Match match = keyTimeRegex.Match(text);
        // A key time whose id is already known is dropped, so the first /keytime with a given id
        // wins.
        if (match != null && match.Success && match.Groups.Count == 3 && !keyTimesById.ContainsKey(match.Groups[1].Value))
        {
            KeyTime keyTime = new KeyTime(match.Groups[1].Value, match.Groups[2].Value, annotation.Time, annotation.Annotation);
            keyTimes.Add(keyTime);
            keyTimesById.Add(keyTime.Id, keyTime);
        }
    }

    private void ParseEvaluationStart(ExerciseAnnotation annotation)
    {
        pendingEvaluationStart = annotation;
    }

    private void ParseEvaluationEnd(ExerciseAnnotation endAnnotation)
    {
        if (!pendingEvaluationStart.HasValue)
        {
            return;
        }

        string arguments = endAnnotation.Annotation.Substring(EndEvalPrefix.Length).Trim();
        string[] parts = arguments.Split(Separators);
        // Arguments must come in threshold and id pairs. An empty or odd-length list leaves the
        // start pending for a later /endeval.
        if (parts.Length < 2 || parts.Length % 2 != 0)
        {
            return;
        }

        var paths = new List<UniRx.Tuple<float, string>>();
        for (int partIndex = 0; partIndex < parts.Length; partIndex += 2)
        {
            float result;
            // A pair whose threshold is not a number is left out, and the other pairs are kept:
            // "0.5 [retry] x [next]" yields only (0.5, "[retry]").
            if (float.TryParse(parts[partIndex], out result))
            {
                paths.Add(new UniRx.Tuple<float, string>(result, parts[partIndex + 1]));
            }
        }

        ExerciseAnnotation startAnnotation = pendingEvaluationStart.Value;
        EvaluationSection section = new EvaluationSection(endAnnotation, paths.ToArray());
        // Each section is stored under both its start and its end. A forward crossing of the start
        // and a backward crossing of the end can then both find it.
        evaluationSections.Add(startAnnotation, section);
        startByEndAnnotation.Add(endAnnotation, startAnnotation);
        pendingEvaluationStart = null;
    }

    protected void HandleIndexChange(int previous, int current)
    {
        bool movedForward = current - previous > 0;
        if (movedForward)
        {
            HandleForward(previous, current);
        }
        else
        {
            HandleBackward(previous, current);
        }
    }

    private void HandleForward(int previous, int current)
    {
        if (previous >= current)
        {
            return;
        }

        ExerciseAnnotation? evaluationStart = null;
        ExerciseAnnotation? keyTimeAnnotation = null;
        // The scan excludes previous and includes current. A /endeval after a /starteval cancels
        // it, so a jump over a whole section starts no evaluation. For example, from 2 to 5 with
        // /starteval at 3, /endeval at 4 and /keytime at 5, only the key times are published,
        // marked at index 5.
        for (int index = previous + 1; index <= current; index++)
        {
            if (index < 0)
            {
                continue;
            }

            ExerciseAnnotation annotation = Annotations[index];
            if (annotation.Annotation == null)
            {
                continue;
            }

            if (annotation.Annotation.StartsWith(StartEvalPrefix))
            {
                evaluationStart = annotation;
            }
            else if (annotation.Annotation.StartsWith(EndEvalPrefix))
            {
                evaluationStart = null;
            }
            else if (annotation.Annotation.StartsWith(KeyTimePrefix))
            {
                keyTimeAnnotation = annotation;
            }
        }

        if (evaluationStart != null)
        {
            StartEvaluationAtStart(evaluationStart.Value);
        }

        if (keyTimeAnnotation != null)
        {
            PublishKeyTimes(keyTimeAnnotation.Value);
        }
    }

    private void HandleBackward(int previous, int current)
    {
        if (previous <= current)
        {
            return;
        }

        ExerciseAnnotation? evaluationEnd = null;
        ExerciseAnnotation? keyTimeAnnotation = null;
        // The scan walks down from previous to just above current, so the annotation at current is
        // not replayed. The lowest /endeval crossed wins unless a /starteval below it cancels it.
        // For example, rewinding from 7 to 3 past an /endeval at 6 starts a new evaluator for that
        // section.
        for (int index = previous; index > current; index--)
        {
            if (index < 0)
            {
                continue;
            }

            ExerciseAnnotation annotation = Annotations[index];
            if (annotation.Annotation == null)
            {
                continue;
            }

            if (annotation.Annotation.StartsWith(EndEvalPrefix))
            {
                evaluationEnd = annotation;
            }
            else if (annotation.Annotation.StartsWith(StartEvalPrefix))
            {
                evaluationEnd = null;
            }
            else if (annotation.Annotation.StartsWith(KeyTimePrefix))
            {
                keyTimeAnnotation = annotation;
            }
        }

        if (evaluationEnd != null)
        {
            StartEvaluationAtEnd(evaluationEnd.Value);
        }

        if (keyTimeAnnotation != null)
        {
            PublishKeyTimes(keyTimeAnnotation.Value);
        }
    }

    private void StartEvaluationAtStart(ExerciseAnnotation startAnnotation)
    {
        EvaluationSection section;
        if (!evaluationSections.TryGetValue(startAnnotation, out section))
        {
            return;
        }

        StartEvaluation(startAnnotation, section);
    }

    private void StartEvaluationAtEnd(ExerciseAnnotation endAnnotation)
    {
        ExerciseAnnotation startAnnotation;
        EvaluationSection section;
        if (!startByEndAnnotation.TryGetValue(endAnnotation, out startAnnotation) || !evaluationSections.TryGetValue(startAnnotation, out section))
        {
            return;
        }

        StartEvaluation(startAnnotation, section);
    }

    private void StartEvaluation(ExerciseAnnotation startAnnotation, EvaluationSection section)
    {
        // This runs with the section's average score. Paths are tried in the order written. The
        // first path whose threshold is at least the score and whose id names a known key time
        // seeks the audio there. With (0.5, "[retry]") and (1, "[next]"), a score of 0.3 seeks to
        // [retry] and 0.8 seeks to [next]. Each path passed over logs a warning first.
        Action<float> onResult = score =>
        {
            int i;
            for (i = 0; i < section.EvaluationPaths.Length; i++)
            {
                UniRx.Tuple<float, string> path = section.EvaluationPaths[i];
                KeyTime keyTime;
                if (score <= path.Item1 && keyTimesById.TryGetValue(path.Item2, out keyTime) && audioTrack != null)
                {
                    audioTrack.SeekPlaybackPosition(keyTime.Time, true, false);
                    break;
                }

                Debug.LogWarning("Could not seek to playback position.");
            }
        };

        // The scored range runs from the /starteval time to the time of its paired /endeval.
        var evaluator = new SectionScoreEvaluator(TimeRange.FromStartAndEnd(startAnnotation.Time, section.Annotation.Time), onResult);
        evaluatorObserver.OnNext(evaluator);
    }

    private void PublishKeyTimes(ExerciseAnnotation keyTimeAnnotation)
    {
        // Matching uses the annotation's full text. If nothing matches, the index sent is -1, but
        // the full list is still sent.
        int currentKeyTimeIndex = keyTimes.FindIndex(keyTime => keyTime.OriginalAnnotation == keyTimeAnnotation.Annotation);
        keyTimesObserver.OnNext(new WdZWUQB.KeyTimes(keyTimes.ToArray(), currentKeyTimeIndex));
    }

    private void UpdateVideoLayout()
    {
        TimeSpan currentTime = CurrentAnnotation?.Time ?? TimeSpan.Zero;
        // Layouts are kept in annotation order, and the last one already active wins. For example,
        // fullscreen at 0 s and corner at 30 s give the corner layout at 45 s.
        int i = videoLayouts.FindLastIndex(layout => layout.ActiveFrom <= currentTime);

        if (i < 0)
        {
            return;
        }

        InstructionVideoLayout layoutToShow = videoLayouts[i];

        // Layouts are compared by reference, so only a switch to a different layout entry is
        // published, not the same one on every index change.
        if (currentVideoLayout == null || layoutToShow != currentVideoLayout)
        {
            currentVideoLayout = layoutToShow;
            videoLayoutObserver.OnNext(layoutToShow);
        }
    }

    public void SetAudioTrack(ExerciseAudioTrack track)
    {
        audioTrack = track;
    }
}
