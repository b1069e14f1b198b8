/*
 * Runs a speed-training mini game. Each lick, an exercise part, is replayed at rising playback
 * speeds until its repeat budget runs out or it is passed at top speed. It listens to static
 * events from the menus, the gameplay controller and the score calculator, and counts correct and
 * wrong notes for each pass. At every end of part it decides whether to speed up, retry, advance
 * to the next lick or show the end screen. It reports to the UI through its own static events.
 * Level index, speed and answer counts are shared across methods, and star ratings are written
 * back into MiniGameMain's lick list.
 */
using System.Collections;
using System.Linq;
using LanleTor;
using UnityEngine;
using UnityEngine.UI;

public class MiniGameLickLogic : MonoBehaviour
{
    #region events

    /// <summary>
    /// Every event below is static and may have no subscribers, so each raise in this class is
    /// guarded by a null check.
    /// </summary>
    public delegate void ValueDelegate<T>(T value);
    /// <summary>
    /// Carries the four star speed thresholds plus the current lick's min and max, raised only from
    /// SetStarBar.
    /// </summary>
    public static event ValueDelegate<MiniGame.StarThresholds> OnSetStarts;

    /// <summary>
    /// Raised after a retry pass with the new speed; the _Force variant is raised from SetStarBar
    /// when the bar is rebuilt for a lick.
    /// </summary>
    public static event ValueDelegate<int> OnSetProgress;

    public static event ValueDelegate<int> OnSetProgress_Force;

    /// <summary>
    /// Carries the current lick's repeat count, raised on init, reset and lick change.
    /// </summary>
    public static event ValueDelegate<int> OnSetMaxRepeats;

    public delegate void RepeatsDelegate();

    public static event RepeatsDelegate OnResetRepeats;

    public static event RepeatsDelegate OnAddRepeats;

    public delegate void EndScreenDelegate();

    public static event EndScreenDelegate OnShowEndScreen;

    public delegate void PresentDelegate<T>(T value);

    public static event PresentDelegate<MiniGame.TutorialInfo> OnShowPresent_Text;

    #endregion

    #region members

    public GameObject micLevelGO;
    public GameObject scoreGO;
    public GameObject starBarGO;
    public GameObject notificationGO;
    public GameObject handGO;

    /// <summary>
    /// Speed as a percentage: it is multiplied by 0.01 for the audio track, so 75 plays at 0.75x.
    /// It starts at the lick's min, grows by step and is clamped to max.
    /// </summary>
    public int currentSpeed = 0;
    /// <summary>
    /// Finished passes of the current lick, compared against the lick's repeat value in
    /// EndOfPartReached.
    /// </summary>
    public int amountOfRepeats = 0;

    /// <summary>
    /// Non-meta event count of the current part; a pass needs (int)(lickMaxCorrect * 0.8), e.g. 23
    /// gives (int)18.4 = 18 correct notes.
    /// </summary>
    private int lickMaxCorrect;
    /// <summary>
    /// Incremented by the ScoreCalculator handlers; the correct count is cleared after every pass,
    /// so each pass is judged on its own.
    /// </summary>
    int amountOfCorrectAnswers;
    int amountOfWrongAnswers;

    /// <summary>
    /// Used both as the index into listOfLicks and as the exercise part id, so the two must line
    /// up.
    /// </summary>
    private int level;

    #endregion

    #region unity

    /// <summary>
    /// Subscriptions are to static events, so OnDestroy must remove each one or the events keep
    /// calling into a destroyed object.
    /// </summary>
    private void Awake()
    {
        MiniGameMain.OnShow_PauseMenu += PauseGameplay;

        MiniGamePresentMenu.OnHidePresentScreen += PlayGameplay;
        MiniGamePauseMenu.OnResume_Pressed += PlayGameplay;
        MiniGamePauseMenu.OnRestart_Pressed += ResetLevelDefault;

        MiniGameEndMenu.OnRestart_Pressed += ResetLevelDefault;
        MiniGameEndMenu.OnRestartPart_Pressed += ResetLevelFromPart;

        MainGameplayController.OnBeginningOfPart_MiniGame += StartOfSong;
        MainGameplayController.OnEndOfPart_MiniGame += EndOfPartReached;

        ScoreCalculator.CorrectPlayed += CorrectPlayed;
        ScoreCalculator.WrongPlayed += WrongPlayed;
    }

