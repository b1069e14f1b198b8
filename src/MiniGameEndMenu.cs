/*
 * Builds and shows the results screen at the end of a mini-game. Awake subscribes Show to the
 * end-screen events of three game logic classes. EndScreen then reads the finished game's
 * conditions from MiniGameMain and runs one layout method chosen by game type and mode. Each
 * layout fills the labels, decides whether the main button retries or continues, and queues a
 * voice clip that PlayAudio plays after a delay. CalculateStars turns scores or per-part results
 * into a star count from 0 to 4, where 4 means gold, and shows the matching sprites; button
 * presses are passed on through static events.
 */
using System.Collections;
using UnityEngine;
public class MiniGameEndMenu : MonoBehaviour
{
    #region Events Delegate

    public delegate void OnOneParamEvent<T>(T arg1);

    public delegate void OnVoidEvent();

    #endregion Events Delegate

    /// <summary>
    /// Static events, so listeners subscribe without a reference to this menu; the button callbacks
    /// raise them with ?.Invoke, so a press with no listener does nothing.
    /// </summary>
    public static event OnVoidEvent OnRestart_Pressed;

    public static event OnVoidEvent OnExit_Pressed;

    /// <summary>
    /// Carries the part index passed to RestartFromPartPressed.
    /// </summary>
    public static event OnOneParamEvent<int> OnRestartPart_Pressed;


    /// <summary>
    /// Loaded once in Awake and disposed in OnDestroy, so this component owns these three clips.
    /// </summary>
    private NativeAudioClip wellClip;
    private NativeAudioClip timeClip;
    private NativeAudioClip failClip;
    /// <summary>
    /// Holds one of the three clips above, chosen by the last layout method; PlayAudio plays it and
    /// clears it, and it is never disposed through this field.
    /// </summary>
    private NativeAudioClip queuedClip;

    #region Variables

    public UILabel title;
    public UILabel text;
    public UILabel smartButtonText;

    public GameObject scoreGO;
    public UILabel currentScore;
    public UILabel bestSroce;
    public UILabel scoreText;


    public GameObject doneIcon;

    public GameObject starsGO;

    public GameObject partsGO;
    /// <summary>
    /// Only indices 0 to 2 of both arrays are touched, so each needs at least three entries; a gold
    /// result swaps to the gold sprite and hides the empty outlines.
    /// </summary>
    public UISprite[] stars;
    public GameObject[] emptyStars;

    public GameObject spotlights;


    /// <summary>
    /// Template cloned once per song part under partsGO in EndScreen_GameplayMiniGame.
    /// </summary>
    public GameObject onePart;
    public GameObject onePartBackground;

    public MiniGamesEndScreenAnimator endScreenAnimator;

    public GameObject root;



    /// <summary>
    /// Set by every layout method and read by SmartButtonPressed: true restarts, false exits.
    /// </summary>
    private bool tryAgain;
    /// <summary>
    /// Seconds PlayAudio waits before playing the queued voice clip.
    /// </summary>
    private float playVoiceAfterSec = 2f;

    // runtime variables
    private int amountOfStars;


    /// <summary>
    /// Starts as a default GameState; EndScreen overwrites it from MiniGameMain on every show,
    /// before any layout method reads it.
    /// </summary>
    private MiniGame.GameState endScreen = new MiniGame.GameState ();

    #endregion Variables

    #region Mono Methods

    /// <summary>
    /// Clips are loaded before root is hidden, so they are ready by the first Show.
    /// </summary>
    void Awake ()
    {
        AudioEngine audioEngine = AudioEngine.Instance;

        this.wellClip = audioEngine.LoadSoundClip (SoundClips.ClipId.SES_WellDone);
        this.timeClip = audioEngine.LoadSoundClip (SoundClips.ClipId.SES_KeepOnPracticing);
        this.failClip = audioEngine.LoadSoundClip (SoundClips.ClipId.SES_TryAgain);

        root.SetActive (false);


        // Static events would keep calling Show on a destroyed component, which is why OnDestroy
        // removes all three handlers.
        MiniGameGeneralLogic.OnShowEndScreen += Show;
        MiniGameLickLogic.OnShowEndScreen   += Show;
        BendMinigame.OnShowEndScreen += Show;
    }

