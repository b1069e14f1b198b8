/*
 * Sets up and tears down one mini game session. Callers first pick the content type and mode with
 * SetType, fill the shared MiniGameMain lists through the Add methods, load star thresholds with
 * SetStars, and then call StartGame, which finds the current mission task and its song id before
 * running miniGameMain.Init. When one of the game logic classes raises OnShowEndScreen, EndGame
 * turns the end-screen results into a star rating, updates the mission task and sends metrics
 * after a short delay. An exit from the pause or end menu runs EndGameCompletely, which resets the
 * static flags on MiniGameMain and MiniGameMenus, navigates away and frees quiz textures and
 * audio. A microphone recording handle is held only while the component is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Evaluation;
using Drasaren.Microphone;
using LanleTor;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MiniGameController : MonoBehaviour
{
    /// <summary>
    /// Requested in OnEnable and released in both OnDisable and OnDestroy; the null check in
    /// OnEnable keeps a second request from replacing a live handle.
    /// </summary>
    private IDisposable recordingHandle;
    public MiniGameMain miniGameMain;

    /// <summary>
    /// Score thresholds in rising star order; EndGame reads indices 0 to 3, so the Combo and Once
    /// scoring paths need at least four entries. SetStars appends to this list and does not replace
    /// it.
    /// </summary>
    private List<int> stars = new List<int>();
    public GameObject backgroundGO;

    /// <summary>
    /// Rating from EndGame: -1 means no rating, 0 means failed, 1 to 4 are stars. GetStar and
    /// SendMetrics read it.
    /// </summary>
    int star;
    /// <summary>
    /// Combo stores the correct count and Once stores the wrong count negated, so a larger value is
    /// better in both modes.
    /// </summary>
    int resultToSave;

    private GameObject wavesGO;

    void Awake()
    {
        // These are static events, so each subscription here must be matched by the removal in
        // OnDestroy, or the events keep calling a destroyed controller.
        MiniGamePauseMenu.OnExit_Pressed += EndGameCompletely;
        MiniGameEndMenu.OnExit_Pressed += EndGameCompletely;

        MiniGameLickLogic.OnShowEndScreen += EndGame;
        BendMinigame.OnShowEndScreen += EndGame;
        MiniGameGeneralLogic.OnShowEndScreen += EndGame;
    }

    void OnDestroy()
    {
        Disposable.SafeDispose(ref recordingHandle);

        MiniGamePauseMenu.OnExit_Pressed -= EndGameCompletely;
        MiniGameEndMenu.OnExit_Pressed -= EndGameCompletely;

        MiniGameLickLogic.OnShowEndScreen -= EndGame;
        BendMinigame.OnShowEndScreen -= EndGame;
        MiniGameGeneralLogic.OnShowEndScreen -= EndGame;

        // Clears the same static flags as EndGameCompletely, plus gameType, so a controller
        // destroyed without the exit menu leaves no mini game state behind.
        MiniGameMain.GameplayGame = false;
        MiniGameMain.sheetMiniGame = false;
        MiniGameMain.showInstrumentAndSheet = false;
        MiniGameMenus.IsEndMenu = false;
        MiniGameMenus.IsPauseMenu = false;
        MiniGameMenus.IsPresentMenu = false;
        MiniGameMain.gameType = MiniGame.Content.None;
    }

    void Start()
    {
        // The background copy is parented at this object's local origin and kept in wavesGO so
        // DisableWave can hide it; DisableWave depends on Start having run first.
        GameObject tempWaves = Instantiate(backgroundGO);
        tempWaves.transform.parent = this.transform;
        tempWaves.transform.localPosition = Vector3.zero;
        wavesGO = tempWaves;

        PrivarenMenuManager.Instance.menuBackgrounds.SetActive(false);
    }

    void OnEnable()
    {
        var micFeeder = LanleTor.Instance.GetFeeder();
        if (recordingHandle == null && micFeeder != null)
        {
            recordingHandle = micFeeder.RequestRecording();
        }
    }

    void OnDisable()
    {
        Disposable.SafeDispose(ref recordingHandle);
    }

    public void SetType(int type, string mode, bool isSheet)
    {
        // The int is cast to the enum with no range check. A mode string other than the four cases
        // leaves gameMode at its previous value.
        MiniGameMain.gameType = (MiniGame.Content)type;

        switch (mode)
        {
            case "combo":
                MiniGameMain.gameMode = MiniGame.GameMode.Combo;
                break;
            case "once":
                MiniGameMain.gameMode = MiniGame.GameMode.Once;
                break;
            case "practice":
                MiniGameMain.gameMode = MiniGame.GameMode.Practice;
                break;
            case "round":
                MiniGameMain.gameMode = MiniGame.GameMode.Round;
                break;
        }

        MiniGameMain.sheetMiniGame = isSheet;
    }

    public void DisableWave()
    {
        wavesGO.SetActive(false);
    }

    public void SetBendGameParameters(Dictionary<string, object> _bendGameParameters) 
    {
        miniGameMain.bendGameParameters = _bendGameParameters;
    }

    public void AddLicks(List<MiniGame.SpeedExercise> data)
    {
        miniGameMain.listOfLicks.AddRange(data);
    }

    public void AddQuiz(List<MiniGame.QuizQuestion> data)
    {
        miniGameMain.listOfQuiz.AddRange(data);
    }

    /// <summary>
    /// Each chord shape adds one entry to the tablature, name and display-name lists, so these
    /// lists grow in step.
    /// </summary>
    public void AddTablature(MiniGame.ChordShape data)
    {
        miniGameMain.listOfTablatures.Add(data);
        miniGameMain.listOfNames.Add(data.name);
        miniGameMain.listOfDisplayNames.Add(data.displayName);
    }

    public void AddTablature(List<MiniGame.ChordShape> data)
    {
        miniGameMain.listOfTablatures.AddRange(data);

        foreach (MiniGame.ChordShape t in data)
        {
            miniGameMain.listOfNames.Add(t.name);
            miniGameMain.listOfDisplayNames.Add(t.displayName);
        }
    }

    public void AddSheet(MiniGame.SheetNotes data)
    {
        miniGameMain.listOfSheets.Add(data);
        miniGameMain.listOfNames.Add(data.name);
        miniGameMain.listOfDisplayNames.Add(data.displayName);
    }

    public void AddSheet(List<MiniGame.SheetNotes> data)
    {
        miniGameMain.listOfSheets.AddRange(data);

        foreach (MiniGame.SheetNotes t in data)
        {
            miniGameMain.listOfNames.Add(t.name);
            miniGameMain.listOfDisplayNames.Add(t.displayName);
        }
    }

    public void AddChooses(string str)
    {
        // A plain choice uses the same string as both its name and its display name.
        miniGameMain.listOfNames.Add(str);
        miniGameMain.listOfDisplayNames.Add(str);
    }

    public void AddChooses(List<string> str)
    {
        miniGameMain.listOfNames.AddRange(str);
        miniGameMain.listOfDisplayNames.AddRange(str);
    }

    public void AddSkip(List<string> str)
    {
        miniGameMain.listOfSkip.AddRange(str);
    }

    public void AddRounds(List<MiniGame.ChordLesson> data)
    {
        miniGameMain.listOfRounds.AddRange(data);
    }

    public void SetStars(List<int> stars)
    {
        this.stars.AddRange(stars);
    }

    /// <summary>
    /// Returns 0 for an index past the end, including when no thresholds were set.
    /// </summary>
    public int GetStars(int index)
    {
        if (stars.Count == 0 || stars.Count <= index)
            return 0;

        return stars[index];
    }

    public int GetStar()
    {
        return star;
    }

    public void StartGame(bool playAlong, bool isPractice, int numOfQuestions, int time, int comboMaxTime, int comboTime, int timeForNote, bool isChords, int score, bool _inTutorialMenu, bool _inInitialTutorialMenu, bool tutorial)
    {
        // Cleared first, so any task that is not a SongTask leaves the song id empty.
        miniGameMain.SongId = string.Empty;
        Task task = MissionManager.CurrentTask;
        if (task == null)
        {
            // With no current task, the mission's next task becomes current; this path expects
            // MissionManager.CurrentMission to be set.
            int objectiveIndex = MissionManager.CurrentMission.GetNextTaskIndex();
            task = MissionManager.CurrentMission.GetTask(objectiveIndex);
            MissionManager.CurrentTask = task;
        }

        if (task != null)
        {
            var lessonTask = task as SongTask;
            if (lessonTask != null)
            {
                miniGameMain.SongId = lessonTask.SongId;
            }
        }

        miniGameMain.Init(
			this, 
			playAlong,
			isPractice,
			numOfQuestions,
            time,
            comboMaxTime,
            comboTime,
			timeForNote,
            isChords,
            score,
            _inTutorialMenu,
            _inInitialTutorialMenu,
            tutorial);

        // Runs after Init, on whichever task is current by then.
        if(MissionManager.CurrentTask != null)
            MissionManager.CurrentTask.AddDependency();
    }

    void DeinitializeBendGame()
    {
        ExerciseSong exSong = LanleTor.Instance.GetExerciseSong();
        if (exSong == null)
            return;

        exSong.SetExerciseStepMode(false);
    }

    void EndGame()
    {
        // Bend games never get a rating; they only switch the exercise song out of step mode.
        if (MiniGameMain.gameType == MiniGame.Content.Bend_Play)
        {
            DeinitializeBendGame();
        }

        // Refreshed from the singleton before endScreenConditions is read below.
        miniGameMain = SingletonBehaviour<MiniGameMain>.Instance;

        if (MiniGameMain.gameType == MiniGame.Content.Bend_Play)
        {
            star = -1;
        }
        else if (MiniGameMain.gameMode == MiniGame.GameMode.Combo)
        {
            // Correct answers are checked against the highest threshold first. Example: thresholds
            // {3, 5, 7, 9} and 6 correct fails 9 and 7, passes 5, so star = 2.
            if (miniGameMain.endScreenConditions != null && stars.Count > 0)
            {
                int result = miniGameMain.endScreenConditions.correctAnswers;
                resultToSave = result;
                if (result >= stars[3])
                {
                    star = 4;
                }
                else if (result >= stars[2])
                {
                    star = 3;
                }
                else if (result >= stars[1])
                {
                    star = 2;
                }
                else if (result >= stars[0])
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
                star = -1;
            }
        }
        else if (MiniGameMain.gameMode == MiniGame.GameMode.Once && MiniGameMain.gameType != MiniGame.Content.Chord_Play) //Chord play doenst have stars
        {
            // Running out of a limited time fails outright. Otherwise fewer wrong answers is
            // better: thresholds {4, 3, 2, 0} and 1 wrong fails 0, passes 2, so star = 3.
            if (!miniGameMain.endScreenConditions.unlimitedTime && miniGameMain.endScreenConditions.currentTime <= 0 && stars.Count > 0)
            {
                star = 0;
            }
            else if (stars.Count > 0)
            {
                int result = miniGameMain.endScreenConditions.wrongAnswers;
                resultToSave = result * -1;
                if (result <= stars[3])
                {
                    star = 4;
                }
                else if (result <= stars[2])
                {
                    star = 3;
                }
                else if (result <= stars[1])
                {
                    star = 2;
                }
                else if (result <= stars[0])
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
                star = -1;
            }
        }
        else if (MiniGameMain.gameMode == MiniGame.GameMode.Once || MiniGameMain.gameMode == MiniGame.GameMode.Practice || MiniGameMain.gameMode == MiniGame.GameMode.Round)
        {
            if (miniGameMain.endScreenConditions.unlimitedTime)
            {
                star = -1;
            }
            else if (miniGameMain.endScreenConditions.currentTime > 0)
            {
                star = -1;
            }
            else
            {
                star = 0;
            }
        }
        else if (MiniGameMain.gameType == MiniGame.Content.Lick_Play)
        {
            for (int i = 0; i < miniGameMain.listOfLicks.Count; i++)
            {
                if (miniGameMain.listOfLicks[i].stars == 0)
                {
                    star = 0;
                    break;
                }
                else
                {
                    star += miniGameMain.listOfLicks[i].stars;
                }
            }
            star = (int)((float)star / ((float)(miniGameMain.listOfLicks.Count) * 1f));
        }
        else
        {
            star = -1;
        }

        // A failed game leaves the task alone. An unfinished task is marked complete, with stars
        // only if the rating beats its current stars; a finished task only ever has its stars
        // raised, and -1 never changes stars.
        if (star != 0)
        {
            Task lessonTask;
            if ((lessonTask = MissionManager.CurrentTask) != null)
            {
                if (lessonTask.Completion < 1)
                {
                    if (star != -1 && star > lessonTask.Stars)
                        lessonTask.SetTaskStatus(1, star);
                    else
                        lessonTask.SetCompletion(1);
                }
                else
                {
                    if (star != -1 && star > lessonTask.Stars)
                        lessonTask.SetStars(star);
                }
            }
        }

        StartCoroutine(SendMetrics());
    }

    IEnumerator SendMetrics()
    {
        // The delay gives the end screen time first; the singleton check skips metrics if
        // MiniGameMain is gone by then. Only star 0 reports "failed", so an unrated game reports
        // "succeeded".
        yield return new WaitForSeconds(0.75f);

        if (SingletonBehaviour<MiniGameMain>.Instance != null)
        {
            SessionMetrics.AddCurrentMinigame(SingletonBehaviour<MiniGameMain>.Instance, star == 0 ? "failed" : "succeeded");
        }
    }

    void EndGameCompletely()
    {
        // Main gameplay is exited only when this mini game was started from it and it is still
        // running.
        if(MiniGameMain.GameplayGame && MainGameplayController.Instance.InMainGamePlay)
            MainGameplayController.Instance.ExitMainGameplay();

        MiniGameMain.GameplayGame = false;
        MiniGameMain.sheetMiniGame = false;
        MiniGameMain.showInstrumentAndSheet = false;
        MiniGameMenus.IsEndMenu = false;
        MiniGameMenus.IsPauseMenu = false;
        MiniGameMenus.IsPresentMenu = false;

        // A daily lesson page takes priority; otherwise the mission menu is shown only when a
        // mission is active.
        if (DailyLessonStageMenuPage.Instance != null)
            PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");
        else if(MissionManager.CurrentMission != null)
            MissionMenuPage.Show();

        // Quiz textures are destroyed and quiz audio clips disposed, then both collections are
        // cleared so no entry points to a released resource.
        if (MiniGameMain.gameType == MiniGame.Content.Question_Quiz)
        {
            //destroy texture

            if (miniGameMain.listOfTexturesForQuiz != null)
            {
                foreach (KeyValuePair<string, Texture> entry in miniGameMain.listOfTexturesForQuiz)
                {
                    Destroy(entry.Value);
                }
                miniGameMain.listOfTexturesForQuiz.Clear();
            }

            //destroy audio

            if (miniGameMain.listOfAudiosForQuiz != null)
            {
                foreach (NativeAudioClip t in miniGameMain.listOfAudiosForQuiz.Values)
                {
                    t.Dispose();
                }
                miniGameMain.listOfAudiosForQuiz.Clear();
            }
        }

        // Reset last because the quiz check above still reads gameType.
        MiniGameMain.gameType = MiniGame.Content.None;
    }
}
