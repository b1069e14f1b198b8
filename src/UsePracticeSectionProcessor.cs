using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LanleTor;
using UniRx;
using UnityEngine;

/// <summary>
/// Song annotations parser, that handles music practice section annotations.
/// </summary>
/// <example>
/// /starteval 10.0 track_name
/// </example>
public class UsePracticeSectionProcessor : AnnotationProcessingBase
{
    /// <summary>
    /// A wrapper structure that holds just the necessary information about a keytime annotation.
    /// </summary>
    public struct KeytimeData
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        public readonly string Id;
        /// <summary>
        /// Title that will be presented to the player as a seek option.
        /// </summary>
        public readonly string Title;
        /// <summary>
        /// Song time.
        /// </summary>
        public readonly TimeSpan Time;
        /// <summary>
        /// Whole annotation.
        /// </summary>
        public readonly string OriginalAnnotation;

        public KeytimeData(string id, string title, TimeSpan time, string originalAnnotation)
        {
            Id = id;
            Title = title;
            Time = time;
            OriginalAnnotation = originalAnnotation;
        }
    }

	/**
	 * A wrapper structure that maps playback song positions to audio track positions.
	 */
	private struct StartEvalAnnotation
	{
		/// <summary>
		/// Holds the /endeval annotation, not the /starteval one; the /starteval is the key in
		/// _startEvalMap.
		/// </summary>
		public readonly ExerciseAnnotation Annotation;
		/// <summary>
		/// Pairs of end-time threshold in seconds and keytime id, in the order written after
		/// /endeval.
		/// </summary>
		public readonly Tuple<float, string>[] EvaluationPaths;

		public StartEvalAnnotation(ExerciseAnnotation annotation, Tuple<float, string>[] evaluationPaths)
		{
			Annotation = annotation;
			EvaluationPaths = evaluationPaths;
		}
	}

    private static readonly char[] CharSeparators = new[] { ' ' };

	/// <summary>
	/// Matches "[id] title", and the id keeps its brackets. Example: "[intro] First part" gives id
	/// "[intro]" and title "First part". The id match is greedy, so "[a] x [b] y" gives id "[a] x
	/// [b]".
	/// </summary>
	private readonly Regex _itemRegex = new Regex(@"^\s*(\[.+\])\s*(.+)\s*", RegexOptions.Singleline);

    private readonly IObserver<AnnotationProcessor.KeytimeChangedEventArgs> _keytimeChangedObserver;
    private readonly IObserver<IEvaluationTask> _bufferObserver;
	private readonly IObserver<InteractiveVideoPositionData> _interactiveVideoObserver;

    /// <summary>
    /// CurrentIndex as of the previous notification. The range between it and the new CurrentIndex
    /// is what playback crossed.
    /// </summary>
    private int? m_CurrentIndexAtStart;
    private List<KeytimeData> _keytimes;
    private Dictionary<string, KeytimeData> _keytimesById;
	/// <summary>
	/// A map (dictionary) from the starting song keytime to the starting audio track times. The keys are the starting song keytimes,
	/// the values store the starting audio track times and the ending song keytime.
	/// </summary>
	private Dictionary<ExerciseAnnotation, StartEvalAnnotation> _startEvalMap;
	/// <summary>
	/// A map (dictionary) from the ending song keytime to the starting song keytime. The keys contain the ending song times,
	/// the values store the starting song keytimes.
	/// </summary>
	private Dictionary<ExerciseAnnotation, ExerciseAnnotation> _endEvalStartEvalMap;
	/// <summary>
	/// A /starteval waiting for its /endeval while parsing.
	/// </summary>
	private ExerciseAnnotation? _startEvalAnnotation = null;

    private List<InteractiveVideoPositionData> _interactiveVideoPositionDataList;
    private InteractiveVideoPositionData _currentInteractiveVideoPositionData;
    private ExerciseAudioTrack _currentAudioTrack = null;

	private const string KeytimePrefix = "/keytime ";
	private const string StartEvalPrefix = "/starteval";
	private const string EndEvalPrefix = "/endeval ";
	private const string InteractiveVideoFullscreenPrefix = "/IVFullscreen";
	private const string InteractiveVideoRightCornerPrefix = "/IVRightCorner";
	private const int NoIndex = -1;
	private const int ExpectedGroupCount = 3;
	private const int IdGroupIndex = 1;
	private const int TitleGroupIndex = 2;

    public UsePracticeSectionProcessor(
        IObserver<AnnotationProcessor.KeytimeChangedEventArgs> keytimeChangedObserver,
        IObserver<IEvaluationTask> bufferObserver,
        IObserver<InteractiveVideoPositionData> interactiveVideoObserver)
    {
        _prefixes = new[]
        {
            KeytimePrefix,
            StartEvalPrefix,
            EndEvalPrefix,
            InteractiveVideoFullscreenPrefix,
            InteractiveVideoRightCornerPrefix
        };
        _keytimeChangedObserver = keytimeChangedObserver;
        _bufferObserver = bufferObserver;
        _interactiveVideoObserver = interactiveVideoObserver;
    }

    /// <summary>
    /// Parse annotations from given container. 
    /// </summary>
    /// <param name="annotations"> Container with song annotations. </param>
    public override void ParseAnnotations(List<ExerciseAnnotation> annotations)
    {
        base.ParseAnnotations(annotations);

        _keytimes = new List<KeytimeData>();
        _keytimesById = new Dictionary<string, KeytimeData>();
		_startEvalMap = new Dictionary<ExerciseAnnotation, StartEvalAnnotation>();
		_endEvalStartEvalMap = new Dictionary<ExerciseAnnotation, ExerciseAnnotation>();
		_startEvalAnnotation = null;

        _interactiveVideoPositionDataList = new List<InteractiveVideoPositionData>();

        // Walks the full list in song order, so each /endeval closes the most recent /starteval.
        for (var i = 0; i < annotations.Count; i++)
        {
            var current = annotations[i];
            if (current.Annotation == null)
            {
                continue;
            }
            if (current.Annotation.StartsWith(KeytimePrefix))
            {
                ParseAsKeyTime(current);
			} 
			else if (current.Annotation.StartsWith(StartEvalPrefix))
			{
				// A second /starteval before an /endeval replaces the pending one.
				ParseAsStartOfPracticeSection(current);
			}
			else if (current.Annotation.StartsWith(EndEvalPrefix))
			{
				ParseAsEndOfPracticeSection(current);
			}
            else if (current.Annotation.StartsWith(InteractiveVideoFullscreenPrefix))
            {
                // Kept in list order; the lookup later assumes ascending ActiveFrom.
                _interactiveVideoPositionDataList.Add(InteractiveVideoPositionData.CreateFullscreenData(current.Time));
            }
            else if (current.Annotation.StartsWith(InteractiveVideoRightCornerPrefix))
            {
                _interactiveVideoPositionDataList.Add(InteractiveVideoPositionData.CreateRightCornerData(current.Time));
            }
        }
    }

    /// <summary>
    /// Event triggered when current annotation index changes.
    /// </summary>
    protected override void CurrentIndexChanged()
    {
        int minIndex;
        int maxIndex;
        // After a reset CurrentIndex is null, so maxIndex is -1 and everything from the previous
        // index down to the start is scanned backwards.
        minIndex = m_CurrentIndexAtStart ?? NoIndex;
        maxIndex = CurrentIndex ?? NoIndex;

        CheckForKeytimeChanges(minIndex, maxIndex);
        CheckForInteractiveVideoStatusChanges();

        // Stored after both checks so the next change compares against this one.
        m_CurrentIndexAtStart = CurrentIndex;
    }

    /// <summary>
    /// Parses given annotation as key time annotation.
    /// </summary>
    /// <param name="item"> Annotation item. </param>
    private void ParseAsKeyTime(ExerciseAnnotation item)
    {
        var keyDescription = item.Annotation.Substring(KeytimePrefix.Length).Trim();
        var match = _itemRegex.Match(keyDescription);

        // Malformed text and a repeated id are dropped; the first keytime with a given id is kept.
        if (match == null || !match.Success || match.Groups.Count != ExpectedGroupCount || _keytimesById.ContainsKey(match.Groups[IdGroupIndex].Value))
        {// currently ignoring all other malformed declarations
            return;
        }

        var keytimeData = new KeytimeData(match.Groups[IdGroupIndex].Value, match.Groups[TitleGroupIndex].Value, item.Time, item.Annotation);
        _keytimes.Add(keytimeData);
        _keytimesById.Add(keytimeData.Id, keytimeData);
    }

	private void ParseAsStartOfPracticeSection(ExerciseAnnotation item)
	{
		_startEvalAnnotation = item;
	}

	private void ParseAsEndOfPracticeSection(ExerciseAnnotation item)
	{
		// An /endeval with no pending /starteval is ignored.
		if (!_startEvalAnnotation.HasValue) {
			return;
		}

		// Split on single spaces; doubled spaces create empty tokens and shift the number and id
		// pairs.
		var tokens = (item.Annotation.Substring (EndEvalPrefix.Length).Trim ()).Split(CharSeparators);

		// The pending /starteval stays open here, so a later /endeval can still close it.
		if (tokens.Length < 2 || (tokens.Length % 2) != 0)
		{ // if the number of tokens is an odd number there is a missing value
			return;
		}
		var pathElements = new List<Tuple<float, string>>();
		for (var index = 0; index < tokens.Length; index += 2)
		{
			float pathEndTime;
			// A pair whose number does not parse is dropped and the rest are kept. Example:
			// "/endeval 3.5 [a] 2.0 [b]" gives (3.5, "[a]") and (2.0, "[b]").
			if (float.TryParse (tokens [index], NumberStyles.Float, CultureInfo.InvariantCulture, out pathEndTime))
			{
				pathElements.Add(new Tuple<float, string>(pathEndTime, tokens[index + 1]));
			}
		}

        var startEvalAnnotation = _startEvalAnnotation.Value;
        var data = new StartEvalAnnotation(item, pathElements.ToArray());
        _startEvalMap.Add(startEvalAnnotation, data);

		_endEvalStartEvalMap.Add (item, startEvalAnnotation);
		_startEvalAnnotation = null;
	}

    /// <summary>
    /// Checks, if keytime has changed and triggers keytimeChanged event, if necessary.
    /// </summary>
    /// <param name="minIndex">
    /// The previous index into the annotations.
    /// </param>
    /// <param name="maxIndex">
    /// The current index into the annotations.
    /// </param>
    protected void CheckForKeytimeChanges(int minIndex, int maxIndex)
    {
		// Equal indices count as backwards, and the backwards check then returns at once.
		var goingForward = maxIndex - minIndex > 0;

		if (goingForward) {
			CheckForKeytimeChangesGoingForward (minIndex, maxIndex);
		} else {
			CheckForKeytimeChangesGoingBackwards (minIndex, maxIndex);
		}
    }

	/**
	 * Checks for keytime changes when the eval time increases.
	 */
	private void CheckForKeytimeChangesGoingForward(int minIndex, int maxIndex)
	{
		if (minIndex >= maxIndex) {
			return;
		}

		ExerciseAnnotation? foundStartEval = null;
		ExerciseAnnotation? foundKeyTime = null;
		// Scans from just after the previous index up to the current one. A /starteval counts only
		// if no /endeval follows it in the range, so a section passed whole in one step is not
		// played. The last keytime crossed is reported.
		for (int index = minIndex + 1; index <= maxIndex; index++) {
			if (index < 0) {
				continue;
			}
			var currentAnnotation = Annotations [index];
			if (currentAnnotation.Annotation.StartsWith (StartEvalPrefix)) {
				foundStartEval = currentAnnotation;
			}
			else if (currentAnnotation.Annotation.StartsWith (EndEvalPrefix)) {
				foundStartEval = null;
			}
			else if (currentAnnotation.Annotation.StartsWith (KeytimePrefix)) {
				foundKeyTime = currentAnnotation;
			}
		}

		// The practice section is emitted before the keytime.
		if (foundStartEval.HasValue) {
			ParsePracticeAnnotationsGoingForward (foundStartEval.Value);
		}
		if (foundKeyTime.HasValue) {
			ParseKeytime (foundKeyTime.Value);
		}
	}

	/**
	 * Checks for keytime changes when the eval time decreases.
	 */
	private void CheckForKeytimeChangesGoingBackwards(int minIndex, int maxIndex)
	{
		if (minIndex <= maxIndex) {
			return;
		}

		ExerciseAnnotation? foundEndEval = null;
		ExerciseAnnotation? foundKeyTime = null;
		// Mirror of the forward scan, from the previous index down to just above the current one.
		// An /endeval counts only if its /starteval is not also crossed, and the crossed keytime
		// with the lowest index is reported.
		for (int index = minIndex; index > maxIndex; index--) {
			if (index < 0) {
				continue;
			}
			var currentAnnotation = Annotations [index];
			if (currentAnnotation.Annotation.StartsWith (EndEvalPrefix)) {
				foundEndEval = currentAnnotation;
			}
			else if (currentAnnotation.Annotation.StartsWith (StartEvalPrefix)) {
				foundEndEval = null;
			}
			else if (currentAnnotation.Annotation.StartsWith (KeytimePrefix)) {
				foundKeyTime = currentAnnotation;
			}
		}

		if (foundEndEval.HasValue) {
			ParsePracticeAnnotationsGoingBackwards (foundEndEval.Value);
		}
		if (foundKeyTime.HasValue) {
			ParseKeytime (foundKeyTime.Value);
		}
	}

	private void ParsePracticeAnnotationsGoingForward(ExerciseAnnotation startEvalAnnotation)
	{
		StartEvalAnnotation data;
		if (!_startEvalMap.TryGetValue(startEvalAnnotation, out data))
		{
			return;
		}

		PlayBuffers(startEvalAnnotation, data);
	}

	private void ParsePracticeAnnotationsGoingBackwards(ExerciseAnnotation endEvalAnnotation)
	{
		ExerciseAnnotation startEvalAnnotation;
		StartEvalAnnotation data;
		if (!_endEvalStartEvalMap.TryGetValue(endEvalAnnotation, out startEvalAnnotation) ||
			!_startEvalMap.TryGetValue(startEvalAnnotation, out data))
		{
			return;
		}

		PlayBuffers(startEvalAnnotation, data);
	}

	private void PlayBuffers(ExerciseAnnotation startEvalAnnotation, StartEvalAnnotation data)
	{
		// Called with an end time in seconds. The first path in written order whose threshold is
		// at least that time and whose id is a known keytime seeks the audio track to that
		// keytime. Example: paths (2.0, "[b]") and (3.5, "[a]") with 3.0 s seek to "[a]". No seek
		// happens before SetAudioTrack has set a track.
		Action<float> callback = endTimeSeconds =>
		{
			foreach (var path in data.EvaluationPaths) {
				KeytimeData correspondingKeytime;
				if (endTimeSeconds <= path.Item1 && _keytimesById.TryGetValue (path.Item2, out correspondingKeytime) && _currentAudioTrack != null) {
					_currentAudioTrack.SeekPlaybackPosition (correspondingKeytime.Time, true, true);
					break;
				}

				Debug.LogWarning ("Could not seek to playback position.");
			}
		};
		// The buffer spans from the /starteval time to the /endeval time.
		SectionScoreEvaluator evalPath = new SectionScoreEvaluator (TimeRange.FromStartAndEnd (startEvalAnnotation.Time, data.Annotation.Time), callback);
		_bufferObserver.OnNext (evalPath);
	}

    private void ParseKeytime(ExerciseAnnotation keytimeAnnotation)
    {
        // Matched by full annotation text, so the index is -1 when the keytime was dropped while
        // parsing; the array passed is a copy of the list.
        var callIndex = _keytimes.FindIndex(k => k.OriginalAnnotation == keytimeAnnotation.Annotation);
        _keytimeChangedObserver.OnNext(new AnnotationProcessor.KeytimeChangedEventArgs(_keytimes.ToArray(), callIndex));
    }

    /// <summary>
    /// Checks, if interactive video layout has changed and triggers interactiveVideo.StatusChanged event, if necessary.
    /// </summary>
    private void CheckForInteractiveVideoStatusChanges()
    {
        // Uses the time of this processor's current annotation of any kind, not the playback
        // position. With none it uses zero, so layouts active from zero still apply.
        var currentTimespan = CurrentAnnotation != null ? CurrentAnnotation.Value.Time : TimeSpan.Zero;
        var currentIndex = _interactiveVideoPositionDataList.FindLastIndex(d => d.ActiveFrom <= currentTimespan);

        // Before the first layout entry nothing is emitted and the last layout stays.
        if (currentIndex < 0)
        {// nothing to check
            return;
        }


        var foundPositionData = _interactiveVideoPositionDataList[currentIndex];
        // Compared by reference. Each annotation made its own instance, so crossing a second
        // identical layout emits again.
        if (_currentInteractiveVideoPositionData == null || foundPositionData != _currentInteractiveVideoPositionData)
        {
            _currentInteractiveVideoPositionData = foundPositionData;
            _interactiveVideoObserver.OnNext(foundPositionData);
        }
    }

    /// <summary>
    /// Sets the audio track to be used for seeking the playback position.
    /// </summary>
    /// <param name="audioTrack">The audio track to be used for seeking the playback position.</param>
	public void SetAudioTrack(ExerciseAudioTrack audioTrack)
	{
		_currentAudioTrack = audioTrack;
	}
}
