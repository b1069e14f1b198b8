/*
 * Drives a lick-training mini-game in which each lick in MiniGameMain's list is played as a song
 * part. A lick starts at its minimum speed, and the speed rises by the lick's step each time a run
 * reaches 80% correct notes, up to its maximum. Correct and wrong notes arrive through
 * CorrectNotesHandler events and are counted per run. Part start and part end arrive through
 * MainGameplayController streams, which call StartOfSong and EndOfPartReached. Stars are derived
 * from the reached speed and stored on the lick data, and the static actions tell the star, slider
 * and menu views when to redraw. The level field selects both the lick and the song part, so it
 * must change before a part is activated.
 */
using System;
using System.Collections;
using MiniGames;
using UniRx;
using UnityEngine;

public class MGLickLogic : MonoBehaviour
{
    /// <summary>
    /// Raised with no arguments, so listeners read the stars back through GetAmountOfStarsEarned.
    /// OnSetStarts fires when stars are cleared, and OnSetProgress fires after a run below top
    /// speed ends.
    /// </summary>
    public static Action OnSetStarts, OnSetProgress;

    /// <summary>
    /// Carries the tempo index picked in SetSelectedTempo, so the slider can jump straight to that
    /// stop.
    /// </summary>
    public static Action<int> ForceOnSetProgress;

    /// <summary>
    /// OnPlayNextLick fires once the next part has been activated; OnShowEndScreen fires after
    /// EndScreenConditions.reachedEnd has been set.
    /// </summary>
    public static Action OnPlayNextLick, OnShowEndScreen;

    public static Action<MiniGames.PresentTextData> OnShowPresentText;

    /// <summary>
    /// Playback speed as a percentage of normal; it is passed to the playback DSP multiplied by
    /// 0.01, so 75 plays at 0.75 speed.
    /// </summary>
    public int CurrentSpeed;

    /// <summary>
    /// Number of note events in the current part. 80% of it, truncated, is the pass mark: 12 events
    /// need (int)9.6 = 9 correct notes.
    /// </summary>
    private int lickMaxCorrect;

    private int amountOfCorrectAnswers;

    private int amountOfWrongAnswers;

    /// <summary>
    /// Index of the current lick, used both into ListOfLicks and as the part id for
    /// TrySetActivePartTask and PartInfoById.
    /// </summary>
    private int level;

    /// <summary>
    /// The UniRx subscriptions are tied to this component through AddTo, while the C# event
    /// handlers are removed again in OnDestroy.
    /// </summary>
    private void Awake()
    {
        MiniGameMain.OnShow_PauseMenu += PauseGameplay;
        MiniGamePresentMenu.OnHidePresentScreen += PlayGameplay;
        MiniGameMain.OnResume_Pressed += PlayGameplay;
        PauseMenuPage.OnRestart_Pressed += ResetLevelDefault;
        MiniGameEndMenu.OnRestart_Pressed += ResetLevelDefault;
        MiniGameEndMenu.OnRestartPart_Pressed += ResetLevel;

        MainGameplayController.MiniGamePartStarted.Subscribe(_ => {
            StartOfSong();
        }).AddTo(this);

        MainGameplayController.MiniGamePartEnded.Subscribe(_ => {
            EndOfPartReached();
        }).AddTo(this);

        CorrectNotesHandler.CorrectPlayed += CorrectPlayed;
        CorrectNotesHandler.WrongPlayed += WrongPlayed;
    }

    /// <summary>
    /// Turns step mode off and restores normal playback speed before unhooking the handlers that
    /// Awake added.
    /// </summary>
    private void OnDestroy()
    {
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().UseAutoPauseForAllEvents = false;
        ResetPlaybackSpeed();
        MiniGameMain.OnShow_PauseMenu -= PauseGameplay;
        MiniGamePresentMenu.OnHidePresentScreen -= PlayGameplay;
        MiniGameMain.OnResume_Pressed -= PlayGameplay;
        PauseMenuPage.OnRestart_Pressed -= ResetLevelDefault;
        MiniGameEndMenu.OnRestart_Pressed -= ResetLevelDefault;
        MiniGameEndMenu.OnRestartPart_Pressed -= ResetLevel;
        CorrectNotesHandler.CorrectPlayed -= CorrectPlayed;
        CorrectNotesHandler.WrongPlayed -= WrongPlayed;
    }

    /// <summary>
    /// Restarts from the first lick.
    /// </summary>
    private void ResetLevelDefault()
    {
        ResetLevel(0);
    }

