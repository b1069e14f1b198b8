/*
 * Drives the speed training of a lick minigame, where each lick in MiniGameMain's listOfLicks has
 * a min, max and step speed and the player must hit 80% of the part's notes to move up one step.
 * Awake hooks menu, gameplay and scoring events, and ScoreCalculator's events feed the
 * correct-note count. When MainGameplayController reports the end of a part, EndOfPartReached
 * speeds up, repeats, moves to the next lick or opens the end screen. Stars per lick come from
 * comparing CurrentSpeed with thresholds, and static events tell UI such as the star row to
 * redraw.
 */
using System;
using System.Collections;
using LanleTor;
using UniRx;
using UnityEngine;
using static MiniGame;

public class MGLickLogic : MonoBehaviour
{
    /// <summary>
    /// Static events raised for UI listeners; because they are static, each subscriber must remove
    /// itself on destroy, as MGStarsLogic does. OnSetStarts fires when stars are cleared,
    /// OnSetProgress after a repeated or faster attempt, and ForceOnSetProgress carries the tempo
    /// index chosen in SetSelectedTempo.
    /// </summary>
    public static Action OnSetStarts;
    public static Action OnSetProgress;
    public static Action<int> ForceOnSetProgress;
    public static Action OnPlayNextLick;
    public static Action OnShowEndScreen;
    public static Action<MiniGame.TutorialInfo> OnShowPresentText;

    /// <summary>
    /// Playback speed in percent of normal: it is multiplied by 0.01 before SetPlaybackSpeed, so 75
    /// plays at 0.75x, and every raise is clamped to the current lick's max.
    /// </summary>
    public int CurrentSpeed;

    /// <summary>
    /// The pass threshold is (int)(lickMaxCorrect * 0.8), so 17 notes need 13 correct. Reset
    /// refreshes it only when exercise data is loaded, otherwise it keeps its previous value, and 0
    /// gives a threshold of 0 that every run meets.
    /// </summary>
    private int lickMaxCorrect;
    private int amountOfCorrectAnswers;
    private int amountOfWrongAnswers;
    /// <summary>
    /// Index of the current lick in listOfLicks, also used as the exercise part id and as the only
    /// entry of the part array passed to SongLoader.PlaySong.
    /// </summary>
    private int level;

    /// <summary>
    /// Each subscription here has a matching removal in OnDestroy; keep both lists in step when one
    /// changes.
    /// </summary>
    private void Awake()
    {
        MiniGameMain.OnShow_PauseMenu += PauseGameplay;

        MiniGamePresentMenu.OnHidePresentScreen += PlayGameplay;
        MiniGamePauseMenu.OnResume_Pressed += PlayGameplay;

        PauseMenuPage.OnRestart_Pressed += ResetLevelDefault;
        MiniGameEndMenu.OnRestart_Pressed += ResetLevelDefault;

        MiniGameEndMenu.OnRestartPart_Pressed += ResetLevel;

        MainGameplayController.OnBeginningOfPart_MiniGame += StartOfSong;

        MainGameplayController.OnEndOfPart_MiniGame += EndOfPartReached;

        ScoreCalculator.CorrectPlayed += CorrectPlayed;
        ScoreCalculator.WrongPlayed += WrongPlayed;
    }

    /// <summary>
    /// Turns step mode off and sets playback back to 1.0x on the shared exercise song and track,
    /// then unsubscribes so static events no longer call into this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(false);

        ResetPlaybackSpeed();

        MiniGameMain.OnShow_PauseMenu -= PauseGameplay;

        MiniGamePresentMenu.OnHidePresentScreen -= PlayGameplay;
        MiniGamePauseMenu.OnResume_Pressed -= PlayGameplay;

        PauseMenuPage.OnRestart_Pressed -= ResetLevelDefault;
        MiniGameEndMenu.OnRestart_Pressed -= ResetLevelDefault;

        MiniGameEndMenu.OnRestartPart_Pressed -= ResetLevel;

        MainGameplayController.OnBeginningOfPart_MiniGame -= StartOfSong;

        MainGameplayController.OnEndOfPart_MiniGame -= EndOfPartReached;