    /// <summary>
    /// Step mode is switched off and playback speed restored before unsubscribing, so the audio
    /// track is not left slowed after the game closes.
    /// </summary>
    void OnDestroy()
    {
        LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(false);
        ResetPlaybackSpeed();

        MiniGameMain.OnShow_PauseMenu -= PauseGameplay;

        MiniGamePresentMenu.OnHidePresentScreen -= PlayGameplay;
        MiniGamePauseMenu.OnResume_Pressed -= PlayGameplay;
        MiniGamePauseMenu.OnRestart_Pressed -= ResetLevelDefault;

        MiniGameEndMenu.OnRestart_Pressed -= ResetLevelDefault;
        MiniGameEndMenu.OnRestartPart_Pressed -= ResetLevelFromPart;

        MainGameplayController.OnBeginningOfPart_MiniGame -= StartOfSong;
        MainGameplayController.OnEndOfPart_MiniGame -= EndOfPartReached;

        ScoreCalculator.CorrectPlayed -= CorrectPlayed;
        ScoreCalculator.WrongPlayed -= WrongPlayed;
    }

    void Start()
    {
        Init();
    }

    #endregion

    #region init

    /// <summary>
    /// Init GUI and reset gameplay
    /// </summary>
    void Init()
    {
        // Instantiates the UI prefabs under child anchors found by path, with a layout that
        // depends on the instrument, then publishes star thresholds and repeat limits for the lick
        // at the current level.
        GameObject go = null;

        //Score
        go = Object.Instantiate(scoreGO) as UnityEngine.GameObject;

        if (MiniGameMain.syllabus == Instrument.Piano)
        {
            go.transform.parent = transform.Find(MiniGame.pathRightTop).transform;
            go.transform.localPosition = new Vector3(-550f, -15f);
        }
        else
        {
            go.transform.parent = transform.Find(MiniGame.pathBottom).transform;
            go.transform.localPosition = new Vector3(-330f, 200f);
        }

        go.transform.localScale = Vector3.one;


        //StarsBar
        go = Object.Instantiate(starBarGO) as UnityEngine.GameObject;

        // Aspect ratio; on piano a ratio strictly between 1.3 and 1.35 (4:3 is 1.333) moves the
        // star bar 220 units left.
        float swipe = Screen.width / (Screen.height * 1.0f);

        if (swipe > 1.3f && swipe < 1.35f && MiniGameMain.syllabus == Instrument.Piano)
        {
            go.transform.parent = transform.Find(MiniGame.pathTop + "/Root").transform;
            go.transform.localPosition = new Vector3(-220f, 0f);
        }
        else
        {
            go.transform.parent = transform.Find(MiniGame.pathTop + "/Root");
            go.transform.localPosition = Vector3.zero;
        }

        go.transform.localScale = Vector3.one;

        //Hand & MicLevel
        if (MiniGameMain.syllabus != Instrument.Piano)
        {
            // The mic level meter and hand are only created for non-piano instruments.
            go = Object.Instantiate(micLevelGO) as UnityEngine.GameObject;
            go.transform.parent = transform.Find(MiniGame.pathLeft).transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            go = Object.Instantiate(handGO) as UnityEngine.GameObject;
            go.transform.parent = transform.Find(MiniGame.pathRightBottom).transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(-120f, 120f, 0f);
        }

        //Notification
        go = Object.Instantiate(notificationGO) as UnityEngine.GameObject;
        go.transform.parent = transform.Find(MiniGame.pathCenter).transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(0f, 200f, 0f);

        SetStarBar();

        if (OnSetMaxRepeats != null)
        {
            OnSetMaxRepeats(GetLick(level).repeat);
        }

        if (OnResetRepeats != null)
        {
            OnResetRepeats();
        }
    }

    #endregion

    #region gameplay

    /// <summary>
    /// Reset the level from defined part.
    /// </summary>
    /// <param name="part">Part to restart from.</param>
    private void ResetLevelFromPart(int part)
    {
        // The part number is passed through unchanged as the level index.
        ResetLevel(part);
    }
    
    /// <summary>
    /// Resets the level.
    /// </summary>
    private void ResetLevelDefault()
    {
        ResetLevel(0);
    }

