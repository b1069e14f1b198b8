/*
 * Shows the result screen after a mini-game ends. Static show events from three game logic classes
 * call Show, which pauses gameplay and runs EndScreen. EndScreen picks one of several layouts from
 * the mini-game's type and mode. Each layout fills the labels, calls CalculateStars to light star
 * sprites against the thresholds in the end-screen conditions, sets tryAgain, and queues a voice
 * clip that PlayAudio plays after a delay. The single smart button then restarts or exits
 * depending on tryAgain, and both paths are reported through static events, while
 * MiniGameMenus.IsEndMenu tracks whether this screen is up.
 */
#region Using Statements
using System.Collections;

using UnityEngine;

using Zenject;
using UniRx;
#endregion

public class MiniGameEndMenu : MonoBehaviour
{

    #region Instance Variables

    /// <summary>
    /// Delay in seconds before PlayAudio plays the queued voice clip.
    /// </summary>
    private float playVoiceAfterSec = 2f;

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
    public UISprite[] stars;
    public GameObject[] emptyStars;

    public GameObject spotlights;

    public GameObject onePart;
    public GameObject onePartBackground;

    public MiniGamesEndScreenAnimator endScreenAnimator;

    public GameObject root;

    /// <summary>
    /// Chosen by each layout method. SmartButtonPressed restarts when it is true and exits when it
    /// is false.
    /// </summary>
    private bool tryAgain;
    /// <summary>
    /// Star count from the last layout, from 0 to 4, where 4 means gold. EndScreen passes it to the
    /// animator.
    /// </summary>
    private int amountOfStars;

    /// <summary>
    /// Replaced with MiniGameMain's EndScreenConditions on every show, and every star threshold,
    /// time and answer count shown is read from that object.
    /// </summary>
    MiniGameData.ClipEndScreen endScreen = new MiniGameData.ClipEndScreen();

    public static event ButtonPressedEventHandler OnRestart_Pressed;

    public static event ButtonPressedEventHandler OnExit_Pressed;

    public static event ButtonPressedEventHandler<int> OnRestartPart_Pressed;

    public delegate void ButtonPressedEventHandler();

    public delegate void ButtonPressedEventHandler<T>(T _value);

    private NativeAudioClip wellClip;
    private NativeAudioClip timeClip;
    private NativeAudioClip failClip;

    /// <summary>
    /// Clip to play once the delay in PlayAudio ends. Each layout sets it right before starting
    /// that coroutine, and it is cleared after playing or on destroy.
    /// </summary>
    private NativeAudioClip queuedClip;


    #endregion Instance Variables

    #region Lifecycle

    /// <summary>
    /// Loads the three voice clips once, hides the screen until a show event arrives, and
    /// subscribes Show to the static events of the three game logic classes.
    /// </summary>
    void Awake()
    {
        wellClip = AudioHelper.LoadNativeAudio(AudioEngine.Instance, AudioHelper.CommonAudioLibrary.SES_WellDone);
        timeClip = AudioHelper.LoadNativeAudio(AudioEngine.Instance, AudioHelper.CommonAudioLibrary.SES_KeepOnPracticing);
        failClip = AudioHelper.LoadNativeAudio(AudioEngine.Instance, AudioHelper.CommonAudioLibrary.SES_TryAgain);

        root.SetActive(false);

        MiniGameGeneralLogic.OnShowEndScreen += Show;
        BendMinigame.OnShowEndScreen += Show;
        MGLickLogic.OnShowEndScreen += Show;
    }

    /// <summary>
    /// Unsubscribes from the static events so they stop holding this destroyed component, then
    /// disposes the clips that Awake loaded.
    /// </summary>
    private void OnDestroy()
    {
        MiniGameGeneralLogic.OnShowEndScreen -= Show;
        BendMinigame.OnShowEndScreen -= Show;
        MGLickLogic.OnShowEndScreen -= Show;
        queuedClip = null;
        Disposable.SafeDispose(ref wellClip);
        Disposable.SafeDispose(ref timeClip);
        Disposable.SafeDispose(ref failClip);
        if (MGLickMenuPage.Instance != null)
        {
            MGLickMenuPage.Hide();
        }
    }

    #endregion Lifecycle

    #region EndScreen

