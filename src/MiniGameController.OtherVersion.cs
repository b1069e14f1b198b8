/*
 * Runs one mini-game session: it receives the game type, mode and content lists before play,
 * starts the game through MiniGameMain, and rates the result in stars when a static end-screen
 * event fires. StartGame stores the callback and TaskSource, and EndGame reads them to choose
 * between handing control back, closing at once, or scoring. The score is passed to the current
 * task, and metrics are sent after a short delay. EndGameCompletely and OnDestroy reset the static
 * MiniGameMain and MiniGameMenus flags that the next session reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameContent;
using MicSignalModule;
using Drasaren.Microphone;
using AudioNative;
using Zenject;
using Debug = UnityEngine.Debug; //Drasaren namepace reference Debug class 
using UniRx;

public class MiniGameController : MonoBehaviour
{
    Drasaren.Microphone.MicSignalFeeder mic;
    System.IDisposable recordingHandle;
    public MiniGameMain miniGameMain;
    public GameObject backgroundGO; //Initialized in scene
    /// <summary>
    /// Star thresholds in ascending order, one per star level from 1 to 4; EndGame reads indexes 0
    /// to 3.
    /// </summary>
    List<int> stars = new List<int>();
    private int star; // 0 - if do not pass, 1-4 - passed with stars
    private int resultToSave; //negative - wrong answers, positive - score

    AsyncScene asyncBackgroundScene;

    private System.Action callback;
    private TaskSource source;

    ZenjectSceneLoader sceneLoader;

    /// <summary>
    /// Subscribes to the static end and exit events; OnDestroy removes them so the events do not
    /// keep calling a destroyed controller.
    /// </summary>
    protected void Awake()
    {
        PauseMenuPage.OnExit_Pressed += EndGameCompletely;
        MiniGameEndMenu.OnExit_Pressed += EndGameCompletely;
        BendMinigame.OnShowEndScreen += EndGame;
        MiniGameGeneralLogic.OnShowEndScreen += EndGame;
        MGLickLogic.OnShowEndScreen += EndGame;
    }

    protected void OnDestroy()
    {
        Disposable.SafeDispose(ref recordingHandle);
        PauseMenuPage.OnExit_Pressed -= EndGameCompletely;
        MiniGameEndMenu.OnExit_Pressed -= EndGameCompletely;
        BendMinigame.OnShowEndScreen -= EndGame;
        MiniGameGeneralLogic.OnShowEndScreen -= EndGame;

        // Resets the static session state so a later mini-game does not inherit this one's type or
        // menu flags.
        MiniGameMain.GameplayGame = false;
        MiniGameMain.SheetMiniGame = false;
        SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet = false;
        MiniGameMain.NeverShowEndScreen = false;
        MiniGameMenus.IsEndMenu = false;
        MiniGameMenus.IsPresentMenu = false;
        MGLickLogic.OnShowEndScreen -= EndGame;
        MiniGameMain.MiniGameType = MiniGameType.None;
    }

    protected void Start()
    {
        SingletonBehaviour<PrivarenMenuManager>.Instance.menuBackgrounds.SetActive(false);
    }

    /// <summary>
    /// Zenject can inject after Unity has already called OnEnable, when mic was still null, so the
    /// recording request is repeated here once mic is set.
    /// </summary>
    [Inject]
    public void Initialize(MicSignalFeeder _mic, ZenjectSceneLoader _sceneLoader)
    {
        mic = _mic;
        sceneLoader = _sceneLoader;

        if (enabled)
            OnEnable();
    }

    protected void OnEnable()
    {
        // The null check stops a second recording request if OnEnable runs again while a handle is
        // still held.
        if (recordingHandle == null && mic != null)
            recordingHandle = mic.RequestRecording();
    }

    protected void OnDisable()
    {
        Disposable.SafeDispose(ref recordingHandle);
    }

    public void SetType(int type, string mode, bool sheet)
    {
        MiniGameMain.MiniGameType = (MiniGameType)type;

        // An unrecognised mode string leaves MiniGameMode at its previous value.
        switch (mode)
        {
            case "combo":
                MiniGameMain.MiniGameMode = MiniGameMode.Combo;
                break;
            case "once":
                MiniGameMain.MiniGameMode = MiniGameMode.Once;
                break;
            case "practice":
                MiniGameMain.MiniGameMode = MiniGameMode.Practice;
                break;
            case "round":
                MiniGameMain.MiniGameMode = MiniGameMode.Round;
                break;
            default:
                break;
        }

        MiniGameMain.SheetMiniGame = sheet;

        // Lick_Play runs without the additive background scene; EndGameCompletely hides the scene
        // under the same condition, so the two checks must stay in step.
        if (MiniGameMain.MiniGameType != MiniGameType.Lick_Play)
        {
            asyncBackgroundScene = AsyncScene.Create(sceneLoader, "BackgroundScene", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            asyncBackgroundScene.Show().Subscribe();
        }
    }

    public void SetBendGameParameters(Dictionary<string, object> param)
    {
        miniGameMain.BendGameParameters = param;
    }

    public void AddLicks(List<Lick> list)
    {
        miniGameMain.ListOfLicks.AddRange(list);
    }

    public void AddQuiz(List<Quiz> list)
    {
        miniGameMain.ListOfQuiz.AddRange(list);
    }

    /// <summary>
    /// ListOfNames and ListOfDisplayNames are filled together by every Add method, so the same
    /// index refers to the same item in both lists.
    /// </summary>
    public void AddTablature(Tablature tablature)
    {
        miniGameMain.ListOfTablatures.Add(tablature);
        miniGameMain.ListOfNames.Add(tablature.name);
        miniGameMain.ListOfDisplayNames.Add(tablature.displayName);
    }

    public void AddTablature(List<Tablature> list)
    {
        miniGameMain.ListOfTablatures.AddRange(list);
        foreach (var tab in list)
        {
            miniGameMain.ListOfNames.Add(tab.name);
            miniGameMain.ListOfDisplayNames.Add(tab.displayName);
        }
    }

    public void AddSheet(Sheet sheet)
    {
        miniGameMain.ListOfSheets.Add(sheet);
        miniGameMain.ListOfNames.Add(sheet.name);
        miniGameMain.ListOfDisplayNames.Add(sheet.displayName);
    }

    public void AddSheet(List<Sheet> list)
    {
        miniGameMain.ListOfSheets.AddRange(list);
        foreach (var sheet in list)
        {
            miniGameMain.ListOfNames.Add(sheet.name);
            miniGameMain.ListOfDisplayNames.Add(sheet.displayName);
        }
    }

    /// <summary>
    /// A plain choice has no separate display name, so the same string goes into both parallel
    /// lists.
    /// </summary>
    public void AddChooses(string choose)
    {
        miniGameMain.ListOfNames.Add(choose);
        miniGameMain.ListOfDisplayNames.Add(choose);
    }

    public void AddChooses(List<string> list)
    {
        miniGameMain.ListOfNames.AddRange(list);
        miniGameMain.ListOfDisplayNames.AddRange(list);
    }

    public void AddSkip(List<string> list)
    {
        miniGameMain.ListOfSkip.AddRange(list);
    }

    public void AddRounds(List<Round> list)
    {
        miniGameMain.ListOfRounds.AddRange(list);
    }

    public void SetStars(List<int> array)
    {
        stars.AddRange(array);
    }

    /// <summary>
    /// An index beyond the end of the list, or an empty list, gives 0 rather than throwing; for
    /// stars [5,10,15,20], GetStars(4) returns 0.
    /// </summary>
    public int GetStars(int n)
    {
        if (stars.Count == 0 || stars.Count <= n)
            return 0;

        return stars[n];
    }

    public int GetStar()
    {
        return this.star;
    }

    public void StartGame(TaskContext taskContext, System.Action callback, TaskSource source)
    {
        if (taskContext.ActionTask != null)
        {
            taskContext.ActionTask.MarkStarted();
            miniGameMain.SongId = taskContext.ActionTask.SongId;
        }

        // Source is set on the context before Init so MiniGameMain sees it during initialisation;
        // callback and source are kept for EndGame.
        taskContext.Source = source;
        miniGameMain.Init(this, taskContext);
        this.callback = callback;
        this.source = source;
    }

    private void DeinitializeBendGame()
    {
        var exerciseSong = LanleTor.MediaManager.LiveSongIfPlaying() as ExerciseSong;
        if (exerciseSong == null)
            return;

        exerciseSong.SetExerciseStepMode(false);
    }

    /// <summary>
    /// Bend_Play leaves exercise-step mode before any branch runs, including the early returns.
    /// </summary>
    void EndGame() //called from special triggers after end conditions achieved
    {
        if (MiniGameMain.MiniGameType == MiniGameType.Bend_Play)
            DeinitializeBendGame();

        // When started from a song overview with a callback, scoring is skipped and the callback
        // runs after a delay of 10 behind a loading screen.
        if (source == TaskSource.SongOverview && callback != null)
        {
            GenericLoadingScreen.Show(string.Empty, string.Empty, false, null);
            CoroutineHelper.InvokeDelayed(SingletonBehaviour<CoroutineRunner>.Instance, 10, callback);
            return;
        }

        if (source == TaskSource.ChordChart)
        {
            EndGameCompletely();
            return;
        }

        // Thresholds are ascending counts of correct answers and need at least four entries; for
        // stars [5,10,15,20] and 12 correct answers, 12 fails 20 and 15 but passes 10, giving 2
        // stars.
        miniGameMain = SingletonBehaviour<MiniGameMain>.Instance;

        if (MiniGameMain.MiniGameType == MiniGameType.Bend_Play)
        {
            star = -1;
        }
        else if (MiniGameMain.MiniGameMode == MiniGameMode.Combo)
        {
            if (miniGameMain.EndScreenConditions != null && stars.Count > 0)
            {
				var points = miniGameMain.EndScreenConditions.correctAnswers; 
				resultToSave = points;

                if (points >= stars[3])
                {
                    star = 4;
                }
                else if (points >= stars[2])
                {
                    star = 3;
                }
                else if (points >= stars[1])
                {
                    star = 2;
                }
                else if (points >= stars[0])
                {
                    star = 1;
                }
                else
                {
                    star = 0;
                }
            }
            else
            {
                //Infinity mode no stars
                star = -1;
            }
        }
        else if (MiniGameMain.MiniGameMode == MiniGameMode.Once && MiniGameMain.MiniGameType != MiniGameType.Chord_Play)
        {
            // A timed game that ran out of time scores 0 stars, whatever the number of wrong
            // answers.
            if (!miniGameMain.EndScreenConditions.unlimitedTime && miniGameMain.EndScreenConditions.currentTime <= 0 && stars.Count > 0)
            {
                //Time is out
                star = 0;
            }
            else if (stars.Count > 0)
            {
                // Here the thresholds count allowed wrong answers, so fewer mistakes give more
                // stars; for stars [6,4,2,0] and 3 wrong answers, 3 fails 0 and 2 but passes 4,
                // giving 2. The count is saved negated.
                var answers = miniGameMain.EndScreenConditions.wrongAnswers;
                resultToSave = answers * -1;

                if (answers <= stars[3])
                {
                    star = 4;
                }
                else if (answers <= stars[2])
                {
                    star = 3;
                }
                else if (answers <= stars[1])
                {
                    star = 2;
                }
                else if (answers <= stars[0])
                {
                    star = 1;
                }
                else
                {
                    star = 0;
                }
            }
            else
            {
                //Infinity mode no stars
                star = -1;
            }
        }
        else if (MiniGameMain.MiniGameMode == MiniGameMode.Once || MiniGameMain.MiniGameMode == MiniGameMode.Practice || MiniGameMain.MiniGameMode == MiniGameMode.Round)
        {
            // These modes give no star rating (-1) unless the timer expired, which scores 0.
            if (miniGameMain.EndScreenConditions.unlimitedTime == true)
            {
                star = -1;
            }
            else if (miniGameMain.EndScreenConditions.currentTime > 0)
            {
                star = -1;
            }
            else
            {
                star = 0;
            }
        }
        else if (MiniGameMain.MiniGameType == MiniGameType.Lick_Play)
        {
            // Any lick with 0 stars makes the result 0; otherwise the lick stars are summed and
            // divided by the lick count, then truncated. Starting from 0, licks of 3, 2 and 2 give
            // 7 / 3 = 2.33, truncated to 2.
            for (var i = 0; i < miniGameMain.ListOfLicks.Count; i++)
            {
                if (miniGameMain.ListOfLicks[i].stars == 0)
                {
                    star = 0;
                    break;
                }
                else
                {
                    star += miniGameMain.ListOfLicks[i].stars;
                }
            }
            star = (int)(star / (miniGameMain.ListOfLicks.Count * 1f));
        }
        else
        {
            star = -1;
        }

        // Ratings other than 0, including -1, are sent to the current task. The higher of the new
        // and the stored star count is passed, so a stored rating is not lowered.
        if (star != 0)
        {
            var task = TaskManager.CurrentTask;

            if (task != null)
            {
                task.SetTaskResult(1f, star > task.Stars ? star : task.Stars, true, true, false);
            }
        }

        StartCoroutine(SendMetrics());
    }

    /// <summary>
    /// Reports the session after 0.75 s. Only a rating of 0 counts as failed; -1 is reported as
    /// succeeded.
    /// </summary>
    IEnumerator SendMetrics()
    {
        yield return new WaitForSeconds(0.75f);

        if (SingletonBehaviour<MiniGameMain>.Instance != null)
        {
            SessionMetrics.AddCurrentMinigame(SingletonBehaviour<MiniGameMain>.Instance, star == 0 ? "failed" : "succeeded");
        }
    }

    /// <summary>
    /// Uses asyncBackgroundScene for every type except Lick_Play, so it depends on SetType having
    /// created the scene.
    /// </summary>
    void EndGameCompletely() //called from endMenu Buttons
    {
        if (MiniGameMain.GameplayGame && SingletonBehaviour<MainGameplayController>.Instance.InMainGamePlay)
        {
            SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay().Subscribe();
        }

        if (MiniGameMain.MiniGameType != MiniGameType.Lick_Play)
        {
            asyncBackgroundScene.Hide().Subscribe();
        }

        MiniGameMain.GameplayGame = false;
        MiniGameMain.SheetMiniGame = false;
        SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet = false;
        MGLickMenuPage.Hide();
        MiniGameMenus.IsEndMenu = false;
        MiniGameMenus.IsPresentMenu = false;

        PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");
        GuitarHighlightManager.DisableHighlights(null);
        // Quiz textures are destroyed and quiz audio disposed before the collections are cleared,
        // so no clip or texture is left without an owner.
        if (MiniGameMain.MiniGameType == MiniGameType.Question_Quiz)
        {
            if (miniGameMain.ListOfTexturesForQuiz != null)
            {
                foreach (var item in miniGameMain.ListOfTexturesForQuiz)
                {
                    Destroy(item.Value);
                }
                miniGameMain.ListOfTexturesForQuiz.Clear();
            }

            if (miniGameMain.ListOfAudiosForQuiz != null)
            {
                foreach (var item in miniGameMain.ListOfAudiosForQuiz.Values)
                { 
                    item.Dispose();
                }
                miniGameMain.ListOfAudiosForQuiz.Clear();
            }
        }

        // Reset last, because the checks above still read the current type.
        MiniGameMain.MiniGameType = MiniGameType.None;
    }
}