    /// <summary>
    /// Resets the level entered
    /// </summary>
    /// <param name="level">Level.</param>
    private void ResetLevel(int level)
    {
        // Reloads the song with only this part, clears the stars of every lick (earlier licks too,
        // even when restarting from a later part), then restarts and runs StartOfSong, which
        // zeroes counters and sets the speed to the lick's min.
        this.level = level;

        MainGameplayController.Instance.ExitMainGameplay();
        SongLoader.PlaySong(SongDataManager.Instance.GetSong(MiniGameMain.Instance.SongId), false, false, false, new int[] { level });

        //Reset the stars of every lick to 0
        for (int i = 0; i < GetLicksCount(); i++)
        {
            GetLick(i).stars = 0;
        }

        LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(false);
        MainGameplayController.Instance.Restart();
        StartOfSong();
    }

    void Reset()
    {
        // Counters are cleared here so StartOfSong always begins a lick from scratch.
        amountOfCorrectAnswers = 0;
        amountOfWrongAnswers = 0;
        amountOfRepeats = 0;

        if (MainGameplayController.Instance.LoadedExerciseData != null)
        {
            // Only refreshed when exercise data is loaded; otherwise the previous part's count
            // stays in use.
            lickMaxCorrect = LanleTor.Instance.GetExerciseSong().Exercise.PartInfoById(level).NonMetaEventCount;
        }

        if (OnSetMaxRepeats != null)
        {
            OnSetMaxRepeats(GetLick(level).repeat);
        }

        if (OnResetRepeats != null)
        {
            OnResetRepeats();
        }

        // Speed restarts at the lick's min; StartOfSong applies it to the audio track right after
        // this call.
        currentSpeed = GetLick(level).min;

        SetStarBar();
    }

    void ResetHappend()
    {
        // Resumes play through PlayGameplay, which also reschedules step mode.
        PlayGameplay();
    }

    void NextLevel()
    {
        amountOfRepeats = 0;

        // Incremented before any GetLick call so repeat, min and event count come from the new
        // lick; no bound check here, as EndOfPartReached only calls this when another lick exists.
        level++;

        if (OnSetMaxRepeats != null)
        {
            OnSetMaxRepeats(GetLick(level).repeat);
        }

        if (OnResetRepeats != null)
        {
            OnResetRepeats();
        }

        amountOfCorrectAnswers = 0;

        lickMaxCorrect = LanleTor.Instance.GetExerciseSong().Exercise.PartInfoById(level).NonMetaEventCount;

        currentSpeed = GetLick(level).min;

        SetStarBar();
    }

    void StartOfSong()
    {
        Reset();
        // Applied after Reset so the new lick's min speed is used.
        LanleTor.Instance.GetExerciseAudioTrack().SetPlaybackSpeed(currentSpeed * 0.01f);

        //Show text
        if (GetLick(level).show)
        {
            // Play stays paused until the present screen raises OnHidePresentScreen, which is
            // wired to PlayGameplay in Awake.
            PauseGameplay();//Pause game while showing text
            if (OnShowPresent_Text != null)
            {
                OnShowPresent_Text(new MiniGame.TutorialInfo(GetLick(level).title, GetLick(level).text, GetLick(level).video));
            }
            if (MiniGameMain.syllabus == Instrument.Piano && MiniGameMain.gameType == MiniGame.Content.Lick_Play)
            {
                // Piano keys are hidden while the text is shown in the piano Lick_Play mode.
                PianoKeysUI.ShowPianoKeys(false);
            }
        }
        else
        {
            PlayGameplay();
        }
    }