    /// <summary>
    /// Runs when a game logic class signals the end. It builds the screen first, then hides the
    /// pause UI, pauses main gameplay only while it is running, and hides the lick menu UI.
    /// </summary>
    void Show()
    {
        EndScreen(true);
        PauseMenuPage.Hide();
        PauseMenuTrigger.Hide();
        if (MainGameplayController.Instance != null)
        {
            if (MainGameplayController.Instance.InMainGamePlay)
            {
                MainGameplayController.Instance.Pause(false, true);
            }
        }
        MGLickMenuPage.ShowUI(false);
    }

    /// <summary>
    /// Used after a restart: it clears the end-menu flag, hides root and brings the lick menu UI
    /// back.
    /// </summary>
    void Hide()
    {
        EndScreen(false);
        MGLickMenuPage.ShowUI(true);
    }

    /// <summary>
    /// Sets the shared end-menu flag first so MiniGameMenus.IsAnyMenuActive reflects it, then swaps
    /// the piano key page for piano lick play unless the present menu is up.
    /// </summary>
    void EndScreen(bool _flag)
    {
        MiniGameMenus.IsEndMenu = _flag;
        if ((ProfileManager.CurrentInstrument == Instrument.Piano) &&
            (MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Lick_Play) && (!MiniGameMenus.IsPresentMenu))
        {
            if (_flag)
            {
                PianoKeysMenuPage.Hide();
            }
            else
            {
                PianoKeysMenuPage.Show();
            }
        }

        // For a source that is not a quiz, or when the end screen is turned off, no screen is
        // shown and the exit event fires instead. This happens on hide as well as on show.
        if (!MiniGameMain.Instance.ScriptInfo.Source.IsQuiz() ||
            MiniGameMain.NeverShowEndScreen)
        {
            ExitPressed();
            return;
        }

        root.SetActive(_flag);
        if (_flag == false)
        {
            return;
        }

        // Spotlights and empty star placeholders are reset here, and the chosen layout turns them
        // back on as its stars require.
        spotlights.SetActive(false);
        EnableEmptyStars(false);

        endScreen = MiniGameMain.Instance.EndScreenConditions;

        // Order matters because the first match wins. Bend play and gameplay games come first, and
        // a quiz or a Once game that is not chord play shows wrong answers. A Once chord play game
        // falls through to the rounds layout, and only the remaining modes reach the default pass
        // or fail layouts by reachedEnd.
        if (MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Bend_Play)
        {
            EndScreen_BendMiniGame();
        }
        else if (MiniGameMain.GameplayGame)
        {
            EndScreen_GameplayMiniGame();
        }
        else if (MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Question_Quiz)
        {
            EndScreen_OnceAndNotChordPlayMiniGame();
        }
        else if (MiniGameMain.MiniGameMode == MiniGameData.MiniGameMode.Once &&
                 MiniGameMain.MiniGameType != MiniGameData.MiniGameType.Chord_Play)
        {
            EndScreen_OnceAndNotChordPlayMiniGame();
        }
        else if (MiniGameMain.MiniGameMode == MiniGameData.MiniGameMode.Round ||
                 MiniGameMain.MiniGameMode == MiniGameData.MiniGameMode.Once ||
                 MiniGameMain.MiniGameMode == MiniGameData.MiniGameMode.Practice)
        {
            EndScreen_RoundsMiniGame();
        }
        else if (MiniGameMain.MiniGameMode == MiniGameData.MiniGameMode.Combo)
        {
            EndScreen_Combo_MiniGame();
        }
        else if (endScreen.reachedEnd == false)
        {
            EndScreen_DefaultNotPass();
        }
        else if (endScreen.reachedEnd == true)
        {
            EndScreen_DefaultPass();
        }
        // Layouts that hide the stars may leave a count from an earlier show; the done-icon path
        // of EndScreen_DefaultPass does not set it. The count is therefore zeroed before the
        // animator uses it.
        if (starsGO.activeInHierarchy == false)
        {
            amountOfStars = 0;
        }

        endScreenAnimator.PlayAnimations(amountOfStars);
    }

    /// <summary>
    /// Bend games always pass: a done icon instead of stars, no score, and the continue button
    /// exits.
    /// </summary>
    void EndScreen_BendMiniGame()
    {
        tryAgain = false;

        title.text = "Well Done!";
        smartButtonText.text = "Continue";

        text.text = "You can continue to the next exercise";

        starsGO.SetActive(false);
        doneIcon.SetActive(true);
        scoreGO.SetActive(false);
        endScreenAnimator.PlayShowDone();

        queuedClip = wellClip;
        StartCoroutine(PlayAudio());
    }