    void OnDestroy ()
    {
        MiniGameGeneralLogic.OnShowEndScreen -= Show;
        MiniGameLickLogic.OnShowEndScreen   -= Show;
        BendMinigame.OnShowEndScreen -= Show;

        // Cleared before the clips are disposed, so nothing still points at a clip once it is
        // disposed.
        this.queuedClip = null;
        Disposable.SafeDispose (ref this.wellClip);
        Disposable.SafeDispose (ref this.timeClip);
        Disposable.SafeDispose (ref this.failClip);
    }

    #endregion Mono Methods

    #region Menu Methods

    /// <summary>
    /// Handler for the OnShowEndScreen events; Hide is used by the restart buttons.
    /// </summary>
    void Show ()
    {
        EndScreen (true);
    }

    void Hide ()
    {
        EndScreen (false);
    }


    /// <summary>
    /// Hiding only updates the menu flag, the piano keys and root. Showing also resets the
    /// spotlights and empty stars, reloads the conditions, and runs exactly one layout method
    /// before the animator.
    /// </summary>
    void EndScreen (bool _isVisible)
    {
        // Keeps MiniGameMenus.IsAnyMenuActive in step with this screen.
        MiniGameMenus.IsEndMenu = _isVisible;
        if (MiniGameMain.syllabus == Instrument.Guitar)
        {
            // In guitar lick play the piano keys are hidden while this screen is up and shown
            // again on hide, unless the present menu is open.
            if (MiniGameMain.gameType == MiniGame.Content.Lick_Play && MiniGameMenus.IsPresentMenu == false)
            {
                PianoKeysUI.ShowPianoKeys (!_isVisible);
            }
        }


        root.SetActive (_isVisible);

        if (_isVisible == false)
            return;

        //First Hide All
        spotlights.SetActive (false);

        //Disable All Emtpy Stars
        EnableEmptyStars (false);


        // Must run before the layout methods, which all read endScreen.
        endScreen = MiniGameMain.Instance.endScreenConditions;

        // Branch order matters. Bend_Play comes before everything, and GameplayGame comes before
        // the mode checks. Once mode reaches EndScreen_RoundsMiniGame only with Chord_Play,
        // because Once with any other type is taken one branch earlier. The reachedEnd branches
        // run only for modes none of the earlier tests match.
        if (MiniGameMain.gameType == MiniGame.Content.Bend_Play) {

            EndScreen_BendMiniGame ();
            

        }else
        if (MiniGameMain.GameplayGame == true) 
        {
            EndScreen_GameplayMiniGame ();
        }
        else if (MiniGameMain.gameType == MiniGame.Content.Question_Quiz)
        {
            EndScreen_OnceAndNotChordPlayMiniGame ();

        }else if (MiniGameMain.gameMode == MiniGame.GameMode.Once && MiniGameMain.gameType != MiniGame.Content.Chord_Play) {
            EndScreen_OnceAndNotChordPlayMiniGame ();

        }
        else if (MiniGameMain.gameMode == MiniGame.GameMode.Round || MiniGameMain.gameMode == MiniGame.GameMode.Once
                 || MiniGameMain.gameMode == MiniGame.GameMode.Practice)
        {
            EndScreen_RoundsMiniGame ();

        }
        else if (MiniGameMain.gameMode == MiniGame.GameMode.Combo) {
            EndScreen_Combo_MiniGame ();

        }
        else if (endScreen.reachedEnd == false) {
            EndScreen_DefaultNotPass ();

        }
        else if (endScreen.reachedEnd == true) {
            EndScreen_DefaultPass ();

        }
        // The bend, rounds and done-icon layouts hide starsGO and never set amountOfStars, so a
        // count left from an earlier show is cleared here before the animator gets it.
        if (starsGO.activeInHierarchy == false)
            amountOfStars = 0;

        endScreenAnimator.PlayAnimations (amountOfStars);
    }

    /// <summary>
    /// Bend exercises have no score: always the done icon, Continue and the well-done clip.
    /// </summary>
    void EndScreen_BendMiniGame()
    {
        this.tryAgain = false;

        this.title.text = "Well Done!";
        this.smartButtonText.text = "Continue";

        this.text.text = "You can continue to the next exercise";

        this.starsGO.SetActive (false);
        this.doneIcon.SetActive (true);
        this.scoreGO.SetActive (false);
        this.endScreenAnimator.PlayShowDone ();

        this.queuedClip = this.wellClip;
        StartCoroutine(PlayAudio());
    }