    public void EndOfPartReached()
    {
        // Step mode is turned off for the pause between passes and turned back on by the
        // SetStepMode coroutine on a retry.
        amountOfRepeats++;
        LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(false);

        // If not final speed reached 
        if (amountOfRepeats < GetLick(level).repeat && (currentSpeed < GetLick(level).max || (currentSpeed == GetLick(level).max && (amountOfCorrectAnswers < (int)(lickMaxCorrect * 0.8f)))))
        {
            //If enough correct notes were played accelerate
            if (amountOfCorrectAnswers >= (int)(lickMaxCorrect * 0.8f))
            {
                // Example with repeat 5, min 60, max 100, step 10 and 20 events (threshold 16): a
                // pass with 17 correct at 60% moves to 70%. Stars are scored before the clamp, so
                // 95 + 10 is rated as 105.
                currentSpeed += GetLick(level).step;
                AmountOfStars();

                if (currentSpeed > GetLick(level).max)
                {
                    currentSpeed = GetLick(level).max;
                }

                amountOfCorrectAnswers = 0;
                amountOfWrongAnswers = 0;
                LanleTor.Instance.GetExerciseAudioTrack().SetPlaybackSpeed(currentSpeed * 0.01f);

                MiniGameNotification.Instance.SetText("Good! Speeding up!", string.Empty + currentSpeed + "%");
            }
            // If more right notes are needed
            else
            {
                //amount of notes that need to be played right
                int amountOfNeededCorrect = (int)(lickMaxCorrect * 0.8f) - amountOfCorrectAnswers;

                if (amountOfNeededCorrect == 1)
                {
                    // With 12 correct against threshold 16 this branch reports 4 more needed;
                    // exactly 1 uses the singular wording.
                    MiniGameNotification.Instance.SetText("You need " + amountOfNeededCorrect + " more right note to pass to the next speed.", string.Empty);

                }
                else
                {
                    MiniGameNotification.Instance.SetText("You need " + amountOfNeededCorrect + " more right notes to pass to the next speed.", string.Empty);
                }

                amountOfCorrectAnswers = 0;
            }

            // The same part is replayed; repeat and progress displays update, and step mode is
            // re-applied after its delay.
            MainGameplayController.Instance.Restart();

            if (OnAddRepeats != null)
            {
                OnAddRepeats();
            }

            SetProgressBar();
            StartCoroutine(SetStepMode());
        }
        else
        {
            //If lick is done switch to next lick
            if (level < GetLicksCount() - 1 && level < MainGameplayController.Instance.LoadedExerciseData.TimeSections.Count - 1)
            {
                // Reached when the repeat budget is spent or the max speed was passed. Another
                // lick exists only if level is below the last index of both the lick list and the
                // loaded time sections; a passing last pass is still credited first.
                if (amountOfCorrectAnswers >= (int)(lickMaxCorrect * 0.8f))
                {
                    currentSpeed += GetLick(level).step;
                    AmountOfStars();

                    if (currentSpeed > GetLick(level).max)
                    {
                        currentSpeed = GetLick(level).max;
                    }

                }


                // A lick finished with no stars ends the game here with reachedEnd false, without
                // advancing.
                if (GetLick(level).stars <= 0)
                {
                    MainGameplayController.Instance.Stop();
                    GetLick(level).stars = 0;
                    MiniGameMain.Instance.endScreenConditions.reachedEnd = false;
                    if (OnShowEndScreen != null)
                    {
                        OnShowEndScreen();
                    }

                    return;
                }

                NextLevel();

                MainGameplayController.Instance.ExitMainGameplay();
                // The song is reloaded holding only the new part, mirroring ResetLevel.
                SongLoader.PlaySong(SongDataManager.Instance.GetSong(MiniGameMain.Instance.SongId), false, false, false, new int[] { level });

                if (!GetLick(level).show)
                {
                    // A lick without text gets its title as a notification instead.
                    MiniGameNotification.Instance.SetText(GetLick(level).title, string.Empty);
                }
            }
            //If all levels were played
            else
            {
                //check if enough notes were played correct
                if (amountOfCorrectAnswers >= (int)(lickMaxCorrect * 0.8f))
                {
                    //Speed up for new max stars display
                    currentSpeed += GetLick(level).step;
                    // On the final lick a passing last pass still raises speed and re-rates stars
                    // before the end screen.
                    AmountOfStars();

                    if (currentSpeed > GetLick(level).max)
                    {
                        currentSpeed = GetLick(level).max;
                    }


                    // reachedEnd is set from the star count of the last lick in the list, true
                    // only when it has none.
                    if (GetLick(GetLicksCount() - 1).stars <= 0)
                    {
                        MiniGameMain.Instance.endScreenConditions.reachedEnd = true;
                    }
                    else
                    {
                        MiniGameMain.Instance.endScreenConditions.reachedEnd = false;
                    }

                    if (OnShowEndScreen != null)
                    {
                        OnShowEndScreen();
                    }
                }
                else
                //if not enough correct answers were played, keep the stars already earned
                {
                    // A failing final pass keeps stars earned by earlier passes; with none the
                    // game ends with reachedEnd false.
                    if (GetLick(level).stars <= 0)
                    {
                        GetLick(level).stars = 0;
                        MiniGameMain.Instance.endScreenConditions.reachedEnd = false;
                        if (OnShowEndScreen != null)
                        {
                            OnShowEndScreen();
                        }

                        return;
                    }

                    if (GetLick(GetLicksCount() - 1).stars <= 0)
                    {
                        MiniGameMain.Instance.endScreenConditions.reachedEnd = true;
                    }
                    else
                    {
                        MiniGameMain.Instance.endScreenConditions.reachedEnd = false;
                    }

                    if (OnShowEndScreen != null)
                    {
                        OnShowEndScreen();
                    }
                }
            }
        }
    }

