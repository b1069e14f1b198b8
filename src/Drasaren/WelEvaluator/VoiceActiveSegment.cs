using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>Value class that takes in midi frame values and computes averages of voice activity segments</summary>
    public class VoiceActiveSegment
    {
        /// <summary>
        /// Maximum midi deviation within single note. Taking it very tight to count all differences
        /// between midi notes as a new segment.
        /// </summary>
        public const float MaxMidiDeviationWithinNote = 2;

        public bool SegmentHasEnded { get; private set; }

        /// <summary>
        /// StartMidi is averaged over frames only while TotalDuration is under 0.2 s. After that it
        /// stays fixed.
        /// </summary>
        public float StartMidi { get; private set; }
        public float LatestMidi { get; private set; }

        public float TotalDuration { get; private set; }

        /// <summary>Duration of the latest holding of the latest midi</summary>
        public float LatestMidiHoldDuration { get; private set; }

        /// <summary>
        /// Both durations start at 0.05 s rather than zero, so a fresh segment or a new held note
        /// already counts a little time.
        /// </summary>
        const float InitialDurationValue = 0.05f;

        /// <summary>Minimum time that the uttered note will definitely be used as a reference point used as initial frames will have low reliability</summary>
        const float MinDurationToUpdateStartMidiToLatestMidi = 0.2f;

        /// <summary>
        /// Pitch that the current hold is measured against. It moves only when a frame deviates by
        /// more than MaxMidiDeviationWithinNote.
        /// </summary>
        float latestMidiDistinctValueCheck;
        System.DateTime latestMidiCheckTime;
        int numMidiFramesCount;

        public VoiceActiveSegment(float midi)
        {
            Reset(midi);
        }

        public void Reset(float midi)
        {
            SegmentHasEnded = false;
            StartMidi = midi;
            LatestMidi = midi;
            TotalDuration = InitialDurationValue;
            LatestMidiHoldDuration = InitialDurationValue;

            latestMidiDistinctValueCheck = midi;
            latestMidiCheckTime = System.DateTime.UtcNow;
            numMidiFramesCount = 1;
        }

        public void EndActiveSegment()
        {
            SegmentHasEnded = true;
        }

        /// <summary>
        /// Time comes from wall-clock UTC between calls, not from frame timestamps, so irregular
        /// call timing changes the durations.
        /// </summary>
        public void ActiveFrameUpdate(float midi, bool restartIfSegmentHasEnded = true)
        {
            // An ended segment either restarts from this frame or ignores it. The frame is never
            // added to the old segment.
            if (SegmentHasEnded)
            {
                if (restartIfSegmentHasEnded)
                    Reset(midi);
                else
                    Debug.LogError("You cannot update a segment that has already ended. Reset it first.");
                return;
            }

            LatestMidi = midi;
            var updateTime = System.DateTime.UtcNow;
            var timeElapsedFromLatestCheck = (float)(updateTime - latestMidiCheckTime).TotalSeconds;
            TotalDuration += timeElapsedFromLatestCheck;

            if (TotalDuration < MinDurationToUpdateStartMidiToLatestMidi)
                StartMidi = (numMidiFramesCount * StartMidi + midi) / (numMidiFramesCount + 1);

            // Compared with the hold's reference pitch, not the previous frame, so slow drift
            // within 2 semitones still counts as one hold.
            if (Mathf.Abs(midi - latestMidiDistinctValueCheck) <= MaxMidiDeviationWithinNote)
                LatestMidiHoldDuration += timeElapsedFromLatestCheck;
            else
            {
                LatestMidiHoldDuration = InitialDurationValue;
                latestMidiDistinctValueCheck = midi;
            }

            latestMidiCheckTime = updateTime;
            numMidiFramesCount++;
        }
    }
}
