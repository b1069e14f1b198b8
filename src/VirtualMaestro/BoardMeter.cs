/*
 * Tracks which string the player last got wrong and highlights the first string used by the
 * current exercise event in green. Initialize subscribes to the evaluator's normal and
 * autopause-wrong streams. On success OnEventEvaluated clears Value; on a wrong string it stores
 * that string index in Value, unless PreventFlickering drops the report. SetCurrentEvent can run
 * before Awake has found the string objects, so the chosen index is kept in a field and Awake
 * applies the highlight later.
 */
namespace VirtualMaestro
{
    using System;
    using Drasaren.WelEvaluator;
    using UnityEngine;
    using UniRx;
    using Zenject;
    using MusicRepresentations;
    using UnityEngine.UI;

    public class BoardMeter : MonoBehaviour, IPausable
    {
        /// <summary>
        /// Minimum gap in seconds after the last accepted input. A wrong-string report arriving
        /// within 0.2 s of it is dropped.
        /// </summary>
        private const float CooldownTime = 0.2f;
        private const float BootstrapTime = 1.0f;   // Avoid showing meter with defaults at start
        
        /// <summary>
        /// realtimeSinceStartup captured in Awake and compared against BootstrapTime.
        /// </summary>
        private float awakeTime = 0.0f;
        private float lastTimePlayedString = 0.0f;
        /// <summary>
        /// First string with a non-negative fret in the current event. It stays null until
        /// SetCurrentEvent runs.
        /// </summary>
        private int? stringIndex = null;

        private StringObjects Strings;

        public GameObject GuitarContainer;
        public GameObject UkeContainer;
        public GameObject BassContainer;

        public bool Paused { get; set; }

        public float Value { get; private set; }

        /// <summary>
        /// Uses unscaled real time, so the gap keeps growing even when Time.timeScale is zero.
        /// </summary>
        public float TimeSinceLastInput { get { return Time.realtimeSinceStartup - this.lastTimePlayedString; } }

        private ProfileManager profileManager;

        [Inject]
        public void Initialize(WelEvaluator welEvaluator, ProfileManager profileManager)
        {
            // AddTo ends the subscription when this component is destroyed.
            welEvaluator.EventEvaluated.Merge(welEvaluator.AutopauseWrongEventEvaluated).Subscribe(this.OnEventEvaluated).AddTo(this);
            this.profileManager = profileManager;
        }

        private void Awake()
        {
            this.awakeTime = Time.realtimeSinceStartup;

            // When the instrument is guitar, bass or ukulele, exactly one of the three containers
            // ends up active.
            this.GuitarContainer.SetActive(ProfileManager.CurrentInstrument == Instrument.Guitar);
            this.BassContainer.SetActive(ProfileManager.CurrentInstrument == Instrument.Bass);
            this.UkeContainer.SetActive(ProfileManager.CurrentInstrument == Instrument.Ukulele);

            var currentContainer = GuitarContainer.activeSelf ? GuitarContainer : BassContainer.activeSelf ? BassContainer : UkeContainer;
            this.Strings = currentContainer.GetComponentInChildren<StringObjects>();
            // SetCurrentEvent may have run before Awake, while Strings was still null, so the
            // stored highlight is applied here.
            if (this.stringIndex.HasValue)
                Strings.SetStringColor(this.stringIndex.Value, Colors.Green);
        }


        public void SetCurrentEvent(ExerciseEvent exerciseEvent)
        {
            IFrets frets = exerciseEvent.GetFrets();
            int stringIndex = 0;

            // Skips strings whose fret is negative. For example, frets {-1, -1, 3} give index 2.
            // If every entry is negative, the loop stops at frets.Length and that value is stored.
            while (stringIndex < frets.Length && frets[stringIndex] < 0) { stringIndex++; }
            this.stringIndex = stringIndex;

            // Before Awake, Strings is null; Awake applies the stored index instead.
            if (this.Strings != null) { Strings.SetStringColor(this.stringIndex.Value, Colors.Green); }
        }

        private void OnEventEvaluated(EventSuccessAndTiming evt)
        {
            // While paused, evaluations leave both Value and the cooldown clock untouched.
            if (this.Paused) return;

            // Successfull event.
            // Clear meter and set cooldown.

            if (evt.Success)
            {
                // Value 0 means no wrong string. Refreshing the timestamp restarts the 0.2 s
                // cooldown, so wrong reports right after a success are suppressed.
                this.Value = 0.0f;
                this.lastTimePlayedString = Time.realtimeSinceStartup;
                return;
            }

            if (this.PreventFlickering(evt))
                return;

            // Only reports that pass the filter restart the cooldown.
            this.lastTimePlayedString = Time.realtimeSinceStartup;
            this.Value = (float)evt.WrongStringIndex.Value;

        }
        private bool PreventFlickering(EventSuccessAndTiming evt)
        {
            if (Time.realtimeSinceStartup - this.awakeTime < BootstrapTime)   // Just started, prevent flickering
                return true;

            if (TimeSinceLastInput < CooldownTime)                            // String was pressed recently
                return true;

            // Also rejects a missing index, so reading WrongStringIndex.Value afterwards cannot
            // fail.
            if (evt.WrongStringKind == EventSuccessAndTiming.WrongStringType.NoEvent || evt.WrongStringIndex.HasValue == false) // No string was pressed
                return true;
            return false;
        }
    }
}
