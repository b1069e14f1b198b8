/*
 * Aligns a music score with an audio recording by mapping each rolled-out score measure to a time
 * in seconds. ScoreMetaData turns the score into one 12-bin chroma vector per score half-beat
 * block and a set of weighted tempo clusters. AudioMetaData tracks half-beat times in the audio
 * and averages the audio chroma between them. Align builds a score-by-audio cross-similarity
 * matrix, looks for the strongest diagonal, trims it to whole measures and recurses into the audio
 * before and after it to find more segments. The segments are laid out in audio-time order, gaps
 * get placeholder measures, and the result is returned as AlignmentMetaData. Align changes the
 * metadata objects it is given, so a second call with the same objects starts from the changed
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChromaSources;
using MusicScore;
using UnityEngine;

using LanleTor;

using Drasaren.MeterTracker;
using Drasaren.WelEvaluator;

/// <summary>
/// Holds no state beyond the readonly tuning constants declared near
/// ProcessMatrixAndExtractDiagPath; all working data travels through parameters and the two
/// metadata classes.
/// </summary>
public static class ScoreWithAudioAligner
{
    /// <summary>
    /// Score side of the alignment, built once from an IScore. During Align its arrays are trimmed
    /// by DeleteMatricesIfRequested, and its measure index array is replaced by
    /// ReArrangeMeasuresToAvoidJumpsBackInTime.
    /// </summary>
    public class ScoreMetaData
    {
        /// <summary>
        /// Score measure index for each position in the rolled-out sequence. After a successful
        /// Align it holds the rearranged order, with -1 for filler measures.
        /// </summary>
        public int[] measureIndexesForRolledOutMeasures;
        /// <summary>
        /// Number of 12-value chroma blocks in each rolled-out measure; for example, a measure
        /// whose chroma vector has 96 floats gets 8.
        /// </summary>
        public int[] roMeasureLengthsInHalfBeats;
        /// <summary>
        /// Running sum of the lengths above, so entry m is the row where measure m starts in
        /// chromaForRoHalfBeats; for example, lengths 8, 8, 6 give 0, 8, 16.
        /// FindAndSortSubsegmentsSortedbyCrossSimilarity requires this array to be ascending.
        /// </summary>
        public int[] roMeasureBegsInHalfBeats;
        /// <summary>
        /// One 12-value chroma vector per score half-beat block; these vectors become the rows of
        /// the cross-similarity matrix.
        /// </summary>
        public float[][] chromaForRoHalfBeats;
        /// <summary>
        /// Tempo prior. After construction, beatPeriodCentroids holds seconds per beat and
        /// beatPeriodWeights holds the score seconds that each cluster covers.
        /// </summary>
        public Drasaren.MeterTracker.MeterTracker.PriorData tempoData = new Drasaren.MeterTracker.MeterTracker.PriorData();
		public ScoreMetaData(IScore score, int halfBeatsPerChroma=2)
		{
			// Each returned measure vector is a run of 12-value blocks.
			// ConvertMeasuresToHalfBeatChromaMatrix splits these blocks into rows and records
			// where each measure starts.
			float[][] chromaMeasures = ScoreStructureAnalyzer.CalculateChromaFeaturesForSong (score, halfBeatsPerChroma);
			ConvertMeasuresToHalfBeatChromaMatrix (chromaMeasures, out roMeasureLengthsInHalfBeats, out  roMeasureBegsInHalfBeats, out  chromaForRoHalfBeats);
            // Upper bound only: KMeansCusteringForScalarArray lowers it to the number of tempo
            // entries and drops clusters that end up empty.
            const int kMaxClusters = 10;
			measureIndexesForRolledOutMeasures = score.RolledOutMeasureIndices();
            // Clusters the score tempi in beats per minute, weighted by how long each tempo lasts,
            // so a tempo held for many measures pulls its centroid harder than a brief one.
            KMeansCusteringForScoreTempo(kMaxClusters, score, measureIndexesForRolledOutMeasures, out tempoData.beatPeriodCentroids, out tempoData.beatPeriodWeights);


            for (int i=0; i< tempoData.beatPeriodCentroids.Length; ++i)
            {
                Debug.Log("Tempo centroid c: " + tempoData.beatPeriodCentroids[i]+" weight "+ tempoData.beatPeriodWeights[i]);
                // Converts the centroid from beats per minute to seconds per beat, so 120 becomes
                // 0.5; the weights stay in seconds.
                tempoData.beatPeriodCentroids[i] = 60f / tempoData.beatPeriodCentroids[i];
            }
        }
    }

    /// <summary>
    /// Audio side of the alignment. halfBeatTimes and chromaForHalfBeats are index-aligned, so
    /// interval i runs from halfBeatTimes[i] to halfBeatTimes[i + 1].
    /// </summary>
    public class AudioMetaData
    {
        /// <summary>
        /// Ascending half-beat times in seconds; N times bound N - 1 chroma vectors.
        /// </summary>
        public float[] halfBeatTimes;
        /// <summary>
        /// Averaged audio chroma for each half-beat interval; these vectors become the columns of
        /// the cross-similarity matrix.
        /// </summary>
        public float[][] chromaForHalfBeats;
        /// <summary>
        /// Median gap between consecutive measure times reported by the meter tracker.
        /// </summary>
        public System.TimeSpan medianMeasureInterval;
        public System.TimeSpan audioLength;                                                                                            
            
        /// <summary>
        /// When given, prior is the score tempo prior from ScoreMetaData and is passed to the beat
        /// tracker. A non-null debug folder turns on reading and writing of cached half-beat times.
        /// </summary>
        public AudioMetaData(Onsets.Result resultOnsetDetection, int sampleFreq, System.TimeSpan totalTime, IList<Chroma> audioChromaSec, int binStepsize, Drasaren.MeterTracker.MeterTracker.PriorData prior = null, string DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO = null)
        {
            Drasaren.MeterTracker.MeterTracker meter;
            // No chroma is passed to the tracker here; only the onset result, the sample rate and
            // the prior drive it.
            halfBeatTimes = ExtractHalfBeatTimes(null, resultOnsetDetection, sampleFreq, prior, out meter, DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO);
            // Uses meter.iMeasures from the same tracker run. For example, measure times 0, 2,
            // 4.5, 6.5 give gaps 2, 2.5, 2 and a median of 2 seconds.
            medianMeasureInterval = GetMedian(CalculateConsecutives(meter.iMeasures)).SecondsToTimeSpan();
          
            // Must run after the half-beat times exist, because the audio chroma frames are
            // grouped by those times.
            ConvertAudioChromaToHalfBeatChroma(audioChromaSec, halfBeatTimes, binStepsize, sampleFreq, out chromaForHalfBeats);
            audioLength = totalTime;
        }
    }

    /// <summary>
    /// Runs the search and turns its segments into per-measure audio times. Optional deletions and
    /// the measure rearrangement change the score and audio data in place. The two out indices
    /// report where rows were deleted, or -1 when nothing was deleted.
    /// </summary>
    public static AlignmentMetaData Align(
        ScoreMetaData scoreMetaData,
        AudioMetaData audioMetaData,
        SortOrderOfAlignedSegments sortOrderOfAlignedSegments,
        bool circular,
        out int scoreDeletedBegIndex,
        out int audioDeletedBegIndex,
        int scoreDeleteSplit=0,
        int audioDeleteSplit=0,
		string DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO=null) {
            

            
        //measure median length,
        const int minSearchWindowInMeasures = 4;
        // Upper median measure length in score half-beat blocks, typically 8. It sets every window
        // size in the search below and is computed before any deletion.
        int medianLengthOfMeasureInMinBlocks = GetMedian(scoreMetaData.roMeasureLengthsInHalfBeats);//median size
        // Four median measures, for example 4 * 8 = 32 blocks, used only by the cross-similarity
        // calculation.
        int sizeOfSubSegmentInMinBlocks = minSearchWindowInMeasures * medianLengthOfMeasureInMinBlocks;  //a subsegment to match against can be  4 measure long
        // The deletion must come before the matrix is built, so that the matrix, the measure
        // tables and the active range all describe the trimmed data.
        DeleteMatricesIfRequested(out scoreDeletedBegIndex, out audioDeletedBegIndex, scoreDeleteSplit, audioDeleteSplit, scoreMetaData, audioMetaData);
        // Rows index score half-beats and columns index audio half-beats, as the later bounds
        // checks against GetLength(0) and GetLength(1) show.
        var alignmentMatrix = Matrix.CalculateCrossSimilarityMatrix(scoreMetaData.chromaForRoHalfBeats, audioMetaData.chromaForHalfBeats, sizeOfSubSegmentInMinBlocks, 1);
        DEBUG_SAVE_AVECTORS_TO_FILE(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO, audioMetaData.halfBeatTimes, scoreMetaData.roMeasureBegsInHalfBeats, alignmentMatrix, scoreMetaData.chromaForRoHalfBeats, audioMetaData.chromaForHalfBeats);
        int scoreActiveBegIndex, scoreActiveEndIndex;
        // Counts the silent, all-zero score rows at both ends so that the circular search can
        // disregard diagonals reaching into them.
        GetActiveChromaRange(out scoreActiveBegIndex, out scoreActiveEndIndex, scoreMetaData.chromaForRoHalfBeats);
        const int subsegmentSzInMeasures = 0;


        // Passes the median measure length, not the four-measure size, as the block unit; the
        // search derives its own multiples of it. The null list lets the first call create the
        // shared list of found segments.
        var sortedSegmentsInTime = FindAndSortSubsegmentsSortedbyCrossSimilarity(alignmentMatrix, circular, subsegmentSzInMeasures, scoreMetaData.roMeasureBegsInHalfBeats, scoreMetaData.roMeasureLengthsInHalfBeats, medianLengthOfMeasureInMinBlocks, audioMetaData.halfBeatTimes, null, scoreActiveBegIndex, scoreActiveEndIndex);
        // No diagonal was found. Score half-beat k is assumed to fall on audio half-beat k, and
        // every measure gets zero confidence.
        if (sortedSegmentsInTime.Count == 0)
        {
            Debug.Log("Did not find any matching segment. Simply aligning the original rolled-out score file to the beat times of the audio file.");
            int measureCount = scoreMetaData.measureIndexesForRolledOutMeasures.Length;
            //handle degenrate case
            if (measureCount == 0)
            {
                Debug.Log("measureCount == 0!");
                // A single zeroed entry, so callers still receive non-empty arrays.
                return new AlignmentMetaData(new int[1], new float[1], new float[1]);
            }
            //normal case

            var rolledOutMeasureIndices = new int[measureCount];
            var rolledOutMeasureTimesInAudioSeconds = new float[measureCount];
            var confidences = new float[measureCount];



            for (int m = 0; m < measureCount; ++m)
            {
                rolledOutMeasureIndices[m] = scoreMetaData.measureIndexesForRolledOutMeasures[m];

                // Uses the audio time of the measure's first score half-beat when both indices are
                // in range.
                if (m < scoreMetaData.roMeasureBegsInHalfBeats.Length && scoreMetaData.roMeasureBegsInHalfBeats[m] < audioMetaData.halfBeatTimes.Length)
                {
                    rolledOutMeasureTimesInAudioSeconds[m] = audioMetaData.halfBeatTimes[scoreMetaData.roMeasureBegsInHalfBeats[m]];
                }
                else if (m >= 2)
                {
                    // Past the end of the audio beats, the previous measure gap is repeated; for
                    // example, times 2.0 and 4.1 give 6.2 for the next measure.
                    rolledOutMeasureTimesInAudioSeconds[m] = rolledOutMeasureTimesInAudioSeconds[m-1] + (rolledOutMeasureTimesInAudioSeconds[m-1] - rolledOutMeasureTimesInAudioSeconds[m-2]);
                }
                else if(m == 1)
                {
                    // With only measure 0 known, the second measure is placed 2 seconds later.
                    // Measure 0 itself stays at 0 if its beat is out of range.
                    rolledOutMeasureTimesInAudioSeconds[m] = rolledOutMeasureTimesInAudioSeconds[0] + 2;
                }
                confidences[m] = 0;
            }
            return new AlignmentMetaData(rolledOutMeasureIndices, rolledOutMeasureTimesInAudioSeconds, confidences);
        }

	    // Both arrays are created inside ReArrangeMeasuresToAvoidJumpsBackInTime. If that method
	    // returns early they stay null and are passed into AlignmentMetaData as null.
	    float[] scoreMeasureTimesInAudioSeconds = null;
        float[] scoreMeasureConfidences = null;

        // if we have a circular song we need to make sure that we don't jump backwards in the score
        ReArrangeMeasuresToAvoidJumpsBackInTime(ref scoreMetaData.measureIndexesForRolledOutMeasures, ref scoreMeasureTimesInAudioSeconds, ref scoreMeasureConfidences, ref sortedSegmentsInTime, (float)audioMetaData.audioLength.TotalSeconds);


        // This sort only feeds the log below; the returned data already follows audio time. The
        // logged segments carry the rolled-out measure indices rewritten by the rearrangement.
        var finalSortedSegmentsInTime = SortSortedSegments(sortedSegmentsInTime, sortOrderOfAlignedSegments);

        for(int i = 0; i < finalSortedSegmentsInTime.Count; ++i)
        {
	        Debug.Log("sortedSegments "+i+": start measure "+ finalSortedSegmentsInTime[i].scoreBegRolledOutMeasureIndex + " at " + finalSortedSegmentsInTime[i].audioBegSeconds + " sec., length "+ finalSortedSegmentsInTime[i].lengthMeasures + " measures. End time "+ (finalSortedSegmentsInTime[i].audioBegSeconds +  finalSortedSegmentsInTime[i].lengthAudioSeconds)+". Confidence "+finalSortedSegmentsInTime[i].confidence + " scoreBegHalfBeats "+ finalSortedSegmentsInTime[i].scoreBegHalfBeats + " audioBegHalfBeats "+ finalSortedSegmentsInTime[i].audioBegHalfBeats+" lengthHalfBeats "+  finalSortedSegmentsInTime[i].lengthHalfBeats);
        }
        
        // measureIndexesForRolledOutMeasures now holds the rearranged sequence assigned through
        // the ref parameter above.
        AlignmentMetaData returnData = new AlignmentMetaData(scoreMetaData.measureIndexesForRolledOutMeasures, scoreMeasureTimesInAudioSeconds, scoreMeasureConfidences);
        return returnData;
    }

 

    /// <summary>
    /// Deletes a centred block of rows when asked. A positive score count trims the score chroma
    /// and measure tables. A non-zero audio count trims the audio chroma, and a negative one also
    /// removes the same number of half-beat times from the same start index. A score count of zero
    /// or less deletes nothing from the score; with no request at all, both outputs are -1.
    /// </summary>
    private static void DeleteMatricesIfRequested(out int deleteTheseRowsBegScoreIndex, out int deleteTheseRowsBegAudioIndex, int scoreDeleteTheseRows, int audioDeleteTheseRows, ScoreMetaData scoreMetaData, AudioMetaData audioMetaData)
    {
        if (scoreDeleteTheseRows > 0 || audioDeleteTheseRows != 0)
        {
            DeleteMatrices(ref scoreMetaData.chromaForRoHalfBeats, ref audioMetaData.chromaForHalfBeats,
                ref scoreMetaData.roMeasureBegsInHalfBeats, ref scoreMetaData.roMeasureLengthsInHalfBeats,
                scoreDeleteTheseRows, Math.Abs(audioDeleteTheseRows), out deleteTheseRowsBegScoreIndex, out deleteTheseRowsBegAudioIndex);
            if(audioDeleteTheseRows < 0)
            {
                // Keeps halfBeatTimes in step with the shortened audio chroma, so interval i still
                // matches chroma row i.
                DeleteMeasureLinesInAz(ref audioMetaData.halfBeatTimes, deleteTheseRowsBegAudioIndex, Math.Abs(audioDeleteTheseRows));
            }
        }
        else
        {
            deleteTheseRowsBegScoreIndex = -1;
            deleteTheseRowsBegAudioIndex = -1;
        }
    }

    /// <summary>
    /// Takes the half-beat times from a cached file in the debug folder when exactly one match
    /// exists, and otherwise from the meter tracker. The tracker is created here and handed out so
    /// callers can read its measure times.
    /// </summary>
    private static float[] ExtractHalfBeatTimes(float[] chroma, Onsets.Result resultOnsetDetection, int sampleFreq, Drasaren.MeterTracker.MeterTracker.PriorData priorDist, out Drasaren.MeterTracker.MeterTracker meterTracker, string DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO = null)
    {
        meterTracker = new Drasaren.MeterTracker.MeterTracker(sampleFreq);
        float[] halfBeatTimes = null;
        if (DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO != null)
        {
           string[] fileNames = null;
            try
            {
                // Searches for the file by name; a missing folder falls through to tracking.
                fileNames = System.IO.Directory.GetFiles(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO, "audioHalfBeatTimes.txt");
            }catch(System.IO.DirectoryNotFoundException)
            {
                Debug.Log("Beat file not found... tracking beat now");
            }

            if (fileNames != null && fileNames.Length == 1)
            {
                CSVFileReaderAndWriter cvsReader = new CSVFileReaderAndWriter();
                // The first read only counts lines, because the array is still null; that count
                // sizes the array the second read fills. The folder string is joined to the file
                // name without a separator, so it must end with one.
                int numberOfLines = cvsReader.readCSVFileToArray(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO + "audioHalfBeatTimes.txt", halfBeatTimes, true);
                halfBeatTimes = new float[numberOfLines];
                numberOfLines = cvsReader.readCSVFileToArray(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO + "audioHalfBeatTimes.txt", halfBeatTimes, false);
            }
        }

        // The tracker always runs so its measure times are filled. Its half-beat times are used
        // only when no cached file was loaded.
        float[] trackedHalfBeatTimes = meterTracker.ExtractStabilizedHalfBeatTimes(chroma, resultOnsetDetection, priorDist, 2f, 3f, 3f, false);
        if (halfBeatTimes == null)
        {
            halfBeatTimes = trackedHalfBeatTimes;
        }
        return halfBeatTimes;
    }

    /// <summary>
    /// Builds a list of tempo segments: the score's starting tempo at rolled-out position 0, then
    /// one entry per rolled-out measure that has tempo changes. Positions are rolled-out indices,
    /// so a measure that appears twice adds its change twice. If position 0 itself has a change,
    /// two entries share position 0 and the first covers no measures. Returns the starting tempo.
    /// </summary>
    private static float CollectTempoChanges(IScore score, int[] rolledOutMeasurePerMeasureIndices, List<float> tempiInQuarterNotes, List<int> tempiChangePositions)
    {
        var tempo = score.Tempo;
        tempiInQuarterNotes.Clear();
        tempiChangePositions.Clear();
        tempiInQuarterNotes.Add(tempo);
        tempiChangePositions.Add(0);
        var tempiChanges = new List<float>();
        for (int p = 0; p < rolledOutMeasurePerMeasureIndices.Length; ++p)
        {
            int measureIndex = rolledOutMeasurePerMeasureIndices[p];

            tempiChanges.Clear();
            score.GetTempoChangesInMeasure(measureIndex, tempiChanges);
            if (tempiChanges.Count > 0)
            {
                // Only the last change in a measure is kept, so several changes within one measure
                // collapse into one value.
                tempiInQuarterNotes.Add(tempiChanges[tempiChanges.Count - 1]);
                tempiChangePositions.Add(p);
            }
        }
        for (int i = 0; i < tempiInQuarterNotes.Count; ++i)
        {
            Debug.Log("tempoValue " + i + ": " + tempiInQuarterNotes[i] + " in measure " + tempiChangePositions[i] + " / " + rolledOutMeasurePerMeasureIndices.Length);
        }
        return tempo;
    }

    /// <summary>
    /// For each tempo entry, sums the quarter notes from its position up to the next entry (or the
    /// end), truncating each measure's count to an integer. That sum is converted to seconds at the
    /// entry's tempo and used as the entry's weight. For example, 8 measures of 4 quarter notes at
    /// 120 give 32 * 60 / 120 = 16 seconds. The tempi, not the periods, are the values being
    /// clustered.
    /// </summary>
    private static void KMeansCusteringForScoreTempo(int numOfClustersRequested, IScore score, int[] rolledOutMeasurePerMeasureIndices, out float[] tempoClusterCentroids, out float[] tempoClusterWeights)
    {
        List<float> tempiInQuarterNotes = new List<float>();
        List<int> tempiChangePositions = new List<int>();
        CollectTempoChanges(score, rolledOutMeasurePerMeasureIndices, tempiInQuarterNotes, tempiChangePositions);
        List<float> beatPeriodsInTempChanges = new List<float>();
        IEnumerable<ITimeSignature> timeSignatures = score.Measures();
        List<ITimeSignature> timeSignaturesList = timeSignatures.ToList();
        for (int i = 0; i < tempiInQuarterNotes.Count; ++i)
        {
            // Each tempo lasts until the next change position; the last one runs to the end of the
            // rolled-out sequence.
            var endOfTempoChange = i < tempiInQuarterNotes.Count - 1 ? tempiChangePositions[i + 1] : rolledOutMeasurePerMeasureIndices.Length;
            int quarterNotesSum = 0;
            for (int j = tempiChangePositions[i]; j < endOfTempoChange; ++j)
            {
                int measureIndex = rolledOutMeasurePerMeasureIndices[j];
                // score.Measures() is indexed by the score measure index, not by the rolled-out
                // position.
                quarterNotesSum += (int)timeSignaturesList[measureIndex].MeasureDurationInQuarterNotes();
            }

            // Adding sqrtEpsilon gives a zero-length span, such as two entries at one position, a
            // tiny weight instead of exactly zero.
            beatPeriodsInTempChanges.Add(((quarterNotesSum + MathConstants.sqrtEpsilon) * 60f) / tempiInQuarterNotes[i]);
        }
        const int maxIter = 100;
        const int numInits = 30;

        tempoClusterCentroids = KMeansCusteringForScalarArray(tempiInQuarterNotes, beatPeriodsInTempChanges, numOfClustersRequested, maxIter, numInits, out tempoClusterWeights);
    }

    /// <summary>
    /// Weighted one-dimensional k-means with numInits random restarts. Each restart seeds distinct
    /// centroids, then alternates assignment with weighted-mean updates until no point moves or
    /// maxIter rounds pass. The centroids with the lowest weighted squared error are kept. A final
    /// extra pass reloads them, assigns the points once and drops empty clusters. Returns null,
    /// with null weights, when data is null, empty or longer than weights.
    /// </summary>
    private static float[] KMeansCusteringForScalarArray(List<float> data, List<float> weights, int numOfClustersUsed, int maxIter, int numInits, out float[] clusterWeights)
    {
        if (data == null || data.Count == 0 || data.Count > weights.Count)
        {
            Debug.LogWarning("KMeansCusteringForScalarArray: invalid  data, returning null");
            clusterWeights = null;
            return null;
        }

        // More clusters than points would leave clusters without members; for example, 10
        // requested for 3 tempi runs with 3.
        if (numOfClustersUsed > data.Count)
        {
            numOfClustersUsed = data.Count;
        }

        var centroids = new float[numOfClustersUsed];
        clusterWeights = new float[numOfClustersUsed];
        int[] numOccurencesInCluster = new int[numOfClustersUsed];
        // Cluster of each data point; -1 means unassigned, so the first round always registers
        // movement.
        int[] cluserIndicesForDataPositions = new int[data.Count];
        for (int i = 0; i < data.Count; ++i)
        {
            cluserIndicesForDataPositions[i] = -1;
        }
        float minAverageDistance = -1;
        var minCentroids = new float[numOfClustersUsed];
        var minClusterWeights = new float[numOfClustersUsed];
        // Unseeded, so restarts can differ from run to run, and so can the centroids chosen when
        // errors tie.
        System.Random random = new System.Random();

        // Runs numInits + 1 times. The last run (i == numInits) does no seeding and instead loads
        // the best centroids found.
        for (int i = 0; i <= numInits; ++i)
        {
            if (i == numInits)
            {
                for (int j = 0; j < numOfClustersUsed; ++j)
                {
                    centroids[j] = minCentroids[j];
                    clusterWeights[j] = minClusterWeights[j];
                }
            }
            else
            {
                for (int p = 0; p < numOfClustersUsed; ++p) 
                {
                    // Tries data.Count random picks, then each data index in turn, and takes the
                    // first value not within sqrtEpsilon of an earlier centroid. If every value
                    // duplicates an earlier centroid, centroid p keeps its previous value.
                    for (int p2 = 0; p2 < 2 * data.Count; ++p2)
                    {
                        int choice;
                        if (p2 < data.Count)
                        {
                            choice = random.Next(0, data.Count);  //randomness
                        }
                        else
                        {
                            // This second half makes sure every data value is tried once before
                            // the search for cluster p gives up.
                            choice = p2 - data.Count;           //make sure one has not skipped any value
                        }
                        bool distanceToChosenCentroidsIsZero = false;
                        for (int j = 0; j < p; ++j)
                        {
                            if (Math.Abs(centroids[j] - data[choice]) <= MathConstants.sqrtEpsilon)
                            {
                                distanceToChosenCentroidsIsZero = true;
                            }
                        }
                        if (!distanceToChosenCentroidsIsZero)
                        {
                            centroids[p] = data[choice];
                            cluserIndicesForDataPositions[choice] = p;
                            numOccurencesInCluster[p]++;
                            break;
                        }
                    }
                }
            }
            bool thereIsStillMovement = true;
            float averageDistance = 0;
            // j counts update rounds. The loop also ends as soon as a round changes no assignment.
            for (int j = 0; j < maxIter && thereIsStillMovement; ++j)
            {
                for (int k = 0; k < numOfClustersUsed; ++k)
                {
                    numOccurencesInCluster[k] = 0;
                }

                thereIsStillMovement = false;
                averageDistance = 0;
                for (int dataPos = 0; dataPos < data.Count; ++dataPos)
                {
                    float minDist = 0;
                    int minDistIndex = -1;
                    for (int closestClusterCandidate = 0; closestClusterCandidate < numOfClustersUsed; ++closestClusterCandidate)
                    {
                        float currentDifference = data[dataPos] - centroids[closestClusterCandidate];
                        currentDifference *= currentDifference;
                        // Uses squared distance. On a tie the lower cluster index wins, because
                        // the comparison is strict.
                        if (minDist > currentDifference || minDistIndex == -1)
                        {
                            minDist = currentDifference;
                            minDistIndex = closestClusterCandidate;
                        }
                    }
                    // Weighted squared error of this round; this is the quantity compared across
                    // restarts.
                    averageDistance += minDist * weights[dataPos];
                    if (cluserIndicesForDataPositions[dataPos] != minDistIndex)
                    {
                        thereIsStillMovement = true;
                    }
                    cluserIndicesForDataPositions[dataPos] = minDistIndex;
                    numOccurencesInCluster[minDistIndex]++;
                }

                for (int k = 0; k < numOfClustersUsed; ++k)
                {
                    // An empty cluster takes the point farthest from its own centroid, chosen only
                    // from clusters with more than one member so that no other cluster is emptied.
                    // For example, points 100, 104 and 140 in a cluster centred at 115 would give
                    // up 140.
                    if (numOccurencesInCluster[k] == 0)
                    {
                        float maxRemovableDistance = -1;
                        int maxRemovableDistanceCluster = -1;
                        int maxRemovableDistanceClusterIndex = -1;
                        for (int d = 0; d < data.Count; ++d)
                        {
                            int occupantOfClusterWithEmptySlotIndex = cluserIndicesForDataPositions[d];
                            if (maxRemovableDistance < Mathf.Abs(centroids[occupantOfClusterWithEmptySlotIndex] - data[d]) && numOccurencesInCluster[occupantOfClusterWithEmptySlotIndex] > 1)
                            {
                                maxRemovableDistance = Mathf.Abs(centroids[occupantOfClusterWithEmptySlotIndex] - data[d]);
                                maxRemovableDistanceCluster = occupantOfClusterWithEmptySlotIndex;
                                maxRemovableDistanceClusterIndex = d;
                            }
                        }
                        // Nothing moves when the farthest point lies within sqrtEpsilon of its
                        // centroid, and the cluster stays empty.
                        if ((maxRemovableDistance > MathConstants.sqrtEpsilon) && maxRemovableDistanceCluster >= 0) //we can migrate an entry from the fullest cluster into the empty slot to make both clusters non-empty
                        {
                            numOccurencesInCluster[maxRemovableDistanceCluster]--;
                            numOccurencesInCluster[k]++;
                            cluserIndicesForDataPositions[maxRemovableDistanceClusterIndex] = k;
                            thereIsStillMovement = true;
                        }
                    }
                }

                // && binds tighter than ||. Convergence needs at least one completed update round
                // (j > 0), while the final pass stops after its single assignment so the loaded
                // best centroids are not recomputed.
                if (!thereIsStillMovement && j > 0 || i == numInits) //no move -> converged or max number of iteratinos reached on final iteration -> settle in
                {
                    break;
                }

                //recalculate centroids
                for (int k = 0; k < numOfClustersUsed; ++k)
                {
                    centroids[k] = 0f;
                    clusterWeights[k] = 0f;
                }
                // Computes a weighted mean per cluster; for example, 120 with weight 10 and 100
                // with weight 30 give (1200 + 3000) / 40 = 105. clusterWeights ends up holding
                // each cluster's total weight.
                for (int d = 0; d < data.Count; ++d)
                {
                    int clusterIndex = cluserIndicesForDataPositions[d];
                    centroids[clusterIndex] += data[d] * weights[d];
                    clusterWeights[clusterIndex] += weights[d];
                }
                for (int k = 0; k < numOfClustersUsed; ++k)
                {
                    if (numOccurencesInCluster[k] > 0)
                    {
                        centroids[k] /= (clusterWeights[k] + MathConstants.sqrtEpsilon);
                    }
                    else
                    {
                        // An empty cluster is parked at 1 / sqrtEpsilon, far above any tempo, so
                        // it attracts no points in the next round unless the empty-cluster step
                        // fills it.
                        centroids[k] = 1 / MathConstants.sqrtEpsilon;
                    }
                }
            }
            // averageDistance comes from the last assignment round and is measured against the
            // centroids used for that assignment.
            if (minAverageDistance > averageDistance || minAverageDistance < 0)
            {
                minAverageDistance = averageDistance;
                for (int k = 0; k < numOfClustersUsed; ++k)
                {
                    minCentroids[k] = centroids[k];
                    minClusterWeights[k] = clusterWeights[k];
                }
            }
        }

        // numOccurencesInCluster reflects the final pass's assignment against the best centroids.
        int validClusterCount = 0;
        for (int k = 0; k < numOfClustersUsed; ++k)
        {
            if (numOccurencesInCluster[k] > 0)
            {
                validClusterCount++;
            }
        }
        // Removes the empty clusters while keeping the remaining ones in order, so callers may
        // receive fewer than numOfClustersUsed entries.
        if (validClusterCount != numOfClustersUsed)
        {
            var tempVals = new float[validClusterCount];
            var tempWeights = new float[validClusterCount];
            int tempValIndex = 0;
            for (int k = 0; k < numOfClustersUsed; ++k)
            {
                if (numOccurencesInCluster[k] > 0)
                {
                    tempVals[tempValIndex] = centroids[k];
                    tempWeights[tempValIndex] = clusterWeights[k];
                    tempValIndex++;
                }
            }
            centroids = tempVals;
            clusterWeights = tempWeights;
        }

        return centroids;
    }

    /// <summary>
    /// Flattens the segments into one measure sequence in audio-time order. Pass 0 only counts
    /// entries to size the arrays; pass 1 fills them. Each segment adds its rolled-out measure
    /// indices, per-measure audio times and confidence. A gap of more than 0.5 seconds before the
    /// next segment or the audio end gets filler entries with index -1 and confidence 0. Segment
    /// start indices are rewritten, and the list is replaced by the time-sorted one.
    /// </summary>
    private static void ReArrangeMeasuresToAvoidJumpsBackInTime(ref int[] scoreMeasureIndices, ref float[] scoreMeasureTimesInAudioSeconds, ref float[] confidences, ref List<AlignedSegment> estSegments, float totalAudioLenghTime)
    {
        // Set to null first, so an early return leaves no old times behind.
        scoreMeasureTimesInAudioSeconds = null;
        if(estSegments == null || estSegments.Count == 0)
        {
            return;
        }
        // The filler sizing below divides by the gap between a segment's last two measure times,
        // which needs at least two measures.
        if(estSegments [0].lengthMeasures<2 || estSegments [estSegments.Count-1].lengthMeasures<2)
        {
            Debug.LogError("ReArrangeMeasuresToAvoidJumpsBackInTime: estSegments [0].lengthMeasures < 2 || estSegments [estSegments.Count-1].lengthMeasures < 2");
            return;
        }
        var estSegmentsByTime = SortSortedSegments(estSegments, SortOrderOfAlignedSegments.ascendingAudioTime);
        int[] rearrangedScoreMeasures = null;
        for (int pass = 0; pass < 2; ++pass)
        {
            int measureIndex = 0;
            for (int p2 = 0; p2 < estSegmentsByTime.Count; ++p2)
            {
                AlignedSegment estSegmentByTime = estSegmentsByTime[p2];
                int analysedResultSegmentBegRolledOutMeasureIndex = measureIndex;
                for (int measureIndexInSegment = 0; measureIndexInSegment < estSegmentByTime.lengthMeasures; ++measureIndexInSegment)
                {
                    if (pass == 1)
                    {
                        // Reads the original rolled-out index array, which is replaced only after
                        // both passes.
                        rearrangedScoreMeasures[measureIndex] = scoreMeasureIndices[estSegmentByTime.scoreBegRolledOutMeasureIndex + measureIndexInSegment];
                        scoreMeasureTimesInAudioSeconds[measureIndex] = estSegmentByTime.scoreRolledOutMeasureTimesInAudioSec[measureIndexInSegment];
                        confidences[measureIndex] = estSegmentByTime.confidence;
                    }
                    measureIndex += 1;
                }
                if (pass == 1)
                {
                    // Written only in pass 1, so pass 0 leaves the segments unchanged.
                    estSegmentByTime.scoreBegRolledOutMeasureIndex = analysedResultSegmentBegRolledOutMeasureIndex;
                }
                float endTime = estSegmentByTime.audioBegSeconds + estSegmentByTime.lengthAudioSeconds;
                float begTime = p2 == estSegmentsByTime.Count - 1 ? totalAudioLenghTime : estSegmentsByTime[p2 + 1].audioBegSeconds;
                if (begTime - endTime > 0.5f)
                {
                    float[] rolledOutTimes = estSegmentByTime.scoreRolledOutMeasureTimesInAudioSec;
                    // The number of fillers is the gap divided by the segment's last measure
                    // duration, rounded; for example, a 6-second gap after a 2-second measure
                    // gives 3.
                    var measureCount = (int)Mathf.RoundToInt((begTime - endTime) / (rolledOutTimes[rolledOutTimes.Length - 1] - rolledOutTimes[rolledOutTimes.Length - 2]));
                    measureCount = Math.Max(1, measureCount);
                    for (int m = 0; m < measureCount; ++m)
                    {
                        if (pass == 1)
                        {
                            rearrangedScoreMeasures[measureIndex] = -1;
                            // Spreads the fillers evenly from endTime; with 3 fillers over 6
                            // seconds they start at endTime, endTime + 2 and endTime + 4.
                            scoreMeasureTimesInAudioSeconds[measureIndex] = endTime + (float)m / measureCount * (begTime - endTime);
                            confidences[measureIndex] = 0;
                        }
                        measureIndex += 1;
                    }
                }
            }
            if (pass == 0)
            {
                // Allocated from the pass 0 count, so pass 1 writes exactly measureIndex entries.
                rearrangedScoreMeasures = new int[measureIndex];
                scoreMeasureTimesInAudioSeconds = new float[measureIndex];
                confidences = new float[measureIndex];
            }
        }
        scoreMeasureIndices = rearrangedScoreMeasures;
        estSegments = estSegmentsByTime;
    }


  

    /// <summary>
    /// Despite the name, this returns true when the path is an existing file or lists exactly one
    /// file. Callers pass a file path.
    /// </summary>
    private static bool DirectoryExists(string debugInfoFolder)
    {
        // A plain file path is matched here; the directory listing below only matters when the
        // path names a folder.
        if (System.IO.File.Exists(debugInfoFolder))
        {
            return true;
        }
        string[] fileNames = null;
        try
        {
            fileNames = System.IO.Directory.GetFiles(debugInfoFolder);
        }
        catch (System.IO.DirectoryNotFoundException)
        {//do nothing

        }
        if (fileNames != null && fileNames.Length == 1)
        {
            return true;
        }
        else
        {
            return false;
        }

    }


    /// <summary>
    /// Writes the audio half-beat times, the score measure starts and the similarity matrix as
    /// comma-terminated text into the debug folder. The half-beat file is the one
    /// ExtractHalfBeatTimes reads back on later runs. Nothing is written when the folder is null.
    /// </summary>
    private static void DEBUG_SAVE_AVECTORS_TO_FILE(string DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO, float[] audioMetaDataHalfBeatTimes, int[] scoreMetaDataRoMeasureBegsInHalfBeats, float[,] alignmentMatrix, float[][] scoreMetaDataChromaForRoHalfBeats, float[][] audioMetaDataChromaForHalfBeats)
    {
        if (DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO != null)
        {

                // Each debug file is written only if it does not exist yet. An existing one (or a
                // directory of that name holding exactly one file) is left as it is.
                if (!DirectoryExists(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO + "audioHalfBeatTimes.txt"))
            {
                System.IO.TextWriter tw = new System.IO.StreamWriter(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO + "audioHalfBeatTimes.txt");
                for (int l = 0; l < audioMetaDataHalfBeatTimes.Length; ++l)
                {
                    tw.WriteLine(audioMetaDataHalfBeatTimes[l] + ",");
                }
                tw.Close();
            }
            if (!DirectoryExists(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO + "scoreMeasureBegsInHalfBeats.txt"))
            {
                System.IO.TextWriter tw = new System.IO.StreamWriter(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO + "scoreMeasureBegsInHalfBeats.txt");
                for (int l = 0; l < scoreMetaDataRoMeasureBegsInHalfBeats.Length; ++l)
                {
                    tw.WriteLine(scoreMetaDataRoMeasureBegsInHalfBeats[l] + ",");
                }
                tw.Close();
            }
            if (!DirectoryExists(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO + "similarityMatrix.txt"))
            {
                System.IO.TextWriter tw = new System.IO.StreamWriter(DEBUG_INFORMATION_ABOUT_THE_FOLDER_TO_BE_WRITTEN_INTO + "similarityMatrix.txt");
                for (int l = 0; l <alignmentMatrix.GetLength(0); ++l)
                {
                    string line = string.Empty;
                    for (int l2= 0; l2 < alignmentMatrix.GetLength(1); ++l2)
                    {
                        // One matrix row per line, so the file has one line per score half-beat
                        // and one value per audio half-beat.
                        line += alignmentMatrix[l,l2]+",";
                   }
                    tw.WriteLine(line);
                }
                tw.Close();
            }
        }
    }

    /// <summary>
    /// activeChromaBegIndex is the number of silent rows at the start, and activeChromaEndIndex is
    /// the number of silent rows at the end, not an index. For example, 100 rows with 4 leading and
    /// 6 trailing silent rows give 4 and 6. An all-silent input gives the row count for both.
    /// </summary>
    private static void GetActiveChromaRange(out int activeChromaBegIndex, out int activeChromaEndIndex, float[][] chromaForRoHalfBeats)
    {
        int begIndex = 0;
        for(; begIndex < chromaForRoHalfBeats.Length && ChromaIsNull(chromaForRoHalfBeats[begIndex]); ++begIndex) {}
        activeChromaBegIndex = begIndex;
        begIndex = chromaForRoHalfBeats.Length - 1;
        activeChromaEndIndex = 0;
        for (; begIndex >= 0 && ChromaIsNull(chromaForRoHalfBeats[begIndex]); --begIndex, ++activeChromaEndIndex) {}
    }

    /// <summary>
    /// True when every bin is within sqrtEpsilon of zero; an empty vector counts as silent.
    /// </summary>
    private static bool ChromaIsNull(float[] chroma)
    {
         for(int i = 0; i < chroma.Length; ++i )
        {
            if (Math.Abs(chroma[i]) > MathConstants.sqrtEpsilon)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Tests each candidate diagonal start (row sndIndices[k], column sndLengths[k]) by extracting
    /// its path and its longest stretch above matchingThreshold, then scores that stretch with
    /// GetGoodnessOfSegment. With more than one candidate, an extra step reruns the best-scoring
    /// one so the outputs describe it. If no candidate yields a segment, the threshold is relaxed
    /// and the whole round repeats.
    /// </summary>
    private static void FindAndSortOptimalDiagPathSegments(out DiagSegment d0, out int d0IndexShift_WhereDiagIsFound, out float[] d0DiagPath, out float[] d0SmoothDiagPath, out int[] path, out float matchingThreshold ,float[,] matrix, int[] sndIndices, int[] sndLengths, int diagWidthInBlocks, int blockSzInMeasures, int minSamplesBelowThreshold, int minSamplesAboveThreshold,
        List<AlignedSegment> firstSortedSegmentsInTime)  //progressively ease the threshold until we find a segment
    {
        d0IndexShift_WhereDiagIsFound = 0;
        d0SmoothDiagPath = null;
        d0DiagPath = null;
        path = null;
        d0 = null;
        // sz is the number of candidates. With CANDIDATEDIAGONALSTOSEARCH at 1 there is a single
        // candidate and the extra step is skipped.
        int sz = sndIndices.Length;
        var scoreValsForIndexShifts = new float[sz];
        matchingThreshold = 0.84f;
		// The thresholds tried are 0.84, 0.816, 0.7884, 0.7567 and 0.7202. The next value, about
		// 0.678, fails this test, and the loop ends with d0 null.
		while (d0 == null && 1 - matchingThreshold < 0.32f)
        {
			for (int k = 0; k <= sz ; ++k)
            {
                int measureIndex2;
                int measureIndex3;
                if (k < sz)
                {
                    measureIndex2 = sndIndices [k];
                    measureIndex3 = sndLengths [k];
                }  
                else
                {
                    if (sz == 1) //we getting the best alignment - if we have only one possibility we already have that then... so skip this
                    {
                        // Since k == sz is the last step, continue ends the loop here, leaving the
                        // outputs from candidate 0.
                        continue;
                    }
                    //find best alignement - the one with the highest score -  see in which of the cases d0IndexShift_WhereDiagIsFound we got the highest value 
                    float bestVal = scoreValsForIndexShifts[0];
                    int argmaxIndex = 0;
				    for(int i=1; i < sz; ++i)
                    {
                        if(bestVal < scoreValsForIndexShifts[i])
                        {
                            bestVal = scoreValsForIndexShifts[i];
                            argmaxIndex = i;
                        }
                    }
					measureIndex2 = sndIndices [argmaxIndex];
					measureIndex3 = sndLengths [argmaxIndex];
                }

                // Row minus column of the start point: positive for a start on the first column,
                // negative for a start on the first row.
                d0IndexShift_WhereDiagIsFound = measureIndex2 - measureIndex3;
                
                d0DiagPath = null;
                d0SmoothDiagPath = null;
                path = null;
                //IMPORTANCE OF NORMALIZATION OF MATRIX: WE JUST WANT TO KNOW WHERE THE STRONG PATCH OF THE DIAGONAL BEGINS AND WHERE IT ENDS
                ProcessMatrixAndExtractDiagPath(matrix, measureIndex2, measureIndex3, diagWidthInBlocks, blockSzInMeasures, ref d0DiagPath, ref d0SmoothDiagPath, ref path);

                d0 = FindDiagSegment(d0SmoothDiagPath, minSamplesBelowThreshold, minSamplesAboveThreshold, matchingThreshold);
                if (k < sz)
                {
                    if (d0 == null)
                    {
                        scoreValsForIndexShifts[k] = -1f * matrix.GetLength(0) * matrix.GetLength(1); //very bad value for scoreval
                    }
                    else
                    {
                        scoreValsForIndexShifts[k] =  GetGoodnessOfSegment(d0, d0DiagPath, d0IndexShift_WhereDiagIsFound, firstSortedSegmentsInTime);
                        if (sz > 1)
                        {
                            Debug.Log("...diagRow " + measureIndex2 + " diagCol " + measureIndex3 + " goodness " + scoreValsForIndexShifts[k]);
                        }
                    }
                }
            }

		    if (d0 == null)
            {
				// Widens the distance from 1 by 15 percent; for example, 0.84 becomes 0.816.
				matchingThreshold = 1 - 1.15f*(1 -matchingThreshold);
            }
        }
    }

    /// <summary>
    /// Snaps the found segment to measure boundaries. Score measure starts are shifted into path
    /// positions. The begin measure advances past starts before the segment while a full frame
    /// still fits, then keeps advancing while the smoothed match rises. The end measure steps back
    /// from Length - 4 until its frame fits the path and starts before the segment end, then keeps
    /// stepping back while the match rises. In circular mode only the path bounds are used.
    /// </summary>
    private static void CalContainingMeasureLimitsOfBestSegment(out int best_r0BegMeasurePos, out int best_r0EndMeasurePos, out int[] bestD0BeginningsModified, DiagSegment d0, int d0IndexShift_WhereDiagIsFound, bool circular, int[] scoreMeasureBeginnings, int d0SzInBlocks, float[] d0DiagPath, float[] d0SmoothPath)
    {
        bestD0BeginningsModified = new int[scoreMeasureBeginnings.Length];
        int d0IndexShift_WhereDiagIsFoundNonNeg;
        if (d0IndexShift_WhereDiagIsFound > 0)
        {
            d0IndexShift_WhereDiagIsFoundNonNeg = d0IndexShift_WhereDiagIsFound;
        }
        else
        {
            d0IndexShift_WhereDiagIsFoundNonNeg = 0;
        }
        for (int i = 0; i < scoreMeasureBeginnings.Length; ++i)
        {
            // For example, a shift of 16 turns starts 0, 8, 16, 24 into -16, -8, 0, 8. A negative
            // shift (a start on the first row) leaves the positions unchanged, because the path
            // already begins at score row 0.
            bestD0BeginningsModified [i] = scoreMeasureBeginnings [i] - d0IndexShift_WhereDiagIsFoundNonNeg;
        }
        //first point only 
        best_r0BegMeasurePos = 0;
        // A move to a neighbouring measure requires a strict rise of more than 1e-6.
        float minVal = (float)0.000001;
        if (circular)
        {
            // In circular mode, measures whose start lies before the beginning of the path are
            // skipped.
            while (bestD0BeginningsModified [best_r0BegMeasurePos] < 0)
            {
                best_r0BegMeasurePos = best_r0BegMeasurePos + 1;
            }
        }
        else
        {
            while (best_r0BegMeasurePos + 1 < bestD0BeginningsModified.Length &&
            bestD0BeginningsModified [best_r0BegMeasurePos] < d0.beg &&
                bestD0BeginningsModified [best_r0BegMeasurePos + 1] + d0SzInBlocks <= d0DiagPath.Length
            )
            {
                best_r0BegMeasurePos = best_r0BegMeasurePos + 1;
            }

            while (best_r0BegMeasurePos + 1 < bestD0BeginningsModified.Length &&
            bestD0BeginningsModified [best_r0BegMeasurePos + 1] < d0DiagPath.Length &&
            (minVal + d0SmoothPath [bestD0BeginningsModified [best_r0BegMeasurePos]] < d0SmoothPath [bestD0BeginningsModified [best_r0BegMeasurePos + 1]] &&
                bestD0BeginningsModified [best_r0BegMeasurePos + 1] - d0.beg < d0SzInBlocks)
            )
            {
                best_r0BegMeasurePos = best_r0BegMeasurePos + 1;
            }
        }
        //now the same for the last point
        best_r0EndMeasurePos = bestD0BeginningsModified.Length - 4;
        if (circular)
        {
            while (best_r0EndMeasurePos > 0 &&
            bestD0BeginningsModified [best_r0EndMeasurePos] + d0SzInBlocks > d0DiagPath.Length)
            {
                best_r0EndMeasurePos = best_r0EndMeasurePos - 1;
            }
        }
        else
        {
            while (best_r0EndMeasurePos > 0 &&
            (bestD0BeginningsModified [best_r0EndMeasurePos] > d0.end ||
                bestD0BeginningsModified [best_r0EndMeasurePos] + d0SzInBlocks > d0DiagPath.Length)
            )
            {
                best_r0EndMeasurePos = best_r0EndMeasurePos - 1;
            }
			
            while (best_r0EndMeasurePos > 0 &&
            bestD0BeginningsModified [best_r0EndMeasurePos - 1] >= 0 &&
            (minVal + d0SmoothPath [bestD0BeginningsModified [best_r0EndMeasurePos]] < d0SmoothPath [bestD0BeginningsModified [best_r0EndMeasurePos - 1]] &&
                d0.end - bestD0BeginningsModified [best_r0EndMeasurePos - 1] < d0SzInBlocks))
            {
                best_r0EndMeasurePos = best_r0EndMeasurePos - 1;
            }
        }
    }

    /// <summary>
    /// Removes deleteTheseRows rows starting at ind2 by copying later rows' values down into the
    /// existing row arrays, then truncating. Rows are copied element by element, so each moved row
    /// must be no longer than its target. For example, with 10 rows, ind2 3 and count 2, rows 5 to
    /// 9 move to 3 to 7 and the length becomes 8.
    /// </summary>
    private static void DeleteMeasureLinesInAz(ref float[][] a, int ind2, int deleteTheseRows)
    {
        for (int i = ind2 + deleteTheseRows; i < a.Length; ++i)
        {
            for (int p = 0; p < a[i].Length; ++p)
            {
                a [i - deleteTheseRows] [p] = a [i] [p];
            }
        }
        Array.Resize(ref a, a.Length - deleteTheseRows);
    }

    /// <summary>
    /// The same removal on a flat array; for example, a, b, c, d, e with ind2 1 and count 2 gives
    /// a, d, e.
    /// </summary>
    private static void DeleteMeasureLinesInAz(ref float[] a, int ind2, int deleteTheseRows)
    {
        for (int i = ind2 + deleteTheseRows; i < a.Length; ++i)
        {
                a [i - deleteTheseRows] = a [i];
        }
        Array.Resize(ref a, a.Length - deleteTheseRows);
    }

    /// <summary>
    /// Cuts a block centred in the data, starting at round((length - count) / 2); for example, 100
    /// score rows with 20 to delete lose rows 40 to 59. The score measure tables are rebuilt so
    /// each beginning follows the previous measure's length, and measures wholly inside the cut are
    /// dropped. Audio rows are cut the same way, but only the audio chroma changes here. A side
    /// with nothing to delete keeps its start at -1.
    /// </summary>
    private static void DeleteMatrices(ref float[][] scoreChromaForRoHalfBeats, ref float[][]  audioChromaForHalfBeats, ref int[] scoreMeasureBeginnings, ref int[] scoreChromaLentghsPerMeasureInBlocks, int scoreDeleteTheseRows, int audioDeleteTheseRows, out int scoreDeleteStarts, out int audioDeleteStarts)
    {
        scoreDeleteStarts = -1;
        audioDeleteStarts = -1;
        if (scoreDeleteTheseRows > 0)
        {
            scoreDeleteStarts = (int)Mathf.RoundToInt((scoreChromaForRoHalfBeats.Length - scoreDeleteTheseRows)/2f);
            Debug.Log ("Deleting score chroma between half-beats "+scoreDeleteStarts+" - "+(scoreDeleteStarts + scoreDeleteTheseRows-1));
            DeleteMeasureLinesInAz(ref scoreChromaForRoHalfBeats, scoreDeleteStarts, scoreDeleteTheseRows);
            int j = 0;
            for (int i = 0; i < scoreMeasureBeginnings.Length; ++i)
            {
                // A measure starting before the cut stays in place and is shortened if it reaches
                // into the cut. For example, start 36 and length 8 with a cut at rows 40 to 41
                // give max(4, 6) = 6.
                if (scoreMeasureBeginnings [i] < scoreDeleteStarts)
                {
                    scoreMeasureBeginnings [j] = scoreMeasureBeginnings [i];

                    if (scoreMeasureBeginnings [i] + scoreChromaLentghsPerMeasureInBlocks [i] - 1 >= scoreDeleteStarts)  //the measure overlaps with the deletion bound
                    {
                        scoreChromaLentghsPerMeasureInBlocks [j] = Math.Max(scoreDeleteStarts - scoreMeasureBeginnings [i], scoreChromaLentghsPerMeasureInBlocks [i] - scoreDeleteTheseRows
                                                            );
                    }
                    else
                    {
                        scoreChromaLentghsPerMeasureInBlocks [j] = scoreChromaLentghsPerMeasureInBlocks [i];
                    }
                    // Consistency check: each kept measure must begin where the previous one ends.
                    // A mismatch is only logged.
                    if (j > 0 && scoreMeasureBeginnings [j] - scoreMeasureBeginnings [j - 1] != scoreChromaLentghsPerMeasureInBlocks [j - 1])
                    {
                        Debug.LogError("err1");
                    }
                    j++;
                }
                else if (scoreMeasureBeginnings [i] < scoreDeleteStarts + scoreDeleteTheseRows && scoreMeasureBeginnings [i] + scoreChromaLentghsPerMeasureInBlocks [i] - 1 >= scoreDeleteStarts + scoreDeleteTheseRows)
                {
                    // A measure starting inside the cut but ending after it keeps only its part
                    // after the cut, and begins at the cut start, where that part now lies.
                    scoreChromaLentghsPerMeasureInBlocks [j] = scoreMeasureBeginnings [i] + scoreChromaLentghsPerMeasureInBlocks [i] - (scoreDeleteStarts + scoreDeleteTheseRows);
                    scoreMeasureBeginnings [j] = scoreDeleteStarts;
                    if (j > 0 && scoreMeasureBeginnings [j] - scoreMeasureBeginnings [j - 1] != scoreChromaLentghsPerMeasureInBlocks [j - 1])
                    {
                         Debug.LogError("err2");
                    }
                        j++;
                }
                else if (scoreMeasureBeginnings [i] >= scoreDeleteStarts + scoreDeleteTheseRows)
                {
                    // A measure after the cut is shifted down by the number of deleted rows.
                    scoreMeasureBeginnings [j] = scoreMeasureBeginnings [i] - scoreDeleteTheseRows;

                    scoreChromaLentghsPerMeasureInBlocks [j] = scoreChromaLentghsPerMeasureInBlocks [i];
                    if (j > 0 && scoreMeasureBeginnings [j] - scoreMeasureBeginnings [j - 1] != scoreChromaLentghsPerMeasureInBlocks [j - 1])
                    {
                        Debug.LogError("err3");
                    }
                    j++;
                }
            }

            Array.Resize(ref scoreMeasureBeginnings, j);
            Array.Resize(ref scoreChromaLentghsPerMeasureInBlocks, j);
        }


        if (audioDeleteTheseRows > 0)
        {
            // Uses the same centring rule as the score, based on the audio row count.
            audioDeleteStarts = (int)Mathf.RoundToInt((audioChromaForHalfBeats.Length- audioDeleteTheseRows)/2f);
            Debug.Log ("Deleting audio chroma between half-beats "+audioDeleteStarts+" - "+(audioDeleteStarts + audioDeleteTheseRows-1));
            DeleteMeasureLinesInAz(ref audioChromaForHalfBeats, audioDeleteStarts, audioDeleteTheseRows);
        }
    }


    /// <summary>
    /// Returns an inclusive copy of fullArr[begin..end], or null for a null array or for any index
    /// that is out of range or reversed. For example, begin 2 and end 4 give 3 elements.
    /// </summary>
    private static float[] ExtractSubArray(float[] fullArr, int newArrayBeginIndex, int newArrayEndIndex)
    {
        if (fullArr == null)
        {
            return null;
        }
        if (newArrayEndIndex < newArrayBeginIndex || newArrayBeginIndex < 0 || newArrayEndIndex < 0 || newArrayBeginIndex >= fullArr.Length || newArrayEndIndex >= fullArr.Length)
        {
            Debug.Log("Indices illegal: " + newArrayBeginIndex + ", " + newArrayEndIndex);
            return null;
        }
        var sourceArr = new float[newArrayEndIndex - newArrayBeginIndex + 1];
        Array.Copy(fullArr, newArrayBeginIndex, sourceArr, 0, sourceArr.Length);
        return sourceArr;
    }

    //checks where there is sufficent number of different length subsegments in the cross-similarity matrix. If so, takes a predetermined number of the best matching segments.
    private static void FindRelevantSegmentsInScoreWtReferenceToAudio(float[,] matrix, bool circular, int MEASURESTOSEARCHPERITERATION, out int[] bestMatchingSegmentIndices, out int[] bestMatchingSegmentLentghs, List<AlignedSegment> firstSortedSegmentsInTime = null, int scoreActiveBegIndex = 0, int scoreActiveEndIndex = 0)
    {
        if(matrix == null)
        {
            Debug.LogError("matrix == null!");
            bestMatchingSegmentIndices = null;
            bestMatchingSegmentLentghs = null;
            return;
        }

        // One entry per diagonal, rows + columns - 1 in all. Entries 0 to rows - 1 are diagonals
        // starting on the first column, from the last row up to row 0; the rest start on the first
        // row at columns 1 onward. For example, 5 rows and 7 columns give 11 entries: entry 2
        // starts at row 2, and entry 6 at column 2.
        var cascadingGoodnessBasedOnOneMeasureShiftVal = new float[matrix.GetLength(0) + matrix.GetLength(1) - 1];
		
        int backwardShiftIndex = 0;

        //INITIAL GOODNESS CALCULATION 
        for (int backwardShiftRowIndex = matrix.GetLength(0) - 1; backwardShiftRowIndex >= 0; --backwardShiftRowIndex)
        {
            // The diagonal length is the number of rows from the start down, capped by the column
            // count.
            int shiftingTheStartingsUntilFalloff = matrix.GetLength(0) - backwardShiftRowIndex;
            if (shiftingTheStartingsUntilFalloff > matrix.GetLength(1))
            {
                shiftingTheStartingsUntilFalloff = matrix.GetLength(1);
            }
            float s = 0;
            for (int j = 0; j < shiftingTheStartingsUntilFalloff; ++j)
            {
                s += matrix [backwardShiftRowIndex + j, j];
            }
            cascadingGoodnessBasedOnOneMeasureShiftVal [backwardShiftIndex] = s;
            backwardShiftIndex++;
        }
        for (int rowIndex = 1; rowIndex < matrix.GetLength(1); ++rowIndex)
        {
            int shiftingTheColUntilFalloff = matrix.GetLength(1) - rowIndex;
            if (shiftingTheColUntilFalloff > matrix.GetLength(0))
            {
                shiftingTheColUntilFalloff = matrix.GetLength(0);
            }
            float s = 0;
            for (int j = 0; j < shiftingTheColUntilFalloff; ++j)
            {
                s += matrix [j, rowIndex + j];
            }
            cascadingGoodnessBasedOnOneMeasureShiftVal [backwardShiftIndex] = s;
            backwardShiftIndex++;
        }

        //take the max-min - so that length of the estimated section is compensated for (sections with longer lenghts usually have higher "column-crossings") 
        //THIS OF COURSE ESPECIALLY MATTERS IN THE TOP RIGHT AND TOP LEFT CORNERS

        float f0 = cascadingGoodnessBasedOnOneMeasureShiftVal [0] * BETAFORCOMPSATION; 
        // Each inner entry becomes the maximum of itself and 0.999 times each neighbour's original
        // sum, so a peak spreads slightly to its neighbours. f0 carries the unmodified previous
        // value. The first and last entries are unchanged.
        for (int j = 1; j < backwardShiftIndex - 1; ++j)
        {
            float fCurrent = cascadingGoodnessBasedOnOneMeasureShiftVal [j];
            float fNext = cascadingGoodnessBasedOnOneMeasureShiftVal [j + 1] * BETAFORCOMPSATION;
            float neighbourhoodMax = fCurrent > f0 ? fCurrent : f0;
            if (neighbourhoodMax < fNext)
            {
                neighbourhoodMax = fNext;
            }
            cascadingGoodnessBasedOnOneMeasureShiftVal [j] = neighbourhoodMax;
            f0 = fCurrent * BETAFORCOMPSATION;
        }
        // Applies in circular mode when there are at least as many active score rows as audio
        // columns. It zeroes the diagonals that start below row scoreActiveBegIndex on the first
        // column, and the last rows - 1 - scoreActiveEndIndex entries.
        if(circular && matrix.GetLength(0) - scoreActiveBegIndex - scoreActiveEndIndex >= matrix.GetLength(1)) //drive away the segments that are much larger than what is otherwise present in the score so far as we assume that no parts of the score are omitted  
        {
            for(int j=0; j < matrix.GetLength(0) -1 - scoreActiveBegIndex; ++j)
            {
                cascadingGoodnessBasedOnOneMeasureShiftVal [j] = 0;
            }
            for(int j=0; j < matrix.GetLength(0) -1 - scoreActiveEndIndex; ++j)
            {
                cascadingGoodnessBasedOnOneMeasureShiftVal [cascadingGoodnessBasedOnOneMeasureShiftVal.Length - 1 -j] = 0;
            }
        }

        //NOW GET THE MAX-MIN -normalized valued back to cascadingGoodnessBasedOnOneMeasureShiftVal
        backwardShiftIndex = 0;
        for (int falloffRowIndex = matrix.GetLength(0) - 1; falloffRowIndex >= 0; --falloffRowIndex)
        {
            int shiftingTheStartingsUntilFalloff = matrix.GetLength(0) - falloffRowIndex;
            if (shiftingTheStartingsUntilFalloff > matrix.GetLength(1))
            {
                shiftingTheStartingsUntilFalloff = matrix.GetLength(1);
            }
            // Normalises each sum by its length through AddPenalty. Row starts pass a positive
            // offset and column starts a negative one, matching the row-minus-column shift used
            // elsewhere.
            cascadingGoodnessBasedOnOneMeasureShiftVal [backwardShiftIndex] = AddPenalty(cascadingGoodnessBasedOnOneMeasureShiftVal [backwardShiftIndex], shiftingTheStartingsUntilFalloff, falloffRowIndex, firstSortedSegmentsInTime);
            backwardShiftIndex++;
        }

        for (int falloffColIndex = 1; falloffColIndex < matrix.GetLength(1); ++falloffColIndex)
        {
            int shiftingTheColsUntilFalloff = matrix.GetLength(1) - falloffColIndex;
            if (shiftingTheColsUntilFalloff > matrix.GetLength(0))
            {
                shiftingTheColsUntilFalloff = matrix.GetLength(0);
            }
            cascadingGoodnessBasedOnOneMeasureShiftVal [backwardShiftIndex] = AddPenalty(cascadingGoodnessBasedOnOneMeasureShiftVal [backwardShiftIndex], shiftingTheColsUntilFalloff, -1 * falloffColIndex, firstSortedSegmentsInTime);
            backwardShiftIndex++;
        }

        var bestSegmentIndices = new int[MEASURESTOSEARCHPERITERATION];
        bestMatchingSegmentIndices = new int[MEASURESTOSEARCHPERITERATION];
        bestMatchingSegmentLentghs = new int[MEASURESTOSEARCHPERITERATION];
        // Picks MEASURESTOSEARCHPERITERATION entries of the goodness curve; the loop below
        // converts each entry back to its start cell.
        Drasaren.MeterTracker.MeterTracker.peakPickHeight(cascadingGoodnessBasedOnOneMeasureShiftVal, MEASURESTOSEARCHPERITERATION, bestSegmentIndices);
        for (int i = 0; i < MEASURESTOSEARCHPERITERATION; ++i)
        {
            // Entries below the row count map to a first-column start at row rows - 1 - index; the
            // others map to a first-row start. bestMatchingSegmentLentghs holds that start column,
            // or 0.
            if (bestSegmentIndices [i] < matrix.GetLength(0))
            {
                bestMatchingSegmentIndices [i] = matrix.GetLength(0) - 1 - bestSegmentIndices [i];
                bestMatchingSegmentLentghs [i] = 0;
            }
            else
            {
                bestMatchingSegmentIndices [i] = 0;
                bestMatchingSegmentLentghs [i] = bestSegmentIndices [i] - (matrix.GetLength(0) - 1);
            }
        }
    }
    /// <summary>
    /// Follows one diagonal, with GetSmoothDiagPath choosing a per-step offset of -1 (one row
    /// down), 0 or +1 (one column right). diagonalValues takes the matrix value at the offset cell.
    /// softeneddiagonalValues divides that value by the largest value within widthInMeasures rows
    /// of the same column, itself included. So 1 means locally best, and negatives become 0. For
    /// example, 0.6 against a maximum of 0.8 gives 0.75. Only starts on row 0 or column 0 are
    /// accepted.
    /// </summary>
    private static void ProcessMatrixAndExtractDiagPath(float[,] matrix, int diagonalStartX, int diagonalStartY, int widthInMeasures, int blockSzInMeasures, ref float[] diagonalValues, ref float[] softeneddiagonalValues, ref int[] path)
    {
        if (diagonalStartX != 0 && diagonalStartY != 0)
        {
            Debug.Log("To indicate the diagonal, please give start coordinates from first row or from first column.");
            return;
        }

        // The length is the shorter of the rows left below the start and the columns left to its
        // right.
        int diagLentgh = matrix.GetLength(0) - diagonalStartX;
        diagLentgh = diagLentgh > matrix.GetLength(1) - diagonalStartY ? matrix.GetLength(1) - diagonalStartY : diagLentgh;
        diagonalValues = new float[diagLentgh];
        softeneddiagonalValues = new float[diagLentgh];
        path = new int[diagLentgh];
        GetSmoothDiagPath(matrix, diagonalStartX, diagonalStartY, blockSzInMeasures, path);


        int currentXCoord = diagonalStartX;
        int currentYCoord = diagonalStartY;
        int currentValsIndex = 0;
        // Steps down the diagonal one row and one column at a time; the path offset only changes
        // which value is read.
        while (currentXCoord < matrix.GetLength(0) && currentYCoord < matrix.GetLength(1)) 
        {
            switch (path [currentValsIndex]) {
            case 0:
                diagonalValues [currentValsIndex] = matrix [currentXCoord, currentYCoord];
                break;
            case -1:
                diagonalValues [currentValsIndex] = matrix [currentXCoord + 1, currentYCoord];
                break;
            case 1:
                diagonalValues [currentValsIndex] = matrix [currentXCoord, currentYCoord + 1];
                break;
            }

            int cumulativeSumRange_startIndex = currentXCoord - widthInMeasures;
            cumulativeSumRange_startIndex = cumulativeSumRange_startIndex < 0 ? 0 : cumulativeSumRange_startIndex;
            int cumulativeSumRange_endIndex = currentXCoord + widthInMeasures;
            cumulativeSumRange_endIndex = cumulativeSumRange_endIndex >= matrix.GetLength(0) ? matrix.GetLength(0) - 1 : cumulativeSumRange_endIndex;
            float maxSelf = diagonalValues [currentValsIndex];
            for (int a = cumulativeSumRange_startIndex; a <= cumulativeSumRange_endIndex; ++a)
            {
                if(maxSelf < matrix[a, currentYCoord])
                {
                    maxSelf = matrix[a, currentYCoord];
                }
            }
            if (diagonalValues [currentValsIndex] < 0)
            {
                softeneddiagonalValues [currentValsIndex] = 0;
            } else
            {
                softeneddiagonalValues [currentValsIndex] = diagonalValues [currentValsIndex] / (maxSelf + MathConstants.sqrtEpsilon);
            }
            currentXCoord++;
            currentYCoord++;
            currentValsIndex++;
        }
        if (currentValsIndex != diagonalValues.Length)
        {
            Debug.Log("diagValues length is wrong");
        }
    }
            
    /// <summary>
    /// Decay applied to neighbouring diagonal sums in
    /// FindRelevantSegmentsInScoreWtReferenceToAudio.
    /// </summary>
    private static readonly float BETAFORCOMPSATION = (float)0.999;
    /// <summary>
    /// Has no initializer, so it is 0, and AddPenalty returns right after the length scaling.
    /// </summary>
    private static readonly float DIAGONALSHIFTPRIORWEIGHT;
    /// <summary>
    /// Exponent used in AddPenalty: each sum is divided by its length raised to 0.3.
    /// </summary>
    private static readonly float GOODNESSCOEFFOFLENGTH = (float)0.3;
    /// <summary>
    /// Standard deviation, in half-beats, of the Gaussian diagonal-shift prior in AddPenalty.
    /// </summary>
    private static readonly int DIAGONALSHIFTSPREADHALFBEATS = 128;
    /// <summary>
    /// Number of candidate diagonals taken from the goodness curve per search.
    /// </summary>
    private static readonly int CANDIDATEDIAGONALSTOSEARCH = 1;

    /// <summary>
    /// Decides, for each step along the diagonal, whether the match runs one row down, straight on,
    /// or one column right. A running window of diagWindowSz points sums the three values around
    /// each diagonal point. The argmax of that sum, minus backShift, is written as the offset,
    /// lagging the newest point by ramp. Each change of offset is then moved earlier or later
    /// within frameSz if that raises the matrix sum along the path. Entries never written stay 0.
    /// </summary>
    private static void GetSmoothDiagPath(float[,] matrix, int DiagonalStartX, int DiagonalStartY, int blockSzInMeasures, int[] path)
    {
        // With blockSzInMeasures at 8 median half-beats per measure, the window is 256, frameSz
        // 128, blockSz 16 and ramp 112.
        int diagWindowSz = 32 * blockSzInMeasures;
        int frameSz = diagWindowSz / 2;
        int blockSz = 4 * blockSzInMeasures / 2;
        if (blockSz > frameSz)
        {
            Debug.LogError("Do not set blockSzInMeasures > diagPathAveragingSzMeasures");
        }
        int ramp = frameSz - blockSz;

        var currWind = new float[3];
        var pathWind = new float[3];
        const int backShift = 1;

        int colInd_globalMatrix = DiagonalStartX;
        int rowInd_globalMatrix = DiagonalStartY;
        int lenDiag = 0;
        for (; lenDiag < diagWindowSz && colInd_globalMatrix < matrix.GetLength(0) - 1 && rowInd_globalMatrix < matrix.GetLength(1) - 1;++colInd_globalMatrix,++ rowInd_globalMatrix, ++lenDiag)
        {
            Matrix.GetValuesAroundDiagPoint(matrix, colInd_globalMatrix, rowInd_globalMatrix, currWind, backShift);
            for (int w = 0; w < currWind.Length; ++w)
            {
                pathWind[w] += currWind[w];
            }
        }

        // On ties Array.IndexOf returns the first maximum, so offset -1 wins over 0, and 0 wins
        // over +1.
        int maxIndex = Array.IndexOf(pathWind, pathWind.Max()) - backShift;


        // Fills the first lenDiag - ramp entries with the offset of the first window. If the
        // diagonal is no longer than ramp, nothing is written.
        for (int i = ramp; i < lenDiag; ++i)
        {
            path[i - ramp] = maxIndex;
        }
        for (; lenDiag >= diagWindowSz && colInd_globalMatrix < matrix.GetLength(0) - 1 && rowInd_globalMatrix < matrix.GetLength(1) - 1;++colInd_globalMatrix,++ rowInd_globalMatrix, ++lenDiag)
        {
            // Slides the window one step: the point diagWindowSz back is subtracted and the new
            // point is added.
            Matrix.GetValuesAroundDiagPoint(matrix, colInd_globalMatrix - diagWindowSz, rowInd_globalMatrix - diagWindowSz, currWind, backShift);
            for (int w = 0; w < currWind.Length; ++w)
            {
                pathWind[w] -= currWind[w];
            }

            Matrix.GetValuesAroundDiagPoint(matrix, colInd_globalMatrix, rowInd_globalMatrix, currWind, backShift);
            for (int w = 0; w < currWind.Length; ++w)
            {
                pathWind[w] += currWind[w];
            }

            maxIndex = Array.IndexOf(pathWind, pathWind.Max()) - backShift;

            path[lenDiag - ramp] = maxIndex;
        }
        {
            int h0 = -1;


            while (true)
            {
                //go to segment of different rows
                int hTemp2 = h0 + 1;
                // Skips to the last index of the current run of equal offsets; reaching the end
                // stops the smoothing.
                for (; hTemp2 < path.Length - 1 && path [hTemp2] == path [hTemp2 + 1]; hTemp2++)
                {
                }
                if (hTemp2 >= path.Length - 1)
                {
                    break;  //break condition
                }
                int midIndex = hTemp2;
                int p0 = path [hTemp2];
                int p1 = path [hTemp2 + 1];
                
                h0 = midIndex;
                float maxImpro = 0;
            
                //BELOW  MID
                hTemp2 = midIndex;
                float minusModif = 0;
                // Walks back from the change while the earlier run continues, summing how much p1
                // would beat p0 at positions shifted back by blockSz. The best gain marks a new
                // boundary.
                for(; hTemp2 > blockSz && hTemp2 > midIndex - frameSz && (hTemp2 == midIndex || path[hTemp2]==path[hTemp2+1]); --hTemp2)
                {
                    minusModif -= Matrix.GetValueAtPath(matrix, DiagonalStartX + hTemp2 - blockSz,DiagonalStartY + hTemp2 - blockSz, p0);
                    minusModif += Matrix.GetValueAtPath(matrix, DiagonalStartX + hTemp2 - blockSz,DiagonalStartY + hTemp2 - blockSz, p1);
                    if(maxImpro < minusModif)
                    {
                        maxImpro = minusModif;
                        h0 = hTemp2-1;
                    }
                }


                //ABVOVE
                hTemp2 = midIndex + 1;
                minusModif = 0;
                // Runs the same test forward from the change: how much p0 would beat p1 over the
                // following run.
                for(; hTemp2 < path.Length - 1 && hTemp2 < midIndex + frameSz && path[hTemp2]==path[hTemp2+1]; ++hTemp2)                
                {
                    minusModif -= Matrix.GetValueAtPath(matrix,DiagonalStartX + hTemp2 - blockSz,DiagonalStartY+ hTemp2 - blockSz, p1);
                    minusModif += Matrix.GetValueAtPath(matrix,DiagonalStartX + hTemp2 - blockSz,DiagonalStartY+ hTemp2 - blockSz, p0);
                    if(maxImpro < minusModif)
                    {
                        maxImpro = minusModif;
                        h0 = hTemp2;
                    }
                }

             
                //remodifies the diagonal - the smoothened diagpath
                if (h0 < midIndex)
                {
                    // The boundary moved earlier, so the entries up to the old change take p1.
                    for (int p = h0 + 1; p <= midIndex; ++p)
                    {
                        path [p] = p1;
                    }
                }
                else if (h0 > midIndex)
                {
                    // The boundary moved later, so the entries after the old change up to h0 take
                    // p0.
                    for (int p = midIndex + 1; p <= h0; ++p)
                    {
                        path [p] = p0;
                    }
                }
             }
        }
        path [path.Length - 1] = 0;//the last value is unfcertain because of the interpolated wind
    }

    /// <summary>
    /// Splits the smoothed path into runs above and below matchingThreshold and returns the longest
    /// above-threshold segment (the first on ties), or null if there is none. A run closes a
    /// segment only once it reaches its minimum length. Shorter runs leave segmentBegIndex
    /// unchanged and are absorbed into the next segment that closes, and a segment directly
    /// following one of the same kind is merged into it.
    /// </summary>
    private static DiagSegment FindDiagSegment(float[] d0SmoothDiagPath, int minSamplesBelowThreshold, int minSamplesAboveThreshold, float matchingThreshold)
    {
        int pathLength = d0SmoothDiagPath.Length;
        var segmentsBelowThreshold = new List<DiagSegment>();
        var segmentsAboveThreshold = new List<DiagSegment>();
        bool isAboveThreshold = d0SmoothDiagPath[0] > matchingThreshold;
        int runBegIndex = 0;
        int segmentBegIndex = 0;
        // For example, with minimums of 64 above and 16 below: above for 0 to 99, below for 100 to
        // 104, then above for 105 to 199 yield one segment from 0 to 199.
        for (int i = 1; i <= pathLength; ++i)
        {
            int runLength = i - runBegIndex;
            if (!isAboveThreshold)
            {
                if (i == pathLength && i != segmentBegIndex || i < pathLength && d0SmoothDiagPath[i] > matchingThreshold)
                {
                    if (runLength >= minSamplesBelowThreshold)
                    {
                        // Merges when the previous below-threshold segment ended just before the
                        // pending start.
                        if (segmentsBelowThreshold.Count > 0 && segmentsBelowThreshold[segmentsBelowThreshold.Count - 1].end == segmentBegIndex - 1)
                        {
                            segmentsBelowThreshold[segmentsBelowThreshold.Count - 1].end = i - 1;
                        }
                        else
                        {
                            segmentsBelowThreshold.Add(new DiagSegment(segmentBegIndex, i - 1));
                        }
                        segmentBegIndex = i;
                    }
                    isAboveThreshold = true;
                    runBegIndex = i;
                }
            }
            if (isAboveThreshold)
            {
                if (i == pathLength && i != segmentBegIndex || i < pathLength && d0SmoothDiagPath[i] <= matchingThreshold)
                {
                    if (runLength >= minSamplesAboveThreshold)
                    {
                        if (segmentsAboveThreshold.Count > 0 && segmentsAboveThreshold[segmentsAboveThreshold.Count - 1].end == segmentBegIndex - 1)
                        {
                            segmentsAboveThreshold[segmentsAboveThreshold.Count - 1].end = i - 1;
                        }
                        else
                        {
                            segmentsAboveThreshold.Add(new DiagSegment(segmentBegIndex, i - 1));
                        }
                        segmentBegIndex = i;
                    }
                    isAboveThreshold = false;
                    runBegIndex = i;
                }
            }
        }

        int maxLength = 0;
        int maxLengthIndex = 0;
        for (int i = 0; i < segmentsAboveThreshold.Count; ++i)
        {
            int length = segmentsAboveThreshold[i].end - segmentsAboveThreshold[i].beg + 1;
            if (maxLength < length)
            {
                maxLength = length;
                maxLengthIndex = i;
            }
        }
        if (segmentsAboveThreshold.Count == 0)
        {
            return null;
        }
        return segmentsAboveThreshold[maxLengthIndex];
    }

    /// <summary>
    /// Sorts a copy and returns the element at Length / 2, the upper middle for even counts; for
    /// example, 6, 8, 8, 12 gives 8. The input stays unsorted, and an empty array throws.
    /// </summary>
    public static T GetMedian<T>(T[] vals)
    {
        var valuesCopy = new T[vals.Length];
        Array.Copy(vals, valuesCopy, vals.Length);
        Array.Sort(valuesCopy);
        return valuesCopy [vals.Length / 2];
    }

    /// <summary>
    /// Pairs each value with the next one and returns the differences; for example, 0, 2, 4.5 gives
    /// 2, 2.5. n values give n - 1 differences.
    /// </summary>
    private static float[] CalculateConsecutives(float[] arr)
    {
        return EnumerableExtensions.ZipWith(arr, arr.Skip(1), (x, y) => y - x).ToArray();
    }

    /// <summary>
    /// Recursive segment search. It finds the best diagonal in the matrix, trims its longest
    /// matching stretch to measure boundaries and turns it into an AlignedSegment with per-measure
    /// audio times. It then searches the audio before and after that segment in sub-matrices.
    /// firstSortedSegmentsInTime collects every segment found across the recursion and is handed to
    /// the scoring. The returned list holds this call's segment, then those from the earlier and
    /// later parts.
    /// </summary>
    private static List<AlignedSegment> FindAndSortSubsegmentsSortedbyCrossSimilarity(float[,] matrix, bool circular, int subsegmentSzInMeasures, int[] scoreMeasureBeginnings, int[] scoreChromaLentghsPerMeasureInBlocks, int sizeOfSubSegmentInMeasureBlock, float[] chromaHalfBeatTimes, List<AlignedSegment> firstSortedSegmentsInTime = null, int scoreActiveBegIndex = 0, int scoreActiveEndIndex = 0)
    {
        // All window sizes scale with the median measure length. For 8 half-beats per measure, the
        // width and frame are 32, the minimum below-threshold run is 16 and the minimum
        // above-threshold run is 64.
        int diagWidthInBlocks = 4 * sizeOfSubSegmentInMeasureBlock;
        int frameSz = 4 * sizeOfSubSegmentInMeasureBlock;
        int matchingSegmentMinLen = 2 * sizeOfSubSegmentInMeasureBlock;
        int sndMinSamplesForPeakPeakDistanceInFirstIndex2 = 8 * sizeOfSubSegmentInMeasureBlock;

        var sortedSegmentsInTime = new List<AlignedSegment>();


        for (int i = 1; i < scoreMeasureBeginnings.Length; ++i)
        {
            // Measure starts must ascend, because the boundary snapping walks them in order.
            if (scoreMeasureBeginnings [i] < scoreMeasureBeginnings [i - 1])
            {
                Debug.LogWarning("scoreMeasureBeginnings must be in ascending order");
                return sortedSegmentsInTime;
            }
        }
        int[] firstIndicesFound, firstSegmentsLengthsFound;
        FindRelevantSegmentsInScoreWtReferenceToAudio(matrix, circular, CANDIDATEDIAGONALSTOSEARCH, out firstIndicesFound, out firstSegmentsLengthsFound, firstSortedSegmentsInTime, scoreActiveBegIndex, scoreActiveEndIndex);
        DiagSegment d0;
        int d0IndexShift_WhereDiagIsFound;
        float[] d0DiagPath, d0SmoothDiagPath;
		int[] path;
        float matchingThreshold;
        FindAndSortOptimalDiagPathSegments(out d0, out d0IndexShift_WhereDiagIsFound, out d0DiagPath, out d0SmoothDiagPath, out path, out matchingThreshold , matrix, firstIndicesFound, firstSegmentsLengthsFound, diagWidthInBlocks, sizeOfSubSegmentInMeasureBlock, matchingSegmentMinLen, sndMinSamplesForPeakPeakDistanceInFirstIndex2,
            firstSortedSegmentsInTime);
        // If no segment is found at any threshold, this branch of the search ends.
        if (d0 == null)
        {
            return sortedSegmentsInTime;
        }
        int best_r0BegMeasurePos, best_r0EndMeasurePos;
        int[] bestD0BeginningsModified;
        CalContainingMeasureLimitsOfBestSegment(out best_r0BegMeasurePos, out best_r0EndMeasurePos, out bestD0BeginningsModified, d0, d0IndexShift_WhereDiagIsFound, circular, scoreMeasureBeginnings, frameSz, d0DiagPath, d0SmoothDiagPath);

        // The end measure starts a four-measure frame, so its index can be at most Length - 4.
        if(best_r0EndMeasurePos + 4 -1 >= scoreChromaLentghsPerMeasureInBlocks.Length)
        {
            best_r0EndMeasurePos = scoreChromaLentghsPerMeasureInBlocks.Length - 4;
            Debug.LogWarning ("Why?! AL3");
        }
        // A begin index after the end index means no whole-measure span fits the segment.
        if (best_r0BegMeasurePos > best_r0EndMeasurePos)
        {
            Debug.Log("Error in refining plateau boundaries, detection cancelled");
            return sortedSegmentsInTime;
        }

        // From here on, d0 is expressed in measure-aligned path positions.
        d0.beg = bestD0BeginningsModified [best_r0BegMeasurePos];
        d0.end = bestD0BeginningsModified [best_r0EndMeasurePos] - 1;


        // The confidence uses the measure-aligned beg and end just assigned.
        float estimatedConfidence = CalculateConfidence(d0, d0SmoothDiagPath, matrix.GetLength(0));

        // A segment found only after the threshold was relaxed gets a token confidence of 1
        // percent of that threshold; for example, 0.816 gives 0.00816.
        if(matchingThreshold < 0.84f)
        {
            estimatedConfidence = 0.01f*matchingThreshold;
          } 

        // The path position plus the diagonal's start column gives the audio half-beat index. For
        // a first-column start the shift is positive and nothing is added.
        int audioBegHalfBeats = bestD0BeginningsModified [best_r0BegMeasurePos] + (-d0IndexShift_WhereDiagIsFound > 0 ? -d0IndexShift_WhereDiagIsFound : 0);
        // The span runs from the first chosen measure start to the last one, plus one frame of
        // four median measures.
        int sndLentgh = bestD0BeginningsModified [best_r0EndMeasurePos] + frameSz - bestD0BeginningsModified [best_r0BegMeasurePos];
        
        if(audioBegHalfBeats + sndLentgh - 1 >= matrix.GetLength(1))
        {
            Debug.LogWarning("Why?! AL1 "+ audioBegHalfBeats + ","+ sndLentgh +"," + matrix.GetLength(1));
            sndLentgh = matrix.GetLength(1) - audioBegHalfBeats;
        }

        if(scoreMeasureBeginnings [best_r0BegMeasurePos] + sndLentgh - 1 >= matrix.GetLength(0))
        {
            sndLentgh = matrix.GetLength(0) - scoreMeasureBeginnings [best_r0BegMeasurePos];
            Debug.LogWarning("Why?! AL2");
        }

        // Measure count: the end index starts the last four-measure frame, so four measures are
        // added from it.
        var fstSeriesLen = best_r0EndMeasurePos + 4 - best_r0BegMeasurePos;

        var chromaMeasureSec = new float[fstSeriesLen];
        int blockCounter = 0;
        for (int i = 0; i < fstSeriesLen; ++i)
        {
            // Walks through the path measure by measure, adding the path offset at each measure
            // start to map it onto an audio half-beat, clamped to the available times.
            int pathIndex = bestD0BeginningsModified[best_r0BegMeasurePos] + blockCounter;
            if(pathIndex >= path.Length)
            {
                pathIndex = path.Length - 1; 
            }

            // For example, a start of 40, 16 half-beats walked and an offset of -1 give audio
            // half-beat 55.
            int audioHalfBeatIndex = audioBegHalfBeats + blockCounter + path[pathIndex];
            if(audioHalfBeatIndex < 0)
            {
                audioHalfBeatIndex = 0;
            }

            if(audioHalfBeatIndex >= chromaHalfBeatTimes.Length)
            {
                audioHalfBeatIndex = chromaHalfBeatTimes.Length - 1;
            }
            chromaMeasureSec[i] = chromaHalfBeatTimes[audioHalfBeatIndex];

            var measureLen = scoreChromaLentghsPerMeasureInBlocks [best_r0BegMeasurePos + i];
            blockCounter += measureLen;
        }
        // The audio length in seconds is the time at the half-beat after the span minus the start
        // time, which is why the times array carries one more entry than the matrix has columns.
        var appearance = new AlignedSegment(scoreMeasureBeginnings [best_r0BegMeasurePos], best_r0BegMeasurePos, audioBegHalfBeats, chromaHalfBeatTimes [audioBegHalfBeats], sndLentgh, fstSeriesLen, chromaHalfBeatTimes [audioBegHalfBeats + sndLentgh] - chromaHalfBeatTimes [audioBegHalfBeats], chromaMeasureSec, estimatedConfidence);
        sortedSegmentsInTime.Add(appearance);

        if (firstSortedSegmentsInTime == null)
        {
            firstSortedSegmentsInTime = new List<AlignedSegment>();
        }
        // A list shared across the recursion, so later searches know every segment found so far.
        firstSortedSegmentsInTime.Add(appearance);
        var discardAreaMeasderBegsStart = appearance.audioBegHalfBeats;
        var discardAreaMeaderBegsEnd = appearance.audioBegHalfBeats + appearance.lengthHalfBeats - 1;
		//part preceding the matching slot
        if (discardAreaMeasderBegsStart - 1 >= sizeOfSubSegmentInMeasureBlock * 8 && discardAreaMeasderBegsStart - 1 >= frameSz)
        {
			// Searches audio columns 0 to start - 1, but only when that part spans at least eight
			// median measures and one frame. The times slice runs to start inclusive, so the
			// closing time of a segment there is available. Segments found there need no shift,
			// because the part starts at column 0.
			var subList = FindAndSortSubsegmentsSortedbyCrossSimilarity (Matrix.ExtractSubMatrix(matrix, 0, discardAreaMeasderBegsStart - 1), circular, subsegmentSzInMeasures + 1, scoreMeasureBeginnings, scoreChromaLentghsPerMeasureInBlocks, sizeOfSubSegmentInMeasureBlock, ExtractSubArray(chromaHalfBeatTimes ,0, discardAreaMeasderBegsStart), firstSortedSegmentsInTime, scoreActiveBegIndex, scoreActiveEndIndex);
            for (int k = 0; k < subList.Count; k++) {
				sortedSegmentsInTime.Add (subList [k]);
			}
        }
        //part behind the matching slot
        if (matrix.GetLength(1) - discardAreaMeaderBegsEnd >= sizeOfSubSegmentInMeasureBlock * 8)
        {
            // Searches the columns after the segment when at least eight median measures remain
            // there.
            var subList = FindAndSortSubsegmentsSortedbyCrossSimilarity (Matrix.ExtractSubMatrix(matrix, discardAreaMeaderBegsEnd + 1, matrix.GetLength(1) - 1), circular, subsegmentSzInMeasures + 1, scoreMeasureBeginnings, scoreChromaLentghsPerMeasureInBlocks, sizeOfSubSegmentInMeasureBlock, ExtractSubArray(chromaHalfBeatTimes , discardAreaMeaderBegsEnd + 1, chromaHalfBeatTimes.Length - 1), firstSortedSegmentsInTime, scoreActiveBegIndex, scoreActiveEndIndex);
			for(int k = 0; k < subList.Count; k++) {
                // Sub-search indices are relative to the sub-matrix, so they are shifted back by
                // its first column. audioBegSeconds is already absolute, because the times slice
                // holds absolute seconds.
                subList[k].audioBegHalfBeats += discardAreaMeaderBegsEnd + 1;
                sortedSegmentsInTime.Add(subList [k]);
			}
        }
        return sortedSegmentsInTime;
    }

    /// <summary>
    /// Takes the mean smoothed value over the segment, scores it with a Gaussian centred at 1 with
    /// width 0.02, and multiplies by the segment length relative to magicNumber, the score row
    /// count. For example, a mean of 0.98 gives exp(-0.5) = 0.61; with 200 of 400 rows that becomes
    /// about 0.30.
    /// </summary>
    private static float CalculateConfidence(DiagSegment d0, float[] d0SmoothDiagPath, int magicNumber)  
    {
        int n = d0.end - d0.beg + 1;
        float meanImportantDiagVal = 0;
        for (int i = d0.beg; i <= d0.end; ++i)
        {
            meanImportantDiagVal += d0SmoothDiagPath [i];
        }
        meanImportantDiagVal /= n + MathConstants.sqrtEpsilon;
        
        float xMinusOne = (meanImportantDiagVal - 1) / 0.02f;
        float goodness = Mathf.Exp(-0.5f * xMinusOne * xMinusOne) * n / (magicNumber + MathConstants.sqrtEpsilon);
        return goodness;
    }

    /// <summary>
    /// Sums the raw diagonal values over the segment and normalises the sum like the diagonal sums
    /// in FindRelevantSegmentsInScoreWtReferenceToAudio, so both are ranked on the same scale.
    /// </summary>
    private static float GetGoodnessOfSegment(DiagSegment d0, float[] d0DiagPath, int d0IndexShift_WhereDiagIsFound, List<AlignedSegment> firstSortedSegmentsInTime)
    {
        float diagValueSum = 0;
        for (int i = d0.beg; i <= d0.end; ++i)
        {
            diagValueSum += d0DiagPath[i];
        }
        return AddPenalty(diagValueSum, d0.end - d0.beg + 1, d0IndexShift_WhereDiagIsFound, firstSortedSegmentsInTime);
    }

    /// <summary>
    /// Divides the sum by diagLength raised to GOODNESSCOEFFOFLENGTH; for example, 50 over 100
    /// steps gives 50 / 3.98 = 12.6, so long diagonals are not favoured for length alone. When
    /// DIAGONALSHIFTPRIORWEIGHT is above zero, the result is also multiplied by 1 plus a Gaussian
    /// bonus for offsets near 0, or near the shifts of earlier segments once there are any.
    /// </summary>
    private static float AddPenalty(float diagValueSum, int diagLength, int diagStartOffset, List<AlignedSegment> firstSortedSegmentsInTime)
    {
        
        float multiplier;
        if(GOODNESSCOEFFOFLENGTH == 0) {
            multiplier = diagValueSum;
        }
        else if(GOODNESSCOEFFOFLENGTH == 0.5f) {
            multiplier = diagValueSum / Mathf.Sqrt(diagLength);

        }
        else {
            multiplier = diagValueSum / Mathf.Pow(diagLength, GOODNESSCOEFFOFLENGTH);
        }

        if(DIAGONALSHIFTPRIORWEIGHT <= 0) {
            return multiplier;
        }
        float goodness= 1f;
       
        if (firstSortedSegmentsInTime == null || firstSortedSegmentsInTime.Count == 0)
        {
            goodness += DIAGONALSHIFTPRIORWEIGHT * Mathf.Exp(-(float)(diagStartOffset * diagStartOffset) / (2 * DIAGONALSHIFTSPREADHALFBEATS * DIAGONALSHIFTSPREADHALFBEATS));
        }
        else
        {
            // Each earlier segment's bonus is weighted by its share of the total half-beat length
            // of all earlier segments.
            int sum = 0;
            for (int i = 0; i < firstSortedSegmentsInTime.Count; ++i)
            {
                sum += firstSortedSegmentsInTime[i].lengthHalfBeats;
            }
            for (int i = 0; i < firstSortedSegmentsInTime.Count; ++i)
            {
                var diagnoalShiftOfEstimatedSegmentRelativeToFirstSegment =
                    firstSortedSegmentsInTime [i].scoreBegHalfBeats - firstSortedSegmentsInTime [i].audioBegHalfBeats;
                goodness += DIAGONALSHIFTPRIORWEIGHT * firstSortedSegmentsInTime[i].lengthHalfBeats/sum * Mathf.Exp(-(float)((diagStartOffset-diagnoalShiftOfEstimatedSegmentRelativeToFirstSegment)*
                (diagStartOffset-diagnoalShiftOfEstimatedSegmentRelativeToFirstSegment)) /
                    (2 * DIAGONALSHIFTSPREADHALFBEATS * DIAGONALSHIFTSPREADHALFBEATS));
            }
        }
        return goodness*multiplier;
    }

    /// <summary>
    /// Returns a new list sorted by descending confidence or by ascending audio start time. With
    /// dontSortForBestMatch, or a null or empty list, it returns the input list itself. Array.Sort
    /// is not stable, so equal keys may change order.
    /// </summary>
    private static List<AlignedSegment> SortSortedSegments(List<AlignedSegment> sortedSegments, SortOrderOfAlignedSegments sortOrderOfAlignedSegments)
    {
        if(sortOrderOfAlignedSegments == SortOrderOfAlignedSegments.dontSortForBestMatch || sortedSegments == null || sortedSegments.Count == 0)
        {
            return sortedSegments;
        }
        var indices = new int[sortedSegments.Count];
        for (int j = 0; j < sortedSegments.Count; ++j)
        {
            indices [j] = j;
        }
        var result = new List<AlignedSegment>();
        if(sortOrderOfAlignedSegments == SortOrderOfAlignedSegments.descendingGoodness)
        {
            Array.Sort(indices, (x, y) => sortedSegments[y].confidence.CompareTo(sortedSegments[x].confidence));
        }
        else if(sortOrderOfAlignedSegments == SortOrderOfAlignedSegments.ascendingAudioTime)
        {
            Array.Sort(indices, (x, y) => sortedSegments[x].audioBegSeconds.CompareTo(sortedSegments[y].audioBegSeconds));
        }else
        {
            Debug.LogError("Unknown sort order for aligned segments");
            result = sortedSegments;
        }
        for(int i = 0; i < sortedSegments.Count; ++i)
        {
            result.Add(sortedSegments[indices[i]]);
        }
        return result;
    }

    /// <summary>
    /// Works in two passes. The first sets each measure's block count (vector length / 12,
    /// remainder ignored) and its start as the running total. The second copies each 12-value block
    /// into its own row. For example, vectors of 96 and 72 floats give lengths 8 and 6, starts 0
    /// and 8, and 14 rows.
    /// </summary>
    private static void ConvertMeasuresToHalfBeatChromaMatrix(float[][] measureVecs, out int[] chromaLentghsPerMeasureInBlocks, out int[] measureBeginningsInBlocks, out float[][] chromaForRoHalfBeats)
    {
		chromaLentghsPerMeasureInBlocks = new int[measureVecs.Length];
        measureBeginningsInBlocks = new int[measureVecs.Length];

        int currentBlockIndex = 0;
        for (int measureIndex = 0; measureIndex < measureVecs.Length; measureIndex++)
        {
		    measureBeginningsInBlocks[measureIndex] = currentBlockIndex;

            chromaLentghsPerMeasureInBlocks[measureIndex] = measureVecs[measureIndex].Length / 12;
            currentBlockIndex += chromaLentghsPerMeasureInBlocks[measureIndex];
        }
        chromaForRoHalfBeats = new float[currentBlockIndex][];
        currentBlockIndex = 0;
        for (int measureIndex = 0; measureIndex < measureVecs.Length; measureIndex++)
        {
            for(int halfBeatIndex = 0; halfBeatIndex < chromaLentghsPerMeasureInBlocks[measureIndex]; halfBeatIndex++)
            {
                chromaForRoHalfBeats[currentBlockIndex] = new float[12];
                for (int pitchClass = 0; pitchClass < 12; pitchClass++)
                {
                    chromaForRoHalfBeats[currentBlockIndex][pitchClass] = measureVecs[measureIndex][halfBeatIndex * 12 + pitchClass];
                }
                currentBlockIndex += 1;
            }
        }
        measureVecs = null;
    }

    /// <summary>
    /// Averages the audio chroma frames whose start time (frame index * blockSz / sampleRate) falls
    /// inside each half-beat interval. For example, with 0.1-second frames the interval from 0.25
    /// to 0.5 averages frames 3 and 4. An interval with no frames stays all zero, and frames beyond
    /// the end of the list are not read.
    /// </summary>
    private static void ConvertAudioChromaToHalfBeatChroma(IList<Chroma> audioChromaSecDistributed, float[] fullListOfAllHalfBeatStartingTimes, int blockSz, int sampleRate, out float[][] chromaForHalfBeats) {
        chromaForHalfBeats = new float[fullListOfAllHalfBeatStartingTimes.Length - 1][];
        int blockCounter = 0;
        var blockSzInSec = (float)blockSz / sampleRate;


        for(int i = 0; i < fullListOfAllHalfBeatStartingTimes.Length-1; ++i)
        {
            // Skips frames before the interval start. blockCounter never moves back, so the
            // intervals must be ascending.
            for(;(blockCounter * blockSzInSec) < fullListOfAllHalfBeatStartingTimes[i]; ++blockCounter){}

            chromaForHalfBeats[i] = new float[12];
            int divisurCounter = 0; //divisors 
            for(;(blockCounter * blockSzInSec) < fullListOfAllHalfBeatStartingTimes[i + 1] && blockCounter < audioChromaSecDistributed.Count; ++blockCounter)
            {
                for (int j = 0; j < 12; j++)
                {
                    chromaForHalfBeats[i][j] += audioChromaSecDistributed[blockCounter][j];
                }
                ++divisurCounter; 
            }
            // Adding sqrtEpsilon avoids division by zero for empty intervals.
            var divisor = 1f/(divisurCounter + (float)MathConstants.sqrtEpsilon);

            for (int j = 0; j < 12; j++)
            {
                chromaForHalfBeats [i] [j] *= divisor; 
            }
        }
    }

}

/// <summary>
/// One matched stretch: where it starts in score and audio half-beats, its audio start and length
/// in seconds, its size in measures and half-beats, one audio time per measure, and a confidence.
/// </summary>
public class AlignedSegment
{
    public float confidence;
    public int scoreBegHalfBeats;
    /// <summary>
    /// Rolled-out measure index where the segment starts. ReArrangeMeasuresToAvoidJumpsBackInTime
    /// rewrites it to the segment's position in the rearranged sequence.
    /// </summary>
    public int scoreBegRolledOutMeasureIndex;
    /// <summary>
    /// Relative to the sub-matrix it was found in until the calling level adds its column offset.
    /// </summary>
    public int audioBegHalfBeats;
    public float audioBegSeconds;
    public int lengthMeasures;
    public int lengthHalfBeats;
    public float lengthAudioSeconds;
    /// <summary>
    /// One audio time in seconds per measure, with lengthMeasures entries.
    /// </summary>
    public float[] scoreRolledOutMeasureTimesInAudioSec;
    public AlignedSegment(int scoreHalfBeatPosition, int scoreRolledOutMeasureIndex, int audioHalfBeatPosition, float audioSecondPosition, int halfBeatsLength, int measureLength, float rawSecLength, float[] scoreMeasureTimesInAudioSec, float confidence)
    {
        this.scoreBegHalfBeats = scoreHalfBeatPosition;
        this.scoreBegRolledOutMeasureIndex = scoreRolledOutMeasureIndex;
        this.audioBegHalfBeats = audioHalfBeatPosition;
        this.audioBegSeconds = audioSecondPosition;
        this.confidence = confidence;
        this.lengthHalfBeats = halfBeatsLength;
        this.lengthMeasures = measureLength;
        this.lengthAudioSeconds = rawSecLength;
        this.scoreRolledOutMeasureTimesInAudioSec = scoreMeasureTimesInAudioSec;
    }
}

/// <summary>
/// Inclusive index range along a diagonal path.
/// </summary>
public class DiagSegment
{
    public int beg;
    public int end;
    /// <summary>
    /// Set once here from beg and end. Code that later changes beg or end leaves it as it was, and
    /// lengths elsewhere are computed as end - beg + 1.
    /// </summary>
    public int size;

    public DiagSegment(int beg, int end)
    {
        this.beg = beg;
        this.end = end;
        this.size = end-beg+1;
    }
}

/// <summary>
/// Ordering choice passed to SortSortedSegments.
/// </summary>
public enum SortOrderOfAlignedSegments : int
{
    /// <summary>
    /// Keeps the list as found.
    /// </summary>
    dontSortForBestMatch,
    /// <summary>
    /// Highest confidence first.
    /// </summary>
    descendingGoodness,
    /// <summary>
    /// Earliest audio start first; ReArrangeMeasuresToAvoidJumpsBackInTime relies on this order.
    /// </summary>
    ascendingAudioTime
};