    /// <summary>
    /// The new part is activated only after ExitMainGameplay emits. Every lick's stars are then
    /// cleared, and StartOfSong rebuilds the counters and speed for that level.
    /// </summary>
    private void ResetLevel(int part)
    {
        level = part;
        MainGameplayController.Instance.ExitMainGameplay().Subscribe(_ =>
        {
            SongPlayParameters songPlayParameters = new SongPlayParameters
            {
                UseGentleTimingTextsOverride = true
            };

            SongDataManager.Instance.GetSyllabusSong(MiniGameMain.Instance.SongId).TrySetActivePartTask(songPlayParameters, new int[1]
            {
                level
            });

            for (int i = 0; i < GetLicksCount(); i++)
            {
                GetLick(i).stars = 0;
            }

            LanleTor.Instance.GetExerciseSong().GetWelEvaluator().UseAutoPauseForAllEvents = false;
            StartOfSong();
        }
        ).AddTo(this);
    }

        /// <summary>
        /// Prepares a run of the current lick. The pass mark is refreshed only when exercise data
        /// is loaded; otherwise the previous value stays. The stars of this lick and of all later
        /// licks are cleared before the star view is told to redraw.
        /// </summary>
        private void Reset()
    {
        amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;
        if (MainGameplayController.Instance.LoadedExerciseData != null)
        {
            lickMaxCorrect = MainGameplayController.Instance.LoadedExerciseData.PartInfoById(level).EventCount;
        }
        CurrentSpeed = GetLick(level).min;
        for (int i = level; i < GetLicksCount(); i++)
        {
            GetLick(i).stars = 0;
        }
        SetStarBar();
    }

    /// <summary>
    /// The speed for a tempo index is min + tempo × step, capped at max. For example, min 60, step
    /// 10 and tempo 3 give 90, or 85 if max is 85. Counters are cleared and the part restarts at
    /// the new speed.
    /// </summary>
    public void SetSelectedTempo(int tempo)
    {
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().UseAutoPauseForAllEvents = false;
        CurrentSpeed = GetLick(level).min + tempo * GetLick(level).step;
        if ((float)CurrentSpeed > GetLick(level).max)
        {
            CurrentSpeed = (int)GetLick(level).max;
        }
        amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;
        LanleTor.DspLocator.GetPlaybackDsp().SetPlaybackSpeed((float)CurrentSpeed * 0.01f);
        if (ForceOnSetProgress != null)
        {
            ForceOnSetProgress(tempo);
        }
        MainGameplayController.Instance.Restart();
    }

    /// <summary>
    /// Advances only when the current lick has at least one star; on the last available lick it
    /// shows the end screen instead. The new lick starts at its minimum speed, and the part switch
    /// waits for ExitMainGameplay to emit.
    /// </summary>
    public void NextLick()
    {
        if (GetAmountOfStarsEarned() < 1)
        {
            MGNotificationMenuPage.Show("You need 1 or more stars to skip to the next lick");
            return;
        }
        if (GetAmountOfStarsEarned() >= 1 && !NextLickAvailable())
        {
            // reachedEnd is true only while the final lick still has no stars.
            MiniGameMain.Instance.EndScreenConditions.reachedEnd = (GetLick(GetLicksCount() - 1).stars <= 0);
            if (OnShowEndScreen != null)
            {
                OnShowEndScreen();
            }
            return;
        }
        level++;
        amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;
        CurrentSpeed = GetLick(level).min;
        for (int i = level; i < GetLicksCount(); i++)
        {
            GetLick(i).stars = 0;
        }
        SetStarBar();
        MainGameplayController.Instance.ExitMainGameplay().Subscribe(_ =>
        {
            SongPlayParameters songPlayParameters = new SongPlayParameters
            {
                UseGentleTimingTextsOverride = true
            };
            SongDataManager.Instance.GetSyllabusSong(MiniGameMain.Instance.SongId).TrySetActivePartTask(songPlayParameters, new int[1]
            {
                level
            });
            // A lick without a present screen shows its title as a notification instead.
            if (!GetLick(level).show)
            {
                MGNotificationMenuPage.Show(GetLick(level).title, string.Empty);
            }
            if (OnPlayNextLick != null)
            {
                OnPlayNextLick();
            }
            MGNotificationMenuPage.Hide();
        }
        ).AddTo(this);
    }

    /// <summary>
    /// Runs at every part start. A lick flagged show pauses play and hands its title, text and
    /// video to the present-text listener; play resumes through OnHidePresentScreen. Any other lick
    /// starts playing at once.
    /// </summary>
    private void StartOfSong()
    {
        Reset();
        LanleTor.DspLocator.GetPlaybackDsp().SetPlaybackSpeed((float)CurrentSpeed * 0.01f);
        if (GetLick(level).show)
        {
            PauseGameplay();
            if (OnShowPresentText != null)
            {
                // The lick menu is hidden only when a present-text listener exists.
                MGLickMenuPage.ShowUI(state: false);
                OnShowPresentText(new MiniGames.PresentTextData(GetLick(level).title, GetLick(level).text, GetLick(level).video));
            }
            if (InstrumentSettings.LegacyCurrentInstrument == Instrument.Piano && MiniGameMain.MiniGameType == MiniGames.MiniGameKind.Lick_Play)
            {
                PianoKeysMenuPage.Hide();
            }
            return;
        }
        PlayGameplay();
    }

