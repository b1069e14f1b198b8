/*
 * Shows how far off the player's fret (or key, on piano) was, using a slider needle, a signed
 * label and a colored circle. Both evaluation streams are paired with the latest MIDI-enabled
 * flag; when that flag is true, the flicker filter is bypassed. Value holds the latest relative
 * offset. AnimateSlider clamps it to ±3 and tweens only when the clamped value changes,
 * remembering it in lastWrongFretIndex. OnEnable replays Value, because updates arriving while the
 * object is inactive change Value without animating.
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
    using DG.Tweening;

    public class FretMeter : MonoBehaviour, IPausable
    {
        private const float PlayNoteCooldownTime = 0.5f;
        /// <summary>
        /// After an accepted input, offsets larger than 3 frets are dropped for two seconds.
        /// </summary>
        private const float CooldownTime = 2.0f;
        private const float BootstrapTime = 1.0f;   // Avoid showing meter with defaults at start
        private float awakeTime = 0.0f;
        private float lastTimePlayedFret = 0.0f;
        /// <summary>
        /// Last clamped value that was animated, starting at 0. It is compared in AnimateSlider to
        /// skip repeated tweens.
        /// </summary>
        private int lastWrongFretIndex;
        public Text FretMeterLabel;
        public Text FretNeedleLabel;
        public Image FretCircleImage;

        public Slider PitchSlider;

        public bool Paused { get; set; }

        public float TimeSinceLastInput { get { return Time.realtimeSinceStartup - this.lastTimePlayedFret; } }

        public float Value { get; private set; }

        private ProfileManager profileManager;

        [Inject]
        public void Initialize(WelEvaluator welEvaluator, MidiFeaturesService midiManager, ProfileManager profileManager)
        {
            // WithLatestFrom emits only after MidiEnabled has produced a value; evaluations before
            // that are dropped.
            welEvaluator.EventEvaluated.Merge(welEvaluator.AutopauseWrongEventEvaluated) // Merge queues
                .WithLatestFrom(midiManager.MidiEnabled, UniRx.Tuple.Create) // When midi is enabled the lastTimePlayed has to be disconsidered so the indications are shown at the first notes
                .Subscribe(x => UpdatePitchSlider(x.Item1, x.Item2)).AddTo(this);
            this.profileManager = profileManager;
        }

        public void SetCurrentEvent(ExerciseEvent exerciseEvent)
        {
            IFrets frets = exerciseEvent.GetFrets();
            int stringIndex = 0;

            while (stringIndex < frets.Length && frets[stringIndex] < 0) { stringIndex++; }
            // If no string has a non-negative fret, the label is left unchanged.
            if (stringIndex >= frets.Length) return;
            int fretIndex = frets[stringIndex];
            // Only an open string (fret 0) changes the label; any other fret leaves the previous
            // text in place.
            if (fretIndex == 0) FretMeterLabel.text = "Make sure you are not pressing the fret";
        }

        private void Awake()
        {
            this.awakeTime = Time.realtimeSinceStartup;
            // includeInactive true finds a slider under a disabled child. This lookup replaces any
            // reference assigned in the inspector.
            this.PitchSlider = this.GetComponentInChildren<Slider>(true); // Including inactives (Mic is the one disabled)
            // Replace is case-sensitive, so only lowercase "fret" becomes "key".
            if (ProfileManager.CurrentInstrument == Instrument.Piano) FretMeterLabel.text = FretMeterLabel.text.Replace("fret", "key");
        }

        private void OnEnable()
        {
            // Catches the visuals up with a Value that may have changed while the object was
            // inactive.
            this.AnimateSlider((int)this.Value);
        }

        private void UpdatePitchSlider(EventSuccessAndTiming evt, bool ignoreIfFlickering)
        {
            if (this.Paused) return;

            if (evt.Success)
            {
                this.Value = 0.0f;
                this.lastTimePlayedFret = Time.realtimeSinceStartup;
                return;
            }

            // The second argument carries the MIDI-enabled flag; when it is true, the flicker
            // check is skipped. An event with no relative index is still ignored either way.
            if (evt.WrongFretRelativeIndex.HasValue == false || ((ignoreIfFlickering == false) && FlickeringDetected(evt)))
                return;

            this.lastTimePlayedFret = Time.realtimeSinceStartup;
            this.Value = (float)evt.WrongFretRelativeIndex.Value;

            if (gameObject.activeInHierarchy) // Prevent exception if the audio is not synchronized when WAIT component is disabled
            {
                // Animation.
                this.AnimateSlider((int)this.Value);
            }
        }

        private bool FlickeringDetected(EventSuccessAndTiming evt)
        {
            if (Time.realtimeSinceStartup - this.awakeTime < BootstrapTime)   // Just started, prevent flickering
                return true;

            if (evt.WrongFretRelativeIndex.HasValue == false)                            // Some Midi devices can "hold" the fret value
                return true;

            // Small offsets always pass. For example, 1.2 s after the last input, an offset of 5
            // is dropped but an offset of 2 is accepted.
            if (Mathf.Abs(evt.WrongFretRelativeIndex.Value) > 3 &&
                TimeSinceLastInput < CooldownTime)                           // String was pressed recently
                return true;

            if (evt.WrongFretKind == EventSuccessAndTiming.WrongFretType.NoEvent || evt.WrongFretRelativeIndex.HasValue == false) // No string was pressed
                return true;


            return false;
        }

        private void AnimateSlider(int value)
        {
            // The "+0;-#" format gives "+2" for 2 and "-3" for -3. Zero uses the first section and
            // shows "+0".
            FretNeedleLabel.text = value.ToString("+0;-#");

            // Clamps to the slider's range, so -7 becomes -3.
            int maxValue = Mathf.Clamp(value, -3, 3);

            // The label always updates, but the slider and color change only when the clamped
            // value differs. For example, offsets 4 then 5 both clamp to 3, so only the first one
            // animates.
            if (lastWrongFretIndex == maxValue)
                return;

            // The 0.3 s tween starts after a 0.1 s delay.
            PitchSlider.DOValue(maxValue, 0.30f).SetDelay(0.1f);
            Color color;
            // A magnitude of 3 shows red, 2 shows orange, and 0 or 1 shows gold.
            if (Mathf.Abs(maxValue) == 3)
                color = Colors.Red;
            else if (Mathf.Abs(maxValue) == 2)
                color = Colors.Orange;
            else
                color = Colors.Badges.Gold;
            FretCircleImage.DOColor(color, 0.30f);
            lastWrongFretIndex = maxValue;
        }
    }
}