    void EndScreen_GameplayMiniGame()
    {
        // GetComponentsInChildren includes the container's own transform, hence the check. The
        // loop removes part widgets left from an earlier show.
        Transform[] transforms = partsGO.transform.GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms)
        {
            if (t != partsGO.transform)
            {
                Destroy(t.gameObject);
            }
        }
        var mm = MiniGameMain.Instance;

        // One widget per lick, capped at the number of time sections so that both lists can be
        // indexed by i.
        int lickAmount = mm.ListOfLicks.Count < MainGameplayController.Instance.LoadedExerciseData.TimeSections.Count ? mm.ListOfLicks.Count : MainGameplayController.Instance.LoadedExerciseData.TimeSections.Count;

        GameObject go = null;
        SongPartWidget sp = null;
        for (int i = 0; i < lickAmount; i++)
        {
            go = GameObject.Instantiate(onePart) as GameObject;
            go.transform.parent = partsGO.transform;
            go.transform.localScale = Vector3.one;
            // Widgets are 350 units apart and centred on the container. With 3 parts, i = 0 gives
            // 0 - 525 + 175 = -350, i = 1 gives 0, and i = 2 gives 350.
            go.transform.localPosition = new Vector3(i * 350 - lickAmount * .5f * 350 + 175, 0, 0);

            sp = go.GetComponent<SongPartWidget>();
            sp.SetLocked(false);
            go.SetActive(true);
            sp.PartIndex = i;
            sp.SetFrameVisibility(true);
            sp.SetPartLabel(MainGameplayController.Instance.LoadedExerciseData.TimeSections[i].SectionId);
            sp.ShowStarsAnimated(mm.ListOfLicks[i].stars);
        }
        doneIcon.SetActive(false);
        starsGO.SetActive(true);

        // In a gameplay game CalculateStars ignores both arguments and averages the per-lick stars
        // instead.
        amountOfStars = CalculateStars(0, false);

        text.text = string.Empty;
        scoreText.text = string.Empty;
        currentScore.text = string.Empty;

        // Three or more stars add spotlights. Two or more allow continuing while fewer ask for a
        // retry, and any star at all gets the well-done title and clip.
        if (amountOfStars >= 3)
        {
            spotlights.SetActive(true);
            endScreenAnimator.PlaySpotlightsAnimation();
        }

        if (amountOfStars >= 2)
        {
            tryAgain = false;
            smartButtonText.text = "Continue";
        }
        else
        {
            tryAgain = true;
            smartButtonText.text = "Try again";
        }

        if (amountOfStars > 0)
        {
            title.text = "Well Done";
            queuedClip = wellClip;
        }
        else
        {
            title.text = "Try again";
            queuedClip = failClip;
        }
        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// Rounds, practice and Once chord play games show no stars or score. Their only fail case is
    /// running out of limited time.
    /// </summary>
    void EndScreen_RoundsMiniGame()
    {
        starsGO.SetActive(false);
        scoreGO.SetActive(false);
        text.text = " ";

        if (!endScreen.unlimitedTime && endScreen.currentTime <= 0)
        {
            doneIcon.SetActive(false);
            tryAgain = true;
            title.text = "Time's up";
            smartButtonText.text = "Try again";
            queuedClip = timeClip;
        }
        else
        {
            doneIcon.SetActive(true);
            tryAgain = false;
            title.text = "Well Done";
            smartButtonText.text = "Continue";
            queuedClip = wellClip;
        }
        StartCoroutine(PlayAudio());
    }

