/*
 * A menu page that runs looped practice and adjusts the global MasteryMode level from the player's
 * score. Show binds the audio track, evaluator, exercise data and tempo track for injection, then
 * opens the page. Initialize turns on looping, starts at HiddenBallAndTiming and switches Auto on,
 * which splits the exercise into a list of loop sequences. Cue evaluations inside the loop are
 * counted. On every loop pass, HandleLoop turns the ratio into a popup and, in Auto mode, moves
 * the level or advances the sequence. OnDestroy restores the global state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Drasaren.WelEvaluator;
using UniRx;
using Zenject;
namespace VirtualMaestro
{
    public class MasteryModeUI : MenuPage<MasteryModeUI>
    {
        public Slider ModeSlider;
        public Image[] SliderIcons;
        public Image AutoButtonCircle;
        public Text AutoButtonText;
        public GameObject NextButton;
        public GameObject PrevButton;
        public MasteryModePopup Popup;
        ExerciseAudioTrack audioTrack;
        WelEvaluator wel;
        ExerciseData exerciseData;
        TempoTrack tempoTrack;
        NotationManager notationManager;
        /// <summary>
        /// Tallies for the current pass over the loop. They are reset on each loop, on every
        /// sequence change and at initialization.
        /// </summary>
        int correctEvents, totalEvents;
        /// <summary>
        /// A score above 0.9 raises the level and a score below 0.7 lowers it. Scores from 0.7 to
        /// 0.9 keep the level.
        /// </summary>
        const float AutoUpRatio = 0.9f;
        const float AutoDownRatio = 0.7f;
        const string MessageDoneSong = "Congrats!\nYou learned this song.";
        const string MessageDonePart = "Congrats!\nYou learned this part.";
        /// <summary>
        /// {0} is filled with the whole-number percentage in HandleLoop.
        /// </summary>
        const string MessageMaxCombined = "{0}%\nGreat! Let’s put it together.";
        const string MessageMaxNextPart = "{0}%\nGreat! Let’s learn the next part.";
        const string MessageUp = "{0}%\nGreat! Making it harder.";
        const string MessageMid = "{0}%\nGood! Let’s play it again.";
        const string MessageDown = "{0}%\nMaking it easier.";
        const string MessageMin = "{0}%\nLet’s play it again.";
        const string MessageNotAuto = "{0}%";

        public static void Show(ExerciseAudioTrack exerciseAudioTrack, WelEvaluator wel, ExerciseData exerciseData, TempoTrack tempoTrack)
        {
            CreateInstance(container =>
            {
                container.BindInstance(exerciseAudioTrack).AsSingle();
                container.BindInstance(wel).AsSingle();
                container.BindInstance(exerciseData).AsSingle();
                container.BindInstance(tempoTrack).AsSingle();
            }).Open();
        }

        public static void Hide()
        {
            // Does nothing when no page is open.
            if (Instance == null)
                return;

            Instance.Close();
        }

        [Inject]
        public void Initialize(ExerciseAudioTrack exerciseAudioTrack, WelEvaluator wel, ExerciseData exerciseData, TempoTrack tempoTrack, NotationManager notationManager)
        {
            Analytics.SendEvent("Mastery Mode", null);
            this.audioTrack = exerciseAudioTrack;
            this.wel = wel;
            this.exerciseData = exerciseData;
            this.tempoTrack = tempoTrack;
            this.notationManager = notationManager;
            // Looping stays on for the page's lifetime; OnDestroy switches it off.
            audioTrack.Loop = true;
            audioTrack.Looped.Subscribe(HandleLoop).AddTo(this);
            wel.EventEvaluated.Subscribe(OnEventEvaluated).AddTo(this);
            MasteryMode.Level = MasteryMode.MasteryLevel.HiddenBallAndTiming;
            // Auto is forced off here so that the toggle at the end of Initialize flips it on and
            // builds the sequences.
            MasteryMode.Auto.Value = false;
            UpdateIconColors();
            ResetLoopScores();
            notationManager.SetGuitarNotation(GuitarNotationSettings.FretboardSingleNotesMode.Fret);
            OnAutoButtonClicked();
        }

        protected override void OnDestroy()
        {
            // MasteryMode is static, so its level and Auto flag are reset for the rest of the
            // game.
            MasteryMode.Level = MasteryMode.MasteryLevel.Inactive;
            MasteryMode.Auto.Value = false;
            audioTrack.Loop = false;
            if (MainGameplayController.Instance && MainGameplayController.Instance.InMainGamePlay)
                MainGameplayController.Instance.Restart();
            base.OnDestroy();
        }

        public void OnSliderValueChanged(float value)
        {
            // The slider value maps straight onto the enum; the int cast truncates, so 1.7 becomes
            // level 1.
            MasteryMode.Level = (MasteryMode.MasteryLevel)(int)value;
            UpdateIconColors();
            Analytics.SendFeatureEvent($"Mastery Mode Level {MasteryMode.Level}", null, true, false);
        }

        public void OnAutoButtonClicked()
        {
            MasteryMode.Auto.Value = !MasteryMode.Auto.Value;
            Color circleColor = MasteryMode.Auto.Value ? Colors.Green : Color.white;
            AutoButtonCircle.color = circleColor;
            AutoButtonText.color = circleColor;
            if (MasteryMode.Auto.Value)
                PrepareOuterLoop();
            UpdateSkipButtons();
            
            Analytics.SendFeatureEvent($"Mastery Mode Auto {(MasteryMode.Auto.Value ? "On" : "Off")}", null, true, false);
        }

        void UpdateIconColors()
        {
            int index = (int)MasteryMode.Level;
            // The icon whose index equals the current level is black; all others are white.
            for (int i = 0; i < SliderIcons.Length; i++)
                SliderIcons[i].color = i == index ? Color.black : Color.white;
        }

        void UpdateSlider()
        {
            // Mirrors a level chosen by HandleLoop back onto the slider and icons.
            ModeSlider.value = (int)MasteryMode.Level;
            UpdateIconColors();
        }

        void HandleLoop(TimeSpan _)
        {
            // Fraction of correct cues in this pass. For example, 19 of 20 gives 0.95, which is
            // above 0.9, so the level goes up.
            float score = correctEvents / (float)totalEvents;
            string message = MessageNotAuto;
            Color popupColor = Colors.Green;
            if (MasteryMode.Auto.Value)
            {
                MasteryMode.MasteryLevel oldLevel = MasteryMode.Level;
                MasteryMode.MasteryLevel newLevel = MasteryMode.Level;
                if (score < AutoDownRatio)
                {
                    // The level floors at 0. At 0 it stays put and shows the plain play-again
                    // message.
                    newLevel = (MasteryMode.MasteryLevel)Math.Max((int)MasteryMode.Level - 1, 0);
                    if (oldLevel > 0)
                        message = MessageDown;
                    else
                        message = MessageMin;
                }
                else if (score > AutoUpRatio)
                {
                    // The level caps at 2. Only a pass already at level 2 can move on to the next
                    // sequence.
                    newLevel = (MasteryMode.MasteryLevel)Math.Min((int)MasteryMode.Level + 1, 2);
                    popupColor = Colors.Green;
                    if ((int)oldLevel < 2)
                        message = MessageUp;
                    else if (currentSequence < sequences.Count - 1)
                    {
                        // Even indices hold a single part at its end, odd indices a combined
                        // range, so the message names what comes next. The new sequence restarts
                        // at the easiest level.
                        message = currentSequence % 2 == 0 ? MessageMaxNextPart : MessageMaxCombined;
                        // Reset the level if no final pass has been done yet
                        newLevel = MasteryMode.MasteryLevel.HiddenBallAndTiming;
                        SetCurrentSequence(currentSequence + 1);
                    }
                    else
                    {
                        // The last sequence has been passed at the top level. Playback pauses, the
                        // message depends on whether the full song was played, and completion is
                        // recorded.
                        MainGameplayController.Instance.TogglePause();
                        message = MainGameplayController.Instance.PlayingFullSong ? MessageDoneSong : MessageDonePart;
                        FirebaseAnalytics.AddSongRatingWithOptions(FirebaseAnalytics.SongRatingEvent.PlayedByHeart, 1f, false);
                        Analytics.SendEvent("Mastery Mode Completed", null);
                    }
                }
                else
                    message = MessageMid;
                
                // The level is applied only after the message has been chosen from the old level.
                MasteryMode.Level = newLevel;
                UpdateSlider();
                
            }
            // The percentage is truncated, so 0.876 shows as 87.
            message = string.Format(message, (int)(score * 100));
            Popup.Show(message, popupColor);
            ResetLoopScores();
        }

        public bool EventIsInLoop(EventSuccessAndTiming evt)
        {
            var time = evt.Event.Time.Start;
            // Both loop bounds are inclusive.
            return audioTrack.LoopStartTime <= time && time <= audioTrack.LoopEndTime;
        }

        void OnEventEvaluated(EventSuccessAndTiming evt)
        {
            if (LegacySingleton<FeedbackSettings>.Instance.NoFeedbackToUser)
                return;

            // Only cue events count toward the score.
            if (evt.Event.Type != ExerciseEventType.Cue)
                return;

            if (EventIsInLoop(evt))
            {
                if (evt.Success)
                    correctEvents++;
                totalEvents++;
            }
        }

        void ResetLoopScores()
        {
            correctEvents = 0;
            totalEvents = 0;
        }

        void PrepareOuterLoop()
        {
            var parts = exerciseData.PartsInfo;
            sequences.Clear();
            // For parts P0, P1 and P2, this builds [P0, P1, P0–P1, P2, P0–P2]. Each new part is
            // learned alone, then joined with everything before it.
            TimeSpan startTime = parts[0].Range.Start;
            for (int i = 0; i < parts.Count; i++)
            {
                if (i > 0)
                    sequences.Add(parts[i].Range);
                sequences.Add(TimeRange.FromStartAndEnd(startTime, parts[i].Range.End));
            }
            SetCurrentSequence(0);
        }

        int currentSequence;
        List<TimeRange> sequences = new List<TimeRange>();
        void SetCurrentSequence(int index)
        {
            // Clamping keeps skips in range, so skipping past either end reloads the first or last
            // sequence.
            index = Mathf.Clamp(index, 0, sequences.Count - 1);
            currentSequence = index;
            audioTrack.LoopStartTime = sequences[index].Start;
            audioTrack.LoopEndTime = sequences[index].End;
            // Playback is placed earlier than the sequence start by the duration returned for that
            // time, giving a lead-in before the loop begins.
            TimeSpan fastForwardStart = audioTrack.GetMeasureDurationForTime(sequences[index].Start, true);
            audioTrack.SeekPlaybackPosition(sequences[index].Start - fastForwardStart, true, false);
            ResetLoopScores();
            UpdateSkipButtons();
        }

        void UpdateSkipButtons()
        {
            // The skip buttons appear only in Auto mode, and only when a neighbouring sequence
            // exists.
            PrevButton.SetActive(MasteryMode.Auto.Value && currentSequence > 0);
            NextButton.SetActive(MasteryMode.Auto.Value && currentSequence < sequences.Count - 1);
        }

        public void SkipSequence(bool forward)
        {
            SetCurrentSequence(currentSequence + (forward ? 1 : -1));
            Analytics.SendFeatureEvent($"Mastery Mode Skip {(forward ? "Forward" : "Backward")}", null, true, false);
        }

        public bool IsBeatWithinLoop(int beatIndex)
        {
            // Loop times are converted to the beat indices where their bars start. The range is
            // half-open, so beats in the bar containing the loop end are excluded. For example,
            // with bars starting at beats 0, 4, 8 and 12 and a loop from bar 1 to bar 3, beats 4
            // to 11 match.
            int loopStartIndex = tempoTrack.GetMeasureIndex(audioTrack.LoopStartTime);
            int sequenceStart = tempoTrack.BarStartIndices[loopStartIndex];
            int loopEndIndex = tempoTrack.GetMeasureIndex(audioTrack.LoopEndTime);
            int sequenceEnd = tempoTrack.BarStartIndices[loopEndIndex];
            return sequenceStart <= beatIndex && beatIndex < sequenceEnd;
        }
    }
}