    /// <summary>
    /// Decides what follows a finished run. With the auto speeder off, the part simply restarts.
    /// Below max, or at max without a pass, a pass steps the speed and a miss reports the
    /// shortfall, and then the part repeats. Otherwise play moves to the next lick when the stars
    /// allow it, or the end screen is shown.
    /// </summary>
    public void EndOfPartReached()
    {
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().UseAutoPauseForAllEvents = false;
        if (!MenuPage<MGLickMenuPage>.Instance.AutoSpeederToggle.ToggledOn)
        {
            MainGameplayController.Instance.Restart();
            return;
        }
        // With lickMaxCorrect 10 the pass mark is 8. Speed 90 of max 100 with 8 correct steps up
        // to 100; at 100 with 7 correct, the run repeats at 100.
        if ((float)CurrentSpeed < GetLick(level).max || ((float)CurrentSpeed == GetLick(level).max && amountOfCorrectAnswers < (int)((float)lickMaxCorrect * 0.8f)))
        {
            if (amountOfCorrectAnswers >= (int)((float)lickMaxCorrect * 0.8f))
            {
                CurrentSpeed += GetLick(level).step;
                if ((float)CurrentSpeed > GetLick(level).max)
                {
                    CurrentSpeed = (int)GetLick(level).max;
                }
                AmountOfStars();
                amountOfCorrectAnswers = 0;
                amountOfWrongAnswers = 0;
                LanleTor.DspLocator.GetPlaybackDsp().SetPlaybackSpeed((float)CurrentSpeed * 0.01f);
                MGNotificationMenuPage.Show("Good! Speeding up! " + CurrentSpeed + "%");
            }
            else
            {
                // Shortfall to the pass mark: a mark of 8 with 5 correct gives 3. The singular
                // wording is used for exactly 1.
                int amountOfCorrectDiff = (int)((float)lickMaxCorrect * 0.8f) - amountOfCorrectAnswers;
                if (amountOfCorrectDiff == 1)
                {
                    MGNotificationMenuPage.Show("You need " + amountOfCorrectDiff + " more right note to pass to the next speed.", string.Empty);
                    // At top speed, a second message without the next-speed wording is shown after
                    // the first.
                    if ((float)CurrentSpeed == GetLick(level).max)
                    {
                        MGNotificationMenuPage.Show("You need " + amountOfCorrectDiff + " more right note to pass.", string.Empty);
                    }
                }
                else
                {
                    MGNotificationMenuPage.Show("You need " + amountOfCorrectDiff + " more right notes to pass to the next speed.", string.Empty);
                    if ((float)CurrentSpeed == GetLick(level).max)
                    {
                        MGNotificationMenuPage.Show("You need " + amountOfCorrectDiff + " more right notes to pass.", string.Empty);
                    }
                }
                // Only the correct count is cleared here, so wrong notes keep adding up across
                // retries until a pass, a tempo pick or a new lick.
                amountOfCorrectAnswers = 0;
            }
            MainGameplayController.Instance.Restart();
            SetProgressBar();
            // Step mode is applied again half a second after the restart.
            StartCoroutine(SetStepMode());
        }
        else if (NextLickAvailable())
        {
            // A pass here steps the speed and rates the stars once more before the lick is left.
            if (amountOfCorrectAnswers >= (int)((float)lickMaxCorrect * 0.8f))
            {
                CurrentSpeed += GetLick(level).step;
                AmountOfStars();
                if ((float)CurrentSpeed > GetLick(level).max)
                {
                    CurrentSpeed = (int)GetLick(level).max;
                }
            }
            // A lick that still has no stars stops play and ends the game with reachedEnd false;
            // otherwise NextLick advances.
            if (GetLick(level).stars <= 0)
            {
                MainGameplayController.Instance.Stop();
                GetLick(level).stars = 0;
                MiniGameMain.Instance.EndScreenConditions.reachedEnd = false;
                if (OnShowEndScreen != null)
                {
                    OnShowEndScreen();
                }
            }
            else
            {
                NextLick();
            }
        }
        else if (amountOfCorrectAnswers >= (int)((float)lickMaxCorrect * 0.8f))
        {
            CurrentSpeed += GetLick(level).step;
            AmountOfStars();
            if ((float)CurrentSpeed > GetLick(level).max)
            {
                CurrentSpeed = (int)GetLick(level).max;
            }
            MiniGameMain.Instance.EndScreenConditions.reachedEnd = (GetLick(GetLicksCount() - 1).stars <= 0);
            if (OnShowEndScreen != null)
            {
                OnShowEndScreen();
            }
        }
        else if (GetLick(level).stars <= 0)
        {
            GetLick(level).stars = 0;
            MiniGameMain.Instance.EndScreenConditions.reachedEnd = false;
            if (OnShowEndScreen != null)
            {
                OnShowEndScreen();
            }
        }
        else
        {
            MiniGameMain.Instance.EndScreenConditions.reachedEnd = (GetLick(GetLicksCount() - 1).stars <= 0);
            if (OnShowEndScreen != null)
            {
                OnShowEndScreen();
            }
        }
    }