    void EndScreen_OnceAndNotChordPlayMiniGame()
    {
        // In this layout the shown score and the star input are the wrong-answer count, so fewer
        // is better.
        int correctAnswers = endScreen.wrongAnswers;
        currentScore.text = correctAnswers.ToString();

        // Passing true selects the lower-is-better branch of CalculateStars, which also returns 0
        // when reachedEnd is false.
        amountOfStars = CalculateStars(correctAnswers, true);

        scoreText.text = "Wrong\nAnswers";
        scoreGO.SetActive(true);
        bestSroce.transform.parent.gameObject.SetActive(false);

        // When reachedEnd is false the title keeps whatever text it already had.
        if (endScreen.reachedEnd)
        {
            title.text = "Well Done";
        }

        if (amountOfStars >= 1)
        {
            queuedClip = wellClip;
        }
        else
        {
            queuedClip = failClip;
        }

        string smailS = string.Empty;
        int diff = 0;
        // The message tells how far the count is from the next threshold. For example, 7 wrong
        // answers with a 1-star condition of 5 gives diff 2 and "You need 2 less wrong answers to
        // get 1 star". The plural s is added only when diff is above 1.
        switch (amountOfStars)
        {
            case 0:
                diff = correctAnswers - endScreen.star1_Conditions;
                smailS = diff > 1 ? "s" : string.Empty;
                text.text = "You need " + diff + " less wrong answer" + smailS + " to get 1 star";
                break;
            case 1:
                diff = correctAnswers - endScreen.star2_Conditions;
                smailS = diff > 1 ? "s" : string.Empty;
                text.text = "You need " + diff + " less wrong answer" + smailS + " to get 2 stars";
                break;
            case 2:
                diff = correctAnswers - endScreen.star3_Conditions;
                smailS = diff > 1 ? "s" : string.Empty;
                text.text = "You need " + diff + " less wrong answer" + smailS + " to get 3 stars";
                break;
            case 3:
                diff = correctAnswers - endScreen.starG_Conditions;
                smailS = diff > 1 ? "s" : string.Empty;
                text.text = "You need " + diff + " less wrong answer" + smailS + " to get gold stars";
                break;
            case 4:
                text.text = "Perfect!";
                break;
        }

        doneIcon.SetActive(false);
        starsGO.SetActive(true);

        if (amountOfStars >= 3)
        {
            spotlights.SetActive(true);
            endScreenAnimator.PlaySpotlightsAnimation();
        }

        if (amountOfStars >= 2)
        {
            tryAgain = false;
            smartButtonText.text = "Continue";
        }
        else
        {
            tryAgain = true;
            smartButtonText.text = "Try again";
        }

        // Running out of limited time overrides everything set above, whatever the stars: the
        // message is cleared, and the button and clip switch to retry and fail.
        if (!endScreen.unlimitedTime && endScreen.currentTime <= 0)
        {
            title.text = "Time's up";
            text.text = string.Empty;
            tryAgain = true;
            smartButtonText.text = "Try again";
            queuedClip = failClip;
        }

        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// Combo games count correct answers, so more is better and diff is the threshold minus the
    /// count.
    /// </summary>
    void EndScreen_Combo_MiniGame()
    {
        int correctAnswers = endScreen.correctAnswers;
        currentScore.text = correctAnswers.ToString();

        amountOfStars = CalculateStars(correctAnswers, false);

        scoreText.text = "Correct\nAnswers";
        scoreGO.SetActive(true);
        bestSroce.transform.parent.gameObject.SetActive(false);

        title.text = "Well Done";

        if (amountOfStars >= 1)
        {
            queuedClip = wellClip;
        }
        else
        {
            queuedClip = failClip;
        }

        string smailS = string.Empty;
        int diff = 0;
        // For example, a 2-star condition of 8 and 5 correct answers (1 star) gives diff 3: "You
        // need 3 more correct answers to get 2 stars".
        switch (amountOfStars)
        {
            case 0:
                diff = endScreen.star1_Conditions - correctAnswers;
                smailS = diff > 1 ? "s" : string.Empty;
                text.text = "You need " + diff + " more correct answer" + smailS + " to get 1 star";
                break;
            case 1:
                diff = endScreen.star2_Conditions - correctAnswers;
                smailS = diff > 1 ? "s" : string.Empty;
                text.text = "You need " + diff + " more correct answer" + smailS + " to get 2 stars";
                break;
            case 2:
                diff = endScreen.star3_Conditions - correctAnswers;
                smailS = diff > 1 ? "s" : string.Empty;
                text.text = "You need " + diff + " more correct answer" + smailS + " to get 3 stars";
                break;
            case 3:
                diff = endScreen.starG_Conditions - correctAnswers;
                smailS = diff > 1 ? "s" : string.Empty;
                text.text = "You need " + diff + " more correct answer" + smailS + " to get gold stars";
                break;
            case 4:
                text.text = "Perfect!";
                break;
        }

        doneIcon.SetActive(false);
        starsGO.SetActive(true);

        if (amountOfStars >= 3)
        {
            spotlights.SetActive(true);
            endScreenAnimator.PlaySpotlightsAnimation();
        }

        if (amountOfStars >= 2)
        {
            tryAgain = false;
            smartButtonText.text = "Continue";
        }
        else
        {
            tryAgain = true;
            smartButtonText.text = "Try again";
        }
        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// Reached when the default path did not reach the end. It is always a retry with the time
    /// clip, and the message always points at the 1-star threshold whatever CalculateStars returns.
    /// </summary>
    void EndScreen_DefaultNotPass()
    {
        tryAgain = true;
        smartButtonText.text = "Try again";

        if (!endScreen.unlimitedTime && endScreen.currentTime <= 0)
        {
            title.text = "Time's up";
        }
        else
        {
            title.text = " ";
        }

        doneIcon.SetActive(false);
        starsGO.SetActive(true);

        int correctAnswers = endScreen.correctAnswers;
        currentScore.text = correctAnswers.ToString();

        amountOfStars = CalculateStars(correctAnswers, false);

        scoreText.text = "Correct\nAnswers";
        scoreGO.SetActive(true);

        int diff = endScreen.star1_Conditions - correctAnswers;
        string smailS = diff > 1 ? "s" : string.Empty;
        text.text = "You need " + diff + " more correct answer" + smailS + " to get 1 star";

        queuedClip = timeClip;

        StartCoroutine(PlayAudio());
    }

    /// <summary>
    /// With no correct answers, the pass shows only the done icon. Otherwise it scores like the
    /// combo layout, with a time's-up title when limited time ran out.
    /// </summary>
    void EndScreen_DefaultPass()
    {
        if (endScreen.correctAnswers == 0)
        {
            tryAgain = false;

            title.text = "Well Done!";
            smartButtonText.text = "Continue";

            text.text = " ";

            starsGO.SetActive(false);
            doneIcon.SetActive(true);
            scoreGO.SetActive(false);
            endScreenAnimator.PlayShowDone();
        }
        else
        {
            if (!endScreen.unlimitedTime && endScreen.currentTime <= 0)
            {
                title.text = "Time's up";
            }
            else
            {
                title.text = "Well Done";
            }

            starsGO.SetActive(true);
            doneIcon.SetActive(false);

            int correctAnswers = endScreen.correctAnswers;
            currentScore.text = correctAnswers.ToString();

            scoreText.text = "Correct\nAnswers";
            scoreGO.SetActive(true);

            amountOfStars = CalculateStars(correctAnswers, false);

            string smailS = string.Empty;
            int diff = 0;
            switch (amountOfStars)
            {
                case 0:
                    diff = endScreen.star1_Conditions - correctAnswers;
                    smailS = diff > 1 ? "s" : string.Empty;
                    text.text = "You need " + diff + " more correct answer" + smailS + " to get 1 star";
                    break;
                case 1:
                    diff = endScreen.star2_Conditions - correctAnswers;
                    smailS = diff > 1 ? "s" : string.Empty;
                    text.text = "You need " + diff + " more correct answer" + smailS + " to get 2 stars";
                    break;
                case 2:
                    diff = endScreen.star3_Conditions - correctAnswers;
                    smailS = diff > 1 ? "s" : string.Empty;
                    text.text = "You need " + diff + " more correct answer" + smailS + " to get 3 stars";
                    break;
                case 3:
                    diff = endScreen.starG_Conditions - correctAnswers;
                    smailS = diff > 1 ? "s" : string.Empty;
                    text.text = "You need " + diff + " more correct answer" + smailS + " to get gold stars";
                    break;
                case 4:
                    text.text = "Perfect!";
                    break;
            }

            if (amountOfStars >= 3)
            {
                spotlights.SetActive(true);
                endScreenAnimator.PlaySpotlightsAnimation();
            }

            if (amountOfStars >= 2)
            {
                tryAgain = false;
                smartButtonText.text = "Continue";
            }
            else
            {
                tryAgain = true;
                smartButtonText.text = "Try again";
            }
        }
        // Every default pass gets the well-done clip, including the time's-up case.
        queuedClip = wellClip;

        StartCoroutine(PlayAudio());
    }

    #endregion EndScreen

    #region ButtonHandlers
    /// <summary>
    /// Handler for the single result button. The layout methods set its label together with
    /// tryAgain.
    /// </summary>
    public void SmartButtonPressed()
    {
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
    /// Only raises the exit event; it does not hide the screen.
    /// </summary>
    public void ExitPressed()
    {
        if (OnExit_Pressed != null)
        {
            OnExit_Pressed();
        }
    }

    /// <summary>
    /// Raises the restart event before hiding, so listeners run while the end-menu flag is still
    /// set.
    /// </summary>
    public void RestartPressed()
    {
        if (OnRestart_Pressed != null)
        {
            OnRestart_Pressed();
        }
        Hide();
    }

    /// <summary>
    /// Same as RestartPressed, but passes the part index on to listeners.
    /// </summary>
    public void RestartFromPartPressed(int _partNumber)
    {
        if (OnRestartPart_Pressed != null)
        {
            OnRestartPart_Pressed(_partNumber);
        }

        Hide();
    }

    public void OnRatePressed()
    {
        RatingMenuPage.Show(RatingTaskHolder.CurrentTask, "MiniGameEndMenu", null);
    }
    #endregion ButtonHandlers

    #region Stars
    /// <summary>
    /// Calculates the stars.
    /// </summary>
    /// <returns>Amount of stars 0-4, where 4 means gold stars</returns>
    /// <param name="correctAnswers">Amount of counted answers (wrong answers when checking questions).</param>
    /// <param name="checkForQuestion">Whether fewer answers earn more stars.</param>
    private int CalculateStars(int correctAnswers, bool checkForQuestion)
    {
        int amount = 0;

        // There are three ways to count. Gameplay games average per-lick stars; otherwise higher
        // counts are better, unless checkForQuestion is true, in which case lower counts (wrong
        // answers) are better. Each branch also sets the three star sprites and the empty
        // placeholders to match the result.
        if (MiniGameMain.GameplayGame)
        {
            EnableEmptyStars(true);
            MiniGameMain mm = MiniGameMain.Instance;
            for (int i = 0; i < mm.ListOfLicks.Count; i++)
            {
                // Any lick with zero stars makes the whole result 0 (case 0 below hides the stars).
                if (mm.ListOfLicks[i].stars == 0)
                {
                    amount = 0;
                    break;
                }
                amount += mm.ListOfLicks[i].stars;
            }
            // The average is truncated to an integer: licks with 3, 3 and 2 stars give 8 / 3 =
            // 2.67, so 2 stars.
            amount = (int)(amount / (mm.ListOfLicks.Count * 1.0f));

            // Gold (4) hides the empty placeholders because all three stars are filled.
            switch (amount)
            {
                case 0:
                    stars[0].gameObject.SetActive(false);
                    stars[1].gameObject.SetActive(false);
                    stars[2].gameObject.SetActive(false);
                    break;
                case 1:
                    stars[0].gameObject.SetActive(true);
                    stars[1].gameObject.SetActive(false);
                    stars[2].gameObject.SetActive(false);

                    stars[0].spriteName = "StarSilver";
                    break;
                case 2:
                    stars[0].gameObject.SetActive(true);
                    stars[1].gameObject.SetActive(true);
                    stars[2].gameObject.SetActive(false);

                    stars[0].spriteName = "StarSilver";
                    stars[1].spriteName = "StarSilver";
                    break;
                case 3:
                    stars[0].gameObject.SetActive(true);
                    stars[1].gameObject.SetActive(true);
                    stars[2].gameObject.SetActive(true);

                    stars[0].spriteName = "StarSilver";
                    stars[1].spriteName = "StarSilver";
                    stars[2].spriteName = "StarSilver";
                    break;
                case 4:
                    stars[0].gameObject.SetActive(true);
                    stars[1].gameObject.SetActive(true);
                    stars[2].gameObject.SetActive(true);

                    stars[0].spriteName = "StarGold";
                    stars[1].spriteName = "StarGold";
                    stars[2].spriteName = "StarGold";
                    EnableEmptyStars(false);
                    break;
            }
        }
        else if (checkForQuestion == false)
        {
            EnableEmptyStars(true);
            // Gold is checked first, then the silver thresholds nest. For example, with conditions
            // 3, 5 and 7, gold at 9 and 6 correct answers, star1 and star2 pass but star3 does
            // not, giving 2 stars with the third sprite hidden.
            if (correctAnswers >= endScreen.starG_Conditions)
            {
                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(true);

                stars[0].spriteName = "StarGold";
                stars[1].spriteName = "StarGold";
                stars[2].spriteName = "StarGold";
                amount = 4;
                EnableEmptyStars(false);
            }
            else if (correctAnswers >= endScreen.star1_Conditions)
            {
                stars[0].gameObject.SetActive(true);
                stars[0].spriteName = "StarSilver";

                if (correctAnswers >= endScreen.star2_Conditions)
                {
                    stars[1].gameObject.SetActive(true);
                    stars[1].spriteName = "StarSilver";

                    if (correctAnswers >= endScreen.star3_Conditions)
                    {
                        stars[2].gameObject.SetActive(true);
                        stars[2].spriteName = "StarSilver";
                        amount = 3;
                    }
                    else
                    {
                        stars[2].gameObject.SetActive(false);
                        amount = 2;
                    }
                }
                else
                {
                    stars[1].gameObject.SetActive(false);
                    stars[2].gameObject.SetActive(false);
                    amount = 1;
                }
            }
            else
            {
                stars[0].gameObject.SetActive(false);
                stars[1].gameObject.SetActive(false);
                stars[2].gameObject.SetActive(false);
                EnableEmptyStars(true);
                amount = 0;
            }
        }
        else
        {
            // A question game that did not reach the end earns nothing, whatever the count.
            if (endScreen.reachedEnd == false)
            {
                EnableEmptyStars(true);
                stars[0].gameObject.SetActive(false);
                stars[1].gameObject.SetActive(false);
                stars[2].gameObject.SetActive(false);
                return amount = 0;
            }

            // Lower is better here. With gold at 0, star1 at 5, star2 at 3, star3 at 1 and 2 wrong
            // answers, gold and star3 fail but star1 and star2 hold, giving 2.
            if (correctAnswers <= endScreen.starG_Conditions)
            {
                EnableEmptyStars(false);
                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(true);

                stars[0].spriteName = "StarGold";
                stars[1].spriteName = "StarGold";
                stars[2].spriteName = "StarGold";
                return amount = 4;
            }
            else
            {
                EnableEmptyStars(true);
                if (correctAnswers <= endScreen.star1_Conditions)
                {
                    stars[0].gameObject.SetActive(true);
                    stars[0].spriteName = "StarSilver";

                    if (correctAnswers <= endScreen.star2_Conditions)
                    {
                        stars[1].gameObject.SetActive(true);
                        stars[1].spriteName = "StarSilver";

                        if (correctAnswers <= endScreen.star3_Conditions)
                        {
                            stars[2].gameObject.SetActive(true);
                            stars[2].spriteName = "StarSilver";
                            return amount = 3;
                        }
                        else
                        {
                            stars[2].gameObject.SetActive(false);
                            return amount = 2;
                        }
                    }
                    else
                    {
                        stars[1].gameObject.SetActive(false);
                        stars[2].gameObject.SetActive(false);
                        return amount = 1;
                    }
                }
                else
                {
                    stars[0].gameObject.SetActive(false);
                    stars[1].gameObject.SetActive(false);
                    stars[2].gameObject.SetActive(false);
                    return amount = 0;
                }
            }
        }
        return amount;
    }
    #endregion Stars

    #region Audio
    /// <summary>
    /// Waits playVoiceAfterSec, then plays whichever clip is queued at that moment and clears it.
    /// If several of these coroutines are pending, only the first to finish plays anything.
    /// </summary>
    private IEnumerator PlayAudio()
    {
        yield return new WaitForSeconds(playVoiceAfterSec);

        if (queuedClip != null)
        {
            queuedClip.Play(AudioPreferences.SoundEffectVolume, false, false);
            queuedClip = null;
        }
    }
    #endregion

    /// <summary>
    /// Toggles the three placeholder objects behind the stars; the array needs at least three
    /// entries.
    /// </summary>
    private void EnableEmptyStars(bool _flag)
    {
        emptyStars[0].SetActive(_flag);
        emptyStars[1].SetActive(_flag);
        emptyStars[2].SetActive(_flag);
    }

}