    void CorrectPlayed(object sender, System.EventArgs e)
    {
        // Counts toward the 80% threshold for the current pass.
        amountOfCorrectAnswers++;
    }

    void WrongPlayed(object sender, System.EventArgs e)
    {
        amountOfWrongAnswers++;
    }

    // Resets the DSP PLayer playspeed
    void ResetPlaybackSpeed()
    {
        // Only resets speed when an exercise audio track exists, which matters when this runs
        // during OnDestroy.
        if (LanleTor.Instance.GetExerciseAudioTrack() != null)
        {
            LanleTor.Instance.GetExerciseAudioTrack().SetPlaybackSpeed(1f);
        }
    }

    void PauseGameplay()
    {
        MainGameplayController.Instance.Pause(true);
    }

    void PlayGameplay()
    {
        MainGameplayController.Instance.Play();
        // Each resume re-applies the lick's step mode after the coroutine's delay.
        StartCoroutine(SetStepMode());
    }

    /// <summary>
    /// Set step mode as described in mini game data
    /// </summary>
    IEnumerator SetStepMode()
    {
        // Waits half a second of scaled game time, then uses the lick at the level current when it
        // resumes.
        yield return new WaitForSeconds(0.5f);
        LanleTor.Instance.GetExerciseSong().SetExerciseStepMode(GetLick(level).stepMode);
    }

    #endregion

    #region tweak controls

    /// <summary>
    /// Maps speed to 0–4 stars by checking thresholds from highest to lowest; each threshold is
    /// target plus GetStars(n), and the speed must be strictly above it. If target is 50 and
    /// GetStars gives 0, 10, 20, 30, then 75 fails 80 but beats 70, giving 3 stars.
    /// </summary>
    void AmountOfStars()
    {
        MiniGameMain main = MiniGameMain.Instance;

        //3 Stars needed
        if (main.miniGameController.GetStars(3) + GetLick(level).target < currentSpeed)
        {
            GetLick(level).stars = 4;
            return;
        }
        //2 Stars needed
        if (main.miniGameController.GetStars(2) + GetLick(level).target < currentSpeed)
        {
            GetLick(level).stars = 3;
            return;
        }
        //1 Star needed
        if (main.miniGameController.GetStars(1) + GetLick(level).target < currentSpeed)
        {
            GetLick(level).stars = 2;
            return;
        }
        //0 Star needed
        if (main.miniGameController.GetStars(0) + GetLick(level).target < currentSpeed)
        {
            GetLick(level).stars = 1;
            return;
        }
        GetLick(level).stars = 0;
    }

    #endregion

    #region progress

    void SetStarBar()
    {
        MiniGameMain main = MiniGameMain.Instance;

        // Same thresholds that AmountOfStars tests, so the bar and the rating agree.
        int starSpeed0 = GetLick(level).target + main.miniGameController.GetStars(0);
        int starSpeed1 = GetLick(level).target + main.miniGameController.GetStars(1);
        int starSpeed2 = GetLick(level).target + main.miniGameController.GetStars(2);
        int starSpeed3 = GetLick(level).target + main.miniGameController.GetStars(3);

        if (OnSetStarts != null)
        {
            OnSetStarts(new MiniGame.StarThresholds(starSpeed0, starSpeed1, starSpeed2, starSpeed3, GetLick(level).min, GetLick(level).max));
        }

        if (OnSetProgress_Force != null)
        {
            // Forces the progress display to the current speed after thresholds change.
            OnSetProgress_Force(currentSpeed);
        }
    }

    void SetProgressBar()
    {
        if (OnSetProgress != null)
        {
            OnSetProgress(currentSpeed);
        }
    }

    #endregion

    #region getter

    private MiniGame.SpeedExercise GetLick(int index)
    {
        // Indexes the shared list directly, so an out-of-range level throws. The element is a
        // class instance, so setting stars on the result changes the list entry.
        return MiniGameMain.Instance.listOfLicks[index];
    }

    private int GetLicksCount()
    {
        return MiniGameMain.Instance.listOfLicks.Count;
    }

    #endregion
}