        ScoreCalculator.CorrectPlayed -= CorrectPlayed;
        ScoreCalculator.WrongPlayed -= WrongPlayed;
    }

    /// <summary>
    /// Restart from the pause or end menu goes back to the first lick.
    /// </summary>
    private void ResetLevelDefault()
    {
        ResetLevel(0);
    }

    /// <summary>
    /// Restarts from the lick at index value: leaves gameplay, reloads the syllabus song for that
    /// part, clears stars on every lick (Reset later clears only from level onward), restarts the
    /// controller and runs StartOfSong. AddTo ties the subscription's lifetime to this component.
    /// </summary>
    private void ResetLevel(int value)
    {
        level = value;

        SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay(); Observable.ReturnUnit().Subscribe(_ =>
        {
            var song = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(SingletonBehaviour<MiniGameMain>.Instance.SongId);

            SongLoader.PlaySong(song, false, false, true, new[]{level});

            for (int i = 0; i < GetLicksCount(); i++)
            {
                GetLick(i).stars = 0;
            }

            LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(false);

            SingletonBehaviour<MainGameplayController>.Instance.Restart();

            StartOfSong();

        }).AddTo(this);
    }

    /// <summary>
    /// Prepares a fresh attempt at the current lick: zeroes both counters, reads the part's note
    /// count, drops CurrentSpeed to the lick's min and zeroes stars of this and every later lick
    /// while earlier licks keep theirs, then raises OnSetStarts so the star row clears.
    /// </summary>
    private void Reset()
    {
        amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;

        if (SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseData != null)
        {
            lickMaxCorrect = LanleTor.Instance.GetExerciseSong().Exercise.PartInfoById(level).NonMetaEventCount;
        }

        CurrentSpeed = GetLick(level).min;

        for (int i = level; i < GetLicksCount(); i++)
        {
            GetLick(i).stars = 0;
        }

        SetStarBar();
    }

    /// <summary>
    /// Jumps to a tempo index chosen by the player: speed = min + index * step, clamped to max, so
    /// min 50, step 10 and index 3 give 80, or 70 when max is 70. Counters reset so the attempt
    /// starts over at that speed.
    /// </summary>
    public void SetSelectedTempo(int speed)
    {
        LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(false);

        CurrentSpeed = GetLick(level).min + speed * GetLick(level).step;

        if (CurrentSpeed > GetLick(level).max)
        {
            CurrentSpeed = GetLick(level).max;
        }

        amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;

        LanleTor.Instance.GetExerciseAudioTrack().SetPlaybackSpeed(CurrentSpeed * 0.01f);

        ForceOnSetProgress?.Invoke(speed);

        SingletonBehaviour<MainGameplayController>.Instance.Restart();
    }

    /// <summary>
    /// Requires at least one star on the current lick; with no next lick available it opens the end
    /// screen instead, with reachedEnd true only when the last lick still has no stars.
    /// </summary>
    public void NextLick()
    {
        //error
        if (GetAmountOfStarsEarned() < 1)
        {
            MGNotificationMenuPage.Show("You need 1 or more stars to skip to the next lick", null);
            return;
        }

        if (GetAmountOfStarsEarned() >= 1 && !NextLickAvailable())
        {
            MiniGameMain.Instance.endScreenConditions.reachedEnd = GetLick(GetLicksCount() - 1).stars <= 0;

            OnShowEndScreen?.Invoke();

            return;
        }

        // The new lick starts at its min speed with zeroed counters and zeroed stars from this
        // lick onward, as in Reset, before the song is reloaded for the new part.
        level++;

        amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;

        CurrentSpeed = GetLick(level).min;

        for (int i = level; i < GetLicksCount(); i++)
        {
            GetLick(i).stars = 0;
        }

        SetStarBar();

        SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay(); Observable.ReturnUnit().Subscribe(_ =>
        {
            var song = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(SingletonBehaviour<MiniGameMain>.Instance.SongId);

            SongLoader.PlaySong(song, false, false, true, new[]{level});

            // Licks without the show flag get only their title as a notification instead of the
            // present screen; it is hidden again after OnPlayNextLick listeners have run.
            if (!GetLick(level).show)
            {
                MGNotificationMenuPage.Show(GetLick(level).title, string.Empty);
            }

            OnPlayNextLick?.Invoke();

            MGNotificationMenuPage.Hide();

        }).AddTo(this);
    }

    /// <summary>
    /// Runs at the beginning of each part: resets state, applies the lick's min speed, then either
    /// pauses behind the present screen, which resumes play through OnHidePresentScreen, or plays
    /// straight away.
    /// </summary>
    private void StartOfSong()
    {
        Reset();

        LanleTor.Instance.GetExerciseAudioTrack().SetPlaybackSpeed(CurrentSpeed * 0.01f);

        if (GetLick(level).show)
        {
            PauseGameplay();

            // The lick UI is hidden only when some listener will show the present text.
            if (OnShowPresentText != null)
            {
                MGLickMenuPage.ShowUI(false);
                OnShowPresentText(new MiniGame.TutorialInfo(GetLick(level).title, GetLick(level).text, GetLick(level).video));
            }

            // Piano keys are hidden while the present screen is up, only for piano in the
            // Lick_Play game type.
            if (ProfileManager.CurrentInstrument == Instrument.Piano && MiniGameMain.gameType == MiniGame.Content.Lick_Play)
            {
                PianoKeysMenuPage.Hide();
            }
        }
        else
        {
            PlayGameplay();
        }
    }


    /// <summary>
    /// Decides what follows a finished pass over the part. With the auto speeder off, only stars
    /// are rated and the part restarts at the same speed. Otherwise the first branch handles runs
    /// below max and failed runs at max: a pass raises speed by one step, a fail reports the
    /// missing notes. The else branch handles a passed run at max: go to the next lick, or open the
    /// end screen when there is none or no star was earned.
    /// </summary>
    public void EndOfPartReached()
    {
        LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(false);

        if (!MGLickMenuPage.Instance.AutoSpeederToggle.ToggledOn)
        {
            AmountOfStars();
            SingletonBehaviour<MainGameplayController>.Instance.Restart();
            StartCoroutine(SetStepMode());
            return;
        }

        //SPEED UP LICK //START AGAIN LICK
        if (CurrentSpeed < GetLick(level).max || (CurrentSpeed == GetLick(level).max && amountOfCorrectAnswers < (int)(lickMaxCorrect * .8f)))
        {
            if (amountOfCorrectAnswers >= (int)(lickMaxCorrect * .8f))
            {
                CurrentSpeed += GetLick(level).step;

                if (CurrentSpeed > GetLick(level).max)
                {
                    CurrentSpeed = GetLick(level).max;
                }

                // Rated after the clamp, so the stars match the new speed.
                AmountOfStars();

                amountOfCorrectAnswers = 0;
                amountOfWrongAnswers = 0;

                LanleTor.Instance.GetExerciseAudioTrack().SetPlaybackSpeed(CurrentSpeed * 0.01f);

                MGNotificationMenuPage.Show($"Good! Speeding up! {CurrentSpeed}%", null);
            }
            else
            {
                // Notes still missing, e.g. threshold 13 with 10 correct gives 3; the text picks
                // singular or plural, and at max speed a second message without "to the next
                // speed" is shown after the first.
                var CondicionalConvert = (int)(lickMaxCorrect * .8f) - amountOfCorrectAnswers;

                if (CondicionalConvert == 1)
                {
                    MGNotificationMenuPage.Show($"You need {CondicionalConvert} more right note to pass to the next speed.", string.Empty);

                    if (CurrentSpeed == GetLick(level).max)
                    {
                        MGNotificationMenuPage.Show($"You need {CondicionalConvert} more right note to pass.", string.Empty);
                    }
                }
                else
                {
                    MGNotificationMenuPage.Show($"You need {CondicionalConvert} more right notes to pass to the next speed.", string.Empty);

                    if (CurrentSpeed == GetLick(level).max)
                    {
                        MGNotificationMenuPage.Show($"You need {CondicionalConvert} more right notes to pass.", string.Empty);
                    }
                }

                // Only the correct count is cleared here; the wrong count carries into the next
                // run.
                amountOfCorrectAnswers = 0;
            }
            SingletonBehaviour<MainGameplayController>.Instance.Restart();
            SetProgressBar();
            // Step mode was turned off at the start of this method and is set again from the
            // lick's flag after the half-second delay.
            StartCoroutine(SetStepMode());
        }
        else
        { 
            //AVAILBLE NEXT LICK
            if (NextLickAvailable())
            {
                if (amountOfCorrectAnswers >= (int)(lickMaxCorrect * .8f))
                {
                    CurrentSpeed += GetLick(level).step;

                    // Rated before the clamp, so with max 70 and step 10 the rating uses 80.
                    AmountOfStars();

                    if (CurrentSpeed > GetLick(level).max)
                    {
                        CurrentSpeed = GetLick(level).max;
                    }
                }

                // A lick with no star cannot lead to the next one: gameplay stops and the end
                // screen opens with reachedEnd false.
                if (GetLick(level).stars <= 0)
                {
                    SingletonBehaviour<MainGameplayController>.Instance.Stop();
                    GetLick(level).stars = 0;

                    SingletonBehaviour<MiniGameMain>.Instance.endScreenConditions.reachedEnd = false;

                    OnShowEndScreen?.Invoke();
                    return;
                }

                // NextLick checks stars and availability again and reloads the song for the next
                // part.
                NextLick();
            } 
            //THE END LICK
            else if (amountOfCorrectAnswers >= (int)(lickMaxCorrect * .8f))
            {
                CurrentSpeed += GetLick(level).step;

                AmountOfStars();

                if (CurrentSpeed > GetLick(level).max)
                {
                    CurrentSpeed = GetLick(level).max;
                }

                // reachedEnd is true only when the last lick in the list has no stars.
                MiniGameMain.Instance.endScreenConditions.reachedEnd = GetLick(GetLicksCount() - 1).stars <= 0;

                OnShowEndScreen?.Invoke();
            }
            else if (GetLick(level).stars <= 0)
            {
                GetLick(level).stars = 0;

                MiniGameMain.Instance.endScreenConditions.reachedEnd = false;

                OnShowEndScreen?.Invoke();
            }
            else
            {
                MiniGameMain.Instance.endScreenConditions.reachedEnd = GetLick(GetLicksCount() - 1).stars <= 0;

                OnShowEndScreen?.Invoke();
            }
        }
    }

    /// <summary>
    /// Counted per correct note from ScoreCalculator and compared with the threshold when the part
    /// ends.
    /// </summary>
    private void CorrectPlayed(object sender, EventArgs e)
    {
        amountOfCorrectAnswers++;
    }

    private void WrongPlayed(object sender, EventArgs e)
    {
        amountOfWrongAnswers++;
    }

    /// <summary>
    /// Skips the reset when there is no exercise audio track.
    /// </summary>
    private void ResetPlaybackSpeed()
    {
        if (LanleTor.Instance.GetExerciseAudioTrack() != null)
        {
            LanleTor.Instance.GetExerciseAudioTrack().SetPlaybackSpeed(1.0f);
        }
    }

    private void PauseGameplay()
    {
        MainGameplayController.Instance.Pause(true);
    }

    /// <summary>
    /// Serves both the present screen closing and the pause menu's resume; step mode is reapplied
    /// after SetStepMode's delay.
    /// </summary>
    private void PlayGameplay()
    {
        MainGameplayController.Instance.Play();

        StartCoroutine(SetStepMode());
    }

    /// <summary>
    /// level is read after the half-second wait, so a lick change during the delay applies the new
    /// lick's stepMode flag.
    /// </summary>
    private IEnumerator SetStepMode()
    {
        yield return new WaitForSeconds(0.5f);

        LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(GetLick(level).stepMode);
    }

    /// <summary>
    /// Compares CurrentSpeed with four thresholds, each GetStars(n) plus the lick's target, from
    /// highest down; the first one it strictly exceeds wins, so a speed equal to a threshold earns
    /// the lower rating. Example: with GetStars(1) + target at 60 and GetStars(2) + target at 70, a
    /// speed of 65 gives 2 stars.
    /// </summary>
    private void AmountOfStars()
    {
        MiniGameMain miniGameMain = MiniGameMain.Instance;

        //stars limit of each lick
        if (miniGameMain.miniGameController.GetStars(3) + GetLick(level).target < CurrentSpeed)
        {
            GetLick(level).stars = 4;
        }
        else if (miniGameMain.miniGameController.GetStars(2) + GetLick(level).target < CurrentSpeed)
        {
            GetLick(level).stars = 3;
        }
        else if (miniGameMain.miniGameController.GetStars(1) + GetLick(level).target < CurrentSpeed)
        {
            GetLick(level).stars = 2;
        }
        else if (miniGameMain.miniGameController.GetStars(0) + GetLick(level).target < CurrentSpeed)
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
        OnSetStarts?.Invoke();
    }

    private void SetProgressBar()
    {
        OnSetProgress?.Invoke();
    }

    #region MiniGameMainData
    /// <summary>
    /// No bounds check: value must be a valid index into listOfLicks, and MiniGameMain must exist.
    /// </summary>
    private MiniGame.SpeedExercise GetLick(int value)
    {
        return SingletonBehaviour<MiniGameMain>.Instance.listOfLicks[value];
    }

    /// <summary>
    /// Returns 0 when there is no MiniGameMain, so loops over licks do nothing.
    /// </summary>
    private int GetLicksCount()
    {
        return SingletonBehaviour<MiniGameMain>.Instance != null ? SingletonBehaviour<MiniGameMain>.Instance.listOfLicks.Count : 0;
    }
    #endregion

    #region Exposed Fields
    /// <summary>
    /// Needs exercise data and a level below both the last lick index and the last time section
    /// index: with 5 licks and 4 time sections, level must be below 3.
    /// </summary>
    public bool NextLickAvailable()
    {
        if (SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseData == null)
        {
            return false;
        }

        return level < GetLicksCount() - 1 && level < SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseData.TimeSections.Count - 1;
    }

    /// <summary>
    /// Returns the stored rating of the current lick, 0 to 4; read by MGStarsLogic and NextLick.
    /// </summary>
    public int GetAmountOfStarsEarned()
    {
        return GetLick(level).stars;
    }
    #endregion
}