    void EndScreen_GameplayMiniGame()
    {
        //Destroy parts
        Transform[] childs = partsGO.transform.GetComponentsInChildren<Transform> ();
        foreach (Transform child in childs) {
            //the parent should not be destroyed
            if (child != partsGO.transform) {
                Destroy (child.gameObject);
            }
        }


        MiniGameMain mg = MiniGameMain.Instance;


        // Builds one widget per part, using the smaller of the lick count and the time-section
        // count.
        int max = mg.listOfLicks.Count < MainGameplayController.Instance.LoadedExerciseData.TimeSections.Count ?
            mg.listOfLicks.Count : MainGameplayController.Instance.LoadedExerciseData.TimeSections.Count;


        GameObject go = null;

        SongPartWidget SP = null;
        for (int i = 0; i < max; i++) {
            go = Instantiate(onePart);

            go.transform.parent = partsGO.transform;
            go.transform.localScale = Vector3.one;
            // Centres the row on x = 0 with 350 units per widget: for max = 3 the x values are
            // -350, 0 and 350.
            go.transform.localPosition = new Vector3(i * 350 - max * 0.5f * 350f + 175,
                                                     0, 0);
            SP = go.GetComponent<SongPartWidget> ();
            SP.SetLocked (false);
            go.SetActive (true);


            SP.PartIndex = i;
            SP.SetFrameVisibility (true);
            SP.SetPartLabel (MainGameplayController.Instance.LoadedExerciseData.TimeSections [i].SectionId);
            // Each widget shows the stars of the lick with the same index.
            SP.ShowStarsAnimated (mg.listOfLicks [i].stars);
        }

        this.doneIcon.SetActive (false);
        this.starsGO.SetActive (true);



        // Points are ignored in gameplay mode; CalculateStars averages the per-lick stars instead.
        amountOfStars = CalculateStars (0, false);



        // Gameplay shows stars per part, so the text and score labels are blanked.
        text.text        = string.Empty;
        scoreText.text   = string.Empty;
        currentScore.text = string.Empty;



        // Thresholds shared by the scored layouts: 3 or more stars add spotlights, 2 or more let
        // the player continue, and fewer force a retry.
        if (amountOfStars >= 3) {
            this.spotlights.SetActive (true);
            this.endScreenAnimator.PlaySpotlightsAnimation ();
        }

        if (amountOfStars >= 2) {
            this.tryAgain = false;
            this.smartButtonText.text = "Continue";
        } else {
            this.tryAgain = true;
            this.smartButtonText.text = "Try again";
        }

        // Any star counts as well done, even when the button still says Try again.
        if (amountOfStars > 0) {
            this.title.text = "Well Done";
            this.queuedClip = this.wellClip;
        } else {
            this.title.text = "Try again";
            this.queuedClip = this.failClip;
        }

        // Reports the final star count to analytics.
        AnalyticsManager.Update (AnalyticsStateParameter.Stars, amountOfStars);

        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// Rounds and practice have no score: the result depends only on whether time ran out, which
    /// needs a limited timer at or below zero.
    /// </summary>
    void EndScreen_RoundsMiniGame()
    {
        this.starsGO.SetActive(false);
        this.scoreGO.SetActive(false);
        this.text.text = " ";

        if (endScreen.unlimitedTime == false && endScreen.currentTime <= 0)
        {
            this.doneIcon.SetActive(false);
            this.tryAgain = true;
            this.title.text = "Time's up";
            this.smartButtonText.text = "Try again";
            this.queuedClip = this.timeClip;
        }
        else
        {
            this.doneIcon.SetActive(true);
            this.tryAgain = false;
            this.title.text = "Well Done";
            this.smartButtonText.text = "Continue";
            this.queuedClip = this.wellClip;
        }

        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// Scores by wrong answers, so CalculateStars is called inverted: fewer wrong answers earn more
    /// stars, and an unfinished game earns none.
    /// </summary>
    void EndScreen_OnceAndNotChordPlayMiniGame()
    {
        int wrong = endScreen.wrongAnswers;
        this.currentScore.text = wrong.ToString ();

        this.amountOfStars = CalculateStars (wrong, true);



        this.scoreText.text = "Wrong\nAnswers";
        this.scoreGO.SetActive (true);
        // Hides the whole best-score group, the parent of bestSroce, not only its label.
        this.bestSroce.transform.parent.gameObject.SetActive (false);


        // The title is set here only when the end was reached; otherwise the label keeps its
        // earlier text unless the timeout block below replaces it.
        if (endScreen.reachedEnd == true) {
            this.title.text = "Well Done";
        }

        if (this.amountOfStars >= 1) {
            this.queuedClip = this.wellClip;
        } else {
            this.queuedClip = this.failClip;
        }

        string strS = string.Empty;
        int rest    = 0;
        // rest is how many fewer wrong answers the next tier needs: 4 wrong, 1 star and
        // star2_Conditions 3 give rest 1 and "You need 1 less wrong answer to get 2 stars". The
        // plural s is added only when rest is above 1.
        switch (this.amountOfStars) {
            case 0:
                rest = wrong - endScreen.star1_Conditions;
                strS = rest > 1 ? "s" : string.Empty;
                text.text = "You need " + rest + " less wrong answer" + strS + " to get 1 star";
                break;
            case 1:
                rest = wrong - endScreen.star2_Conditions;
                strS = rest > 1 ? "s" : string.Empty;
                text.text = "You need " + rest + " less wrong answer" + strS + " to get 2 stars";
                break;
            case 2:
                rest = wrong - endScreen.star3_Conditions;
                strS = rest > 1 ? "s" : string.Empty;
                text.text = "You need " + rest + " less wrong answer" + strS + " to get 3 stars";
                break;
            case 3:
                rest = wrong - endScreen.starG_Conditions;
                strS = rest > 1 ? "s" : string.Empty;
                text.text = "You need " + rest + " less wrong answer" + strS + " to get gold stars";
                break;
            case 4:
                text.text = "Perfect!";
                break;
        }



        //Show Stars and hide done icon
        doneIcon.SetActive(false);
        starsGO.SetActive(true);



        // Same spotlight and button thresholds as the gameplay layout.
        if (amountOfStars >= 3)
        {
            this.spotlights.SetActive(true);
            this.endScreenAnimator.PlaySpotlightsAnimation();
        }

        if (amountOfStars >= 2) {
            this.tryAgain = false;
            this.smartButtonText.text = "Continue";
        } else {
            this.tryAgain = true;
            this.smartButtonText.text = "Try again";

        }

        // Runs last, so a timeout replaces the title, text, button and clip chosen above, whatever
        // the star count.
        if (endScreen.unlimitedTime == false && endScreen.currentTime <= 0)
        {
            this.title.text = "Time's up";
            this.text.text = string.Empty;
            this.tryAgain = true;
            this.smartButtonText.text = "Try again";

            this.queuedClip = this.failClip;
        }

        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// Scores by correct answers with the normal higher-is-better thresholds; the title is always
    /// Well Done.
    /// </summary>
    void EndScreen_Combo_MiniGame()
    {
        int correctAnswers = endScreen.correctAnswers;
        this.currentScore.text = correctAnswers.ToString ();

        this.amountOfStars = CalculateStars (correctAnswers, false);


        this.scoreText.text = "Correct\nAnswers";
        this.scoreGO.SetActive (true);
        this.bestSroce.transform.parent.gameObject.SetActive (false);



        this.title.text = "Well Done";
        if (this.amountOfStars >= 1) {
            this.queuedClip = this.wellClip;
        } else {
            this.queuedClip = this.failClip;
        }

        string strS = string.Empty;
        int rest    = 0;
        // rest is the gap to the next threshold: 6 correct with 1 star and star2_Conditions 8 give
        // "You need 2 more correct answers to get 2 stars".
        switch (this.amountOfStars) {
            case 0:
                rest = endScreen.star1_Conditions - correctAnswers;
                strS = rest > 1 ? "s" : string.Empty;
                text.text = "You need " + rest + " more correct answer" + strS + " to get 1 star";
                break;
            case 1:
                rest = endScreen.star2_Conditions - correctAnswers;
                strS = rest > 1 ? "s" : string.Empty;
                text.text = "You need " + rest + " more correct answer" + strS + " to get 2 stars";
                break;
            case 2:
                rest = endScreen.star3_Conditions - correctAnswers;
                strS = rest > 1 ? "s" : string.Empty;
                text.text = "You need " + rest + " more correct answer" + strS + " to get 3 stars";
                break;
            case 3:
                rest = endScreen.starG_Conditions - correctAnswers;
                strS = rest > 1 ? "s" : string.Empty;
                text.text = "You need " + rest + " more correct answer" + strS + " to get gold stars";
                break;
            case 4:
                text.text = "Perfect!";
                break;
        }


        //Show Stars and hide done icon
        doneIcon.SetActive(false);
        starsGO.SetActive(true);



        // Same spotlight and button thresholds as the other scored layouts.
        if (amountOfStars >= 3)
        {
            this.spotlights.SetActive(true);
            this.endScreenAnimator.PlaySpotlightsAnimation();
        }

        if (amountOfStars >= 2) {
            this.tryAgain = false;
            this.smartButtonText.text = "Continue";
        } else {
            this.tryAgain = true;
            this.smartButtonText.text = "Try again";

        }

        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// Used when the end was not reached. The button always retries and the message always names
    /// the first star, whatever CalculateStars returns, though the sprites still show its result.
    /// </summary>
    void EndScreen_DefaultNotPass()
    {
        this.tryAgain = true;
        this.smartButtonText.text = "Try again";

        // Only a limited timer at or below zero counts as a timeout; otherwise the title is a
        // single space.
        if (this.endScreen.unlimitedTime == false && this.endScreen.currentTime <= 0) {
            this.title.text = "Time's up";
        } else {
            this.title.text = " ";
        }


        //Show Stars and hide done icon
        this.doneIcon.SetActive (false);
        this.starsGO.SetActive (true);

        int correctAnswers      = endScreen.correctAnswers;
        this.currentScore.text  = correctAnswers.ToString();

        this.amountOfStars          = CalculateStars (correctAnswers, false);

        this.scoreText.text         = "Correct\nAnswers";
        this.scoreGO.SetActive (true);
        int rest                    = endScreen.star1_Conditions - correctAnswers;
        string strS                 = rest > 1 ? "s" : string.Empty;
        this.text.text              = "You need " + rest + " more correct answer" + strS + " to get 1 star";


        // The keep-practising clip is queued in every case.
        this.queuedClip             = this.timeClip;

        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// A run with zero correct answers is treated as a plain completion with the done icon and no
    /// score. Otherwise it is scored like the combo layout, and a timeout only changes the title.
    /// </summary>
    void EndScreen_DefaultPass()
    {
        if (endScreen.correctAnswers == 0) {
            this.tryAgain = false;

            this.title.text           = "Well Done!";
            this.smartButtonText.text = "Continue";

            this.text.text            = " ";

            this.starsGO.SetActive (false);
            this.doneIcon.SetActive (true);
            this.scoreGO.SetActive (false);
            this.endScreenAnimator.PlayShowDone ();

        } else {
            if (endScreen.unlimitedTime == false && endScreen.currentTime <= 0) {
                this.title.text = "Time's up";
            } else {
                this.title.text = "Well Done";
            }

            this.starsGO.SetActive (true);

            this.doneIcon.SetActive (false);

            int correctAnswers      = endScreen.correctAnswers;
            this.currentScore.text  = correctAnswers.ToString();
            this.scoreText.text     = "Correct\nAnswers";
            this.scoreGO.SetActive (true);

            this.amountOfStars          = CalculateStars (correctAnswers, false);

            string strS = string.Empty;
            int rest    = 0;
            switch (this.amountOfStars) {
                case 0:
                    rest = endScreen.star1_Conditions - correctAnswers;
                    strS = rest > 1 ? "s" : string.Empty;
                    text.text = "You need " + rest + " more correct answer" + strS + " to get 1 star";
                    break;
                case 1:
                    rest = endScreen.star2_Conditions - correctAnswers;
                    strS = rest > 1 ? "s" : string.Empty;
                    text.text = "You need " + rest + " more correct answer" + strS + " to get 2 stars";
                    break;
                case 2:
                    rest = endScreen.star3_Conditions - correctAnswers;
                    strS = rest > 1 ? "s" : string.Empty;
                    text.text = "You need " + rest + " more correct answer" + strS + " to get 3 stars";
                    break;
                case 3:
                    rest = endScreen.starG_Conditions - correctAnswers;
                    strS = rest > 1 ? "s" : string.Empty;
                    text.text = "You need " + rest + " more correct answer" + strS + " to get gold stars";
                    break;
                case 4:
                    text.text = "Perfect!";
                    break;
            }



            if (this.amountOfStars >= 3) {
                this.spotlights.SetActive (true);
                this.endScreenAnimator.PlaySpotlightsAnimation ();
            }

            if (this.amountOfStars >= 2) {
                this.tryAgain = false;
                this.smartButtonText.text = "Continue";
            } else {
                this.tryAgain = true;
                this.smartButtonText.text = "Try again";
            }

        }
        // Both branches queue the well-done clip, whatever the star count.
        this.queuedClip = this.wellClip;
        StartCoroutine(PlayAudio());

    }

    #endregion Menu Methods

    #region Button Callbacks

    /// <summary>
    /// On Action Button is pressed.
    /// </summary>
    public void SmartButtonPressed()
    {
        // tryAgain was set by the last layout method that ran.
        if (tryAgain == true)
        {
            RestartPressed();
        }
        else
        {
            ExitPressed();
        }
    }


    /// <summary>
    /// Only raises the event; unlike the restart paths, this does not hide the screen.
    /// </summary>
    public void ExitPressed()
    {
        MiniGameEndMenu.OnExit_Pressed?.Invoke ();
    }

    /// <summary>
    /// The event is raised before Hide, so listeners run while IsEndMenu is still true.
    /// </summary>
    public void RestartPressed()
    {
        MiniGameEndMenu.OnRestart_Pressed?.Invoke ();

        Hide();
    }

    /// <summary>
    /// Same order as RestartPressed: listeners get the part index before the screen hides.
    /// </summary>
    public void RestartFromPartPressed(int partToStart)
    {
        MiniGameEndMenu.OnRestartPart_Pressed?.Invoke (partToStart);
        Hide();
    }

    /// <summary>
    /// Hands the current mission task and this menu's name to RatingMenuPage.Show.
    /// </summary>
    public void OnRatePressed()
    {
        RatingMenuPage.Show(MissionManager.CurrentTask,
            "MiniGameEndMenu", null);
    }

    #endregion Button Callbacks

    #region Utility Methods

    /// <summary>
    /// Returns 0 to 4, where 4 means gold, and also shows the matching star sprites and empty
    /// outlines. Gameplay games average the per-lick stars and ignore points. Otherwise points are
    /// compared with the endScreen thresholds, higher-is-better by default and lower-is-better when
    /// isInverted.
    /// </summary>
    int CalculateStars(int points, bool isInverted)
    {
        int _amountOfStars = 0;

        if (MiniGameMain.GameplayGame == true)
        {
            EnableEmptyStars(true);

            MiniGameMain mgm = MiniGameMain.Instance;
            // Any lick with zero stars makes the whole result zero; otherwise the stars are
            // summed.
            for (int i = 0; i < mgm.listOfLicks.Count; i++) {
                if (mgm.listOfLicks [i].stars == 0) {
                    _amountOfStars = 0; // case 0 below hides the stars
                    break;
                }
                _amountOfStars += mgm.listOfLicks [i].stars;
            }

            // Truncated average: licks with 3, 4 and 2 stars give 9 / 3 = 3, and 3 and 4 give 3.5,
            // truncated to 3.
            _amountOfStars = (int)(_amountOfStars / (mgm.listOfLicks.Count * 1f));

            switch (_amountOfStars)
            {
            case 0:
                {
                    stars[0].gameObject.SetActive(false);
                    stars[1].gameObject.SetActive(false);
                    stars[2].gameObject.SetActive(false);
                    
                }

                break;

            case 1:
            {
                    stars[0].gameObject.SetActive(true);
                    stars[1].gameObject.SetActive(false);
                    stars[2].gameObject.SetActive(false);
                    stars[0].spriteName = "StarSilver";
                }

                break;
            case 2:
            {
                    stars[0].gameObject.SetActive(true);
                    stars[1].gameObject.SetActive(true);
                    stars[2].gameObject.SetActive(false);
                    stars[0].spriteName = "StarSilver";
                    stars[1].spriteName = "StarSilver";
                }
                break;
            case 3:
            {
                    stars[0].gameObject.SetActive(true);
                    stars[1].gameObject.SetActive(true);
                    stars[2].gameObject.SetActive(true);
                    stars[0].spriteName = "StarSilver";
                    stars[1].spriteName = "StarSilver";
                    stars[2].spriteName = "StarSilver";
                }
                break;
            case 4:
            {
                    stars[0].gameObject.SetActive(true);
                    stars[1].gameObject.SetActive(true);
                    stars[2].gameObject.SetActive(true);
                    stars[0].spriteName = "StarGold";
                    stars[1].spriteName = "StarGold";
                    stars[2].spriteName = "StarGold";

                    // Gold hides the empty outlines behind the gold stars.
                    EnableEmptyStars(false);

                }

                break;
            }
        }

        else if (isInverted == false)
        {

            EnableEmptyStars(true);

            // Gold is tested first, and the silver tiers nest, so star2 is checked only once star1
            // is met. With thresholds 5, 8, 10 and gold 12, 9 points give 2 silver stars and 12
            // give gold.
            if (points >= endScreen.starG_Conditions)
            {
                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(true);
                stars[0].spriteName = "StarGold";
                stars[1].spriteName = "StarGold";
                stars[2].spriteName = "StarGold";
                _amountOfStars = 4;

                EnableEmptyStars(false);
            }
            else if (points >= endScreen.star1_Conditions)
            {
                stars[0].gameObject.SetActive(true);

                stars[0].spriteName = "StarSilver";
                if (points >= endScreen.star2_Conditions)
                {
                    stars[1].gameObject.SetActive(true);
                    stars[1].spriteName = "StarSilver";
                    if (points >= endScreen.star3_Conditions)
                    {
                        stars[2].gameObject.SetActive(true);
                        stars[2].spriteName = "StarSilver";
                        _amountOfStars = 3;
                    }
                    else
                    {
                        stars[2].gameObject.SetActive(false);
                        _amountOfStars = 2;
                    }
                }
                else
                {
                    stars[1].gameObject.SetActive(false);
                    stars[2].gameObject.SetActive(false);
                    _amountOfStars = 1;
                }
            }
            else
            {
                stars[0].gameObject.SetActive(false);
                stars[1].gameObject.SetActive(false);
                stars[2].gameObject.SetActive(false);

                EnableEmptyStars(true);
                _amountOfStars = 0;
            }
        }
        else
        {
            // An unfinished run earns no stars, however few mistakes it had.
            if (endScreen.reachedEnd == false)
            {

                EnableEmptyStars(true);

                stars[0].gameObject.SetActive(false);
                stars[1].gameObject.SetActive(false);
                stars[2].gameObject.SetActive(false);
                return _amountOfStars = 0;
            }

            // Lower is better here. With gold 0, star3 1, star2 3 and star1 5, two wrong answers
            // pass star1 and star2 but not star3, giving 2 stars.
            if (points <= endScreen.starG_Conditions)
            {
                //Hide empty stars

                EnableEmptyStars(false);


                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(true);
                stars[0].spriteName = "StarGold";
                stars[1].spriteName = "StarGold";
                stars[2].spriteName = "StarGold";
                return _amountOfStars = 4;
            }

            EnableEmptyStars(true);

            if (points <= endScreen.star1_Conditions)
            {
                stars[0].gameObject.SetActive(true);

                stars[0].spriteName = "StarSilver";
                if (points <= endScreen.star2_Conditions)
                {
                    stars[1].gameObject.SetActive(true);
                    stars[1].spriteName = "StarSilver";
                    if (points <= endScreen.star3_Conditions)
                    {
                        stars[2].gameObject.SetActive(true);
                        stars[2].spriteName = "StarSilver";
                        return _amountOfStars = 3;
                    }

                    stars[2].gameObject.SetActive(false);
                    return _amountOfStars = 2;
                }

                stars[1].gameObject.SetActive(false);
                stars[2].gameObject.SetActive(false);
                return _amountOfStars = 1;
            }

            this.stars[0].gameObject.SetActive(false);
            this.stars[1].gameObject.SetActive(false);
            this.stars[2].gameObject.SetActive(false);
            return _amountOfStars = 0;
        }

        return _amountOfStars;
    }

    /// <summary>
    /// Waits playVoiceAfterSec, then plays and clears whatever clip is queued at that moment. If
    /// Show runs again within the delay, the earlier coroutine plays the newest clip and clears it,
    /// so the later one plays nothing.
    /// </summary>
    IEnumerator PlayAudio()
    {
        yield return new WaitForSeconds(playVoiceAfterSec);

        if (this.queuedClip != null) {
            this.queuedClip.Play();
            this.queuedClip = null;
        }
    }

    /// <summary>
    /// Needs at least three entries in emptyStars.
    /// </summary>
    private void EnableEmptyStars(bool active)
    {
        this.emptyStars[0].SetActive(active);
        this.emptyStars[1].SetActive(active);
        this.emptyStars[2].SetActive(active);
    }

    #endregion Utility Methods
}