    /// <summary>
    /// These counts feed the pass check in EndOfPartReached.
    /// </summary>
    private void CorrectPlayed(object sender, EventArgs args)
    {
        amountOfCorrectAnswers++;
    }

    private void WrongPlayed(object sender, EventArgs args)
    {
        amountOfWrongAnswers++;
    }

    /// <summary>
    /// The DSP is checked for null first; OnDestroy is the only caller.
    /// </summary>
    private void ResetPlaybackSpeed()
    {
        if (LanleTor.DspLocator.GetPlaybackDsp() != null)
        {
            LanleTor.DspLocator.GetPlaybackDsp().SetPlaybackSpeed(1f);
        }
    }

    private void PauseGameplay()
    {
        MainGameplayController.Instance.Pause(true, true);
    }

    private void PlayGameplay()
    {
        MainGameplayController.Instance.Play();
        StartCoroutine(SetStepMode());
    }

    /// <summary>
    /// Applies the lick's stepMode to the evaluator's auto-pause half a second after play starts or
    /// restarts; other paths set it to false at once.
    /// </summary>
    private IEnumerator SetStepMode()
    {
        yield return new WaitForSeconds(0.5f);
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().UseAutoPauseForAllEvents = GetLick(level).stepMode;
    }

    /// <summary>
    /// Compares CurrentSpeed with the thresholds GetStars(n) + the lick's target, from n = 3 down.
    /// Passing threshold 3 gives 4 stars, passing threshold 0 gives 1, and otherwise the result is
    /// 0. The comparisons are strict, so a speed exactly at a threshold earns the lower count. For
    /// example, with thresholds 80 for n = 1 and 90 for n = 2, speed 85 earns 2 stars. The result
    /// replaces the lick's earlier stars.
    /// </summary>
    private void AmountOfStars()
    {
        MiniGameMain instance = MiniGameMain.Instance;
        if (instance.MiniGameController.GetStars(3) + GetLick(level).target < CurrentSpeed)
        {
            GetLick(level).stars = 4;
        }
        else if (instance.MiniGameController.GetStars(2) + GetLick(level).target < CurrentSpeed)
        {
            GetLick(level).stars = 3;
        }
        else if (instance.MiniGameController.GetStars(1) + GetLick(level).target < CurrentSpeed)
        {
            GetLick(level).stars = 2;
        }
        else if (instance.MiniGameController.GetStars(0) + GetLick(level).target < CurrentSpeed)
        {
            GetLick(level).stars = 1;
        }
        else
        {
           GetLick(level).stars = 0;
        }
    }

    private void SetStarBar()
    {
        if (OnSetStarts != null)
        {
            OnSetStarts();
        }
    }

    private void SetProgressBar()
    {
        if (OnSetProgress != null)
        {
            OnSetProgress();
        }
    }

    /// <summary>
    /// Indexes ListOfLicks directly, so level must be in range.
    /// </summary>
    private MiniGames.LickData GetLick(int level)
    {
        return MiniGameMain.Instance.ListOfLicks[level];
    }

    /// <summary>
    /// Returns 0 when MiniGameMain no longer exists, which turns the clearing loops into no-ops.
    /// </summary>
    private int GetLicksCount()
    {
        return (!(MiniGameMain.Instance != null)) ? 0 : MiniGameMain.Instance.ListOfLicks.Count;
    }

    /// <summary>
    /// True while both another lick and another time section follow. For example, 4 licks and 6
    /// sections allow advancing from levels 0 to 2. It is false while no exercise data is loaded.
    /// </summary>
    public bool NextLickAvailable()
    {
        if (MainGameplayController.Instance.LoadedExerciseData == null)
        {
            return false;
        }
        return level < GetLicksCount() - 1 && level < MainGameplayController.Instance.LoadedExerciseData.TimeSections.Count - 1;
    }

    /// <summary>
    /// Stars stored on the current lick, 0 to 4, read by the menu, slider and star views.
    /// </summary>
    public int GetAmountOfStarsEarned()
    {
        return GetLick(level).stars;
    }
}
