/*
 * Drives one mini-game session as a scene singleton. Other code fills the static mode and type
 * flags and the public lists of tablatures, sheets, names and quizzes, then calls Init. Init
 * derives display and timing settings into ScriptInfo, instantiates the menus plus the logic
 * prefabs matching MiniGameType, and fills the end-screen star conditions from the controller.
 * Quiz games first download their images and audio, and create their controller only once every
 * request has finished. Pausing is toggled from Escape or TogglePause and announced through static
 * events that gameplay listeners use to stop and restart evaluation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.Assertions;
using Zenject;
using I2.Loc;

public class MiniGameMain : SingletonBehaviour<MiniGameMain>
{
    public GameObject menusGO;
    public GameObject soundEffectsGO;
    public GameObject synthGO;
    public GameObject controllerLogicGO;
    public GameObject bendLogicGO;
    public GameObject VoiceTestLogicGO;
    public BoxCollider pauseButtonBox;
    public BoxCollider PauseButtonBox;
    public MiniGameDescription MiniGameDescription;
    public float TimerPlayDuration;
    public float TimerTotalDuration;

    // These variables are set by everyone
    // but normally only used by controller logic
    public static MiniGameMode MiniGameMode;

    public static MiniGameType MiniGameType = default(MiniGameType);

    public static bool DisableColorsForFingers;
    public static bool SheetMiniGame;
    public static bool NeverShowEndScreen;

    private DiContainer diContainer;

    private static bool gameplayGame;

    public static event EventHandler GameplayGameChanged;

    /// <summary>
    /// Raises GameplayGameChanged, with a null sender, only when the value actually changes;
    /// setting the same value twice fires nothing.
    /// </summary>
    public static bool GameplayGame
    {
        get{ return gameplayGame; }
        set
        {
            if (gameplayGame != value)
            {
                gameplayGame = value;

                if (GameplayGameChanged != null)
                {
                    GameplayGameChanged(null, EventArgs.Empty);
                }
            }
        }
    }
    public bool ShowFakeChords { get; private set; }
    public bool ShowDots { get; private set; }

    public MiniGameController MiniGameController { get; private set; }
    public MiniGameMenus MiniGameMenus { get; private set; }
    public MiniGameSoundEffects MiniGameSoundEffects { get; private set; }
    public int CurrentPart { get; set; }

    /// <summary>
    /// Raised by TogglePause only while no exercise is running.
    /// </summary>
    public static event PointerHandler OnResume_Pressed;
    public static event PointerHandler OnShow_PauseMenu;

    public static event PointerHandler<MiniGameType> OnEnter_MiniGame;


    [System.NonSerialized, HideInInspector]
    public List<Tablature> ListOfTablatures = new List<Tablature>();
    [System.NonSerialized, HideInInspector]
    public List<Sheet> ListOfSheets = new List<Sheet>();
    [System.NonSerialized, HideInInspector]
    public List<string> ListOfNames = new List<string>();
    [System.NonSerialized, HideInInspector]
    public List<string> ListOfDisplayNames = new List<string>();
    [System.NonSerialized, HideInInspector]
    public List<string> ListOfSkip = new List<string>();
    [System.NonSerialized, HideInInspector]
    public List<Round> ListOfRounds = new List<Round>();
    [System.NonSerialized, HideInInspector]
    public List<Lick> ListOfLicks = new List<Lick>();
    [System.NonSerialized, HideInInspector]
    public List<Quiz> ListOfQuiz = new List<Quiz>();

    /// <summary>
    /// Filled by StartQuizMinigame and keyed by the link each file came from; a failed download
    /// leaves no entry.
    /// </summary>
    public Dictionary<string, Texture> ListOfTexturesForQuiz;            // Needed for Quizes
    /// <summary>
    /// The clips are disposed and this dictionary set to null in OnDestroy.
    /// </summary>
    public Dictionary<string, NativeAudioClip> ListOfAudiosForQuiz;       // Needed for Quizes

    public Dictionary<string, object> BendGameParameters = new Dictionary<string, object>();

    public string SongId { get; set; }

    public EndScreenConditions EndScreenConditions = new EndScreenConditions();

    public ScriptMiniGameInfo ScriptInfo;

    /// <summary>
    /// Set true a short wait after Init and reset in OnDestroy; TogglePause ignores input until it
    /// is true.
    /// </summary>
    public static bool IsFinishedLoading;

    void Awake()
    {
        base.RegisterSingleton();

        PauseMenuPage.Show();
        PauseMenuPage.Hide();
    }

    [Inject]
    public void Initialize(DiContainer diContainer)
    {
        this.diContainer = diContainer;
    }

    void OnDestroy()
    {
        PauseMenuTrigger.Hide();

        PauseMenuPage.Hide();

        // Each quiz clip is disposed before the dictionary is dropped; non-quiz games never create
        // it, so the null check skips them.
        if (ListOfAudiosForQuiz != null)
        {
            foreach (NativeAudioClip audio in ListOfAudiosForQuiz.Values)
            {
                audio.Dispose();
            }

            ListOfAudiosForQuiz = null;
        }

        // Static, so it is reset here or the next session would start as already loaded.
        IsFinishedLoading = false;
        base.UnregisterSingleton();
    }

    /// <summary>
    /// Must run after the static flags and lists are set, since every derived value reads them.
    /// Later steps override earlier ones: Once mode replaces the clamped chord count, bend, lick
    /// and voice types force unlimited time over the mode's choice, and a SongId switches the mode
    /// to None after all of those.
    /// </summary>
    public void Init(MiniGameController miniGameController, ScriptMiniGameInfo scriptInfo)
    {
        if (OnEnter_MiniGame != null)
        {
            OnEnter_MiniGame (MiniGameType);
        }
        
        this.MiniGameController = miniGameController;

        PauseMenuTrigger.Show();

        this.ScriptInfo = scriptInfo;

        DisableColorsForFingers = scriptInfo.MGPView || scriptInfo.DisableColors;
        // True when the name list differs in length from the sheet list (sheet games) or the
        // tablature list; for example, 5 names and 3 tablatures give true.
        ShowFakeChords = SheetMiniGame ? ListOfSheets.Count != ListOfNames.Count : ListOfTablatures.Count != ListOfNames.Count;

        // A present screen needs at least two chords at the start, so 0 or 1 becomes 2.
        if (scriptInfo.ShowPresentScreen && scriptInfo.AmountOfChordsInBeginning < 2)
        {
            scriptInfo.AmountOfChordsInBeginning = 2;
        }

        // This runs after the raise to 2 and clamps to the sheet count, or the tablature count in
        // tablature games, so a single sheet or tablature leaves 1.
        int chordCount = SheetMiniGame ? ListOfSheets.Count : ListOfTablatures.Count;
        if (scriptInfo.AmountOfChordsInBeginning > chordCount)
        {
            scriptInfo.AmountOfChordsInBeginning = chordCount;
        }

        if (MiniGameType == MiniGameType.Question_Quiz)
        {
            MiniGameMode = MiniGameMode.Once; //Always "Once"
        }

        // The default mode means limited time and practice means unlimited; other modes keep the
        // ScriptInfo value.
        if (MiniGameMode == default(MiniGameMode))
        {
            scriptInfo.UnlimitedTime = false;
        }
        else if (MiniGameMode == MiniGameMode.Practice)
        {
            scriptInfo.UnlimitedTime = true;
        }

        // Once mode plays the whole list from the start, so with 7 sheets a configured 2 becomes
        // 7.
        if (SheetMiniGame)
        {
            if (MiniGameMode == MiniGameMode.Once)
            {
                scriptInfo.AmountOfChordsInBeginning = ListOfSheets.Count;
            }
        }
        else
        {
            if (MiniGameMode == MiniGameMode.Once)
            {
                scriptInfo.AmountOfChordsInBeginning = ListOfTablatures.Count;
            }
        }

        // Bend and lick games count as gameplay and voice tests do not; all three skip the present
        // screen and run without a time limit.
        if (MiniGameType == MiniGameType.Bend_Play || MiniGameType == MiniGameType.Lick_Play)
        {
            GameplayGame = true;
            scriptInfo.ShowPresentScreen = false;
            scriptInfo.UnlimitedTime = true;
        }
        else if(MiniGameType == MiniGameType.Voice_Test)
        {
            GameplayGame = false;
            scriptInfo.ShowPresentScreen = false;
            scriptInfo.UnlimitedTime = true;
        }

        // A chord game with ShowDotsAfterSeconds of 0 shows dots at once, and a nonzero delay
        // hides them at first; every other type shows dots immediately with the delay forced to 0.
        if (MiniGameType == MiniGameType.Chord_Play)
        {
            if (scriptInfo.ShowDotsAfterSeconds == 0)
            {
                ShowDots = true;
                scriptInfo.ShowDotsAfterSeconds = 0;
            }
            else
            {
                ShowDots = false;
                scriptInfo.ShowDotsAfterSeconds = scriptInfo.ShowDotsAfterSeconds;
            }
        }
        else
        {
            ShowDots = true;
            scriptInfo.ShowDotsAfterSeconds = 0;
        }

        GameObject go_Clone = null;

        // create gui models etc
        go_Clone = (GameObject)UnityEngine.Object.Instantiate(this.menusGO);
        // The menus are created for every type, as a sibling of this object.
        this.MiniGameMenus = go_Clone.GetComponentInChildren<MiniGameMenus>();
        go_Clone.transform.parent = this.transform.parent;
        go_Clone.transform.localScale = Vector3.one;
        go_Clone.transform.localPosition = Vector3.zero;

        if (MiniGameType == MiniGameType.Question_Quiz)
        {
            // For quizzes, the controller and sound effects are created later by
            // StartQuitMinigameAfterRequests once the downloads finish, and no synth is made.
            StartQuizMinigame();
        }
        else if (MiniGameType != MiniGameType.Bend_Play && MiniGameType != MiniGameType.Lick_Play && MiniGameType != MiniGameType.Voice_Test)
        {
            // start synth instance
            go_Clone = (GameObject)UnityEngine.Object.Instantiate(this.synthGO);
            go_Clone.transform.parent = this.transform.parent;

            //start sound effect instance
            go_Clone = (GameObject)UnityEngine.Object.Instantiate(this.soundEffectsGO);
            go_Clone.transform.parent = this.transform.parent;

            // The controller goes through the DI container so it receives injection; the synth and
            // sound effects use plain Instantiate and get none.
            go_Clone = diContainer.InstantiatePrefab(this.controllerLogicGO);
            go_Clone.transform.parent = this.transform;
            go_Clone.transform.localPosition = Vector3.zero;
            go_Clone.transform.localScale = Vector3.one;
        }

        else if (MiniGameType == MiniGameType.Bend_Play)
        {
            // Bend and voice test prefabs are set active after parenting; Lick_Play matches none
            // of these branches, so Init creates no logic prefab for it.
            go_Clone = (GameObject)UnityEngine.Object.Instantiate(this.bendLogicGO);
            go_Clone.transform.parent = this.transform;
            go_Clone.transform.localPosition = Vector3.zero;
            go_Clone.transform.localScale = Vector3.one;
            go_Clone.SetActive(true);
        }

        else if (MiniGameType == MiniGameType.Voice_Test)
        {
            go_Clone = (GameObject)UnityEngine.Object.Instantiate(this.VoiceTestLogicGO);
            go_Clone.transform.parent = this.transform;
            go_Clone.transform.localPosition = Vector3.zero;
            go_Clone.transform.localScale = Vector3.one;
            go_Clone.SetActive(true);
        }


        // A syllabus song id turns the session into gameplay with mode None and loads that song;
        // the mode-based settings above have already been applied.
        if (!string.IsNullOrEmpty(SongId))
        {
            MiniGameMode = MiniGameMode.None;
            GameplayGame = true;
            SceneNavigator.LoadSong(SongDataManager.Instance.GetSyllabusSong(SongId), false, false);
        }

        if (GameplayGame || MiniGameType == MiniGameType.Chord_Play)
        {
            // Outside practice, the pause button's collider grows to 3000 by 3000 units, centred
            // at (1000, 1000).
            if (MiniGameMode != MiniGameMode.Practice)
            {
                PauseButtonBox.size = new Vector3(3000, 3000, 1);
                PauseButtonBox.center = new Vector3(1000, 1000, 0);
            }
        }


        // setup end screen conditions
        this.EndScreenConditions.unlimitedTime = scriptInfo.UnlimitedTime;
        // Star conditions come from the controller by index: 0 to 2 for the three stars and 3 for
        // starG.
        this.EndScreenConditions.star1_Conditions = miniGameController.GetStars(0);
        this.EndScreenConditions.star2_Conditions = miniGameController.GetStars(1);
        this.EndScreenConditions.star3_Conditions = miniGameController.GetStars(2);
        this.EndScreenConditions.starG_Conditions = miniGameController.GetStars(3);

        // IsFinishedLoading becomes true only when this Wait(3, ...) callback runs, so pause stays
        // blocked until then.
        this.Wait(3, delegate ()
        {
            IsFinishedLoading = true;
        });
    }

    // This function preloads any images or audio files needed in a Quiz
    // - Create a list of links that are probably images/audios
    // - Request all the images and create textures from them if they are reachable
    // -- Store each texture in the dictionary with the key as the original link
    // -- If not reachable then dont do anything - the minigame won't crash
    // -- If the type is wrong then dont do anything - the minigame won't crash
    // - Do the same for each audio file
    private void StartQuizMinigame()
    {
        GenericLoadingScreen.Show("Loading", String.Empty);

        ListOfTexturesForQuiz = new Dictionary<string, Texture>();
        ListOfAudiosForQuiz = new Dictionary<string, NativeAudioClip>();

        // The hash sets drop duplicate links, so each file is requested once and the later
        // Dictionary.Add calls never meet the same key twice.
        HashSet<string> audioClipLinks = new HashSet<string>();
        HashSet<string> textureLinks = new HashSet<string>();
        List<WebRequest> requests = new List<WebRequest>();

        // Go through each question for searching for possible audio clips and textures
        for (int i = 0; i < ListOfQuiz.Count; i++)
        {
            string questionLink = ListOfQuiz[i].questionLink;

            // Only question links on the two recognised hosts are preloaded; any other question
            // link is not downloaded.
            if (questionLink.Contains("https://s3.amazonaws.com") || questionLink.Contains("cloudfront.net"))
            {
                if (questionLink.Contains(".jpg") || questionLink.Contains(".jpeg") || questionLink.Contains(".png"))
                {
                    textureLinks.Add(questionLink);
                }
                else if (questionLink.Contains(".ogg") || questionLink.Contains(".mp3"))
                {
                    // Both .ogg and .mp3 links are fetched as .ogg: a link ending in track.mp3 is
                    // requested as track.ogg and stored under that .ogg key.
                    audioClipLinks.Add(questionLink.Replace(".mp3", ".ogg"));
                }
                else if (questionLink.Contains(".wav"))
                {
                    // A .wav link only logs an error and is not loaded.
                    Debug.LogError("Wrong format for audio in mini-game;");
                }
            }

            for (int j = 0; j < ListOfQuiz[i].answers.Count; j++)
            {
                string answerLink = ListOfQuiz[i].answers[j];

                if (answerLink.Contains("https://s3.amazonaws.com") || answerLink.Contains("cloudfront.net"))
                {
                    // Answer links on a recognised host are always treated as images, whatever
                    // their extension.
                    textureLinks.Add(answerLink);
                }
            }
        }

        // Lambdas created here because the link string variable is overwritten because closures
        // save the variable?
        foreach (string link in audioClipLinks)
        {
            // Each foreach iteration has its own link variable, so each callback stores its result
            // under the link it requested; a null result adds nothing.
            WebRequest request = LoadAudioClip(link, delegate (NativeAudioClip clip)
            {
                if (clip != null)
                {
                    ListOfAudiosForQuiz.Add(link, clip);
                }
            });

            requests.Add(request);
        }

        foreach (string link in textureLinks)
        {
            WebRequest request = LoadTexture(link, delegate (Texture2D texture)
            {
                if (texture != null)
                {
                    ListOfTexturesForQuiz.Add(link, texture);
                }
            });

            requests.Add(request);
        }

        // All requests are started before the coroutine begins waiting on their Finished flags.
        StartCoroutine(StartQuitMinigameAfterRequests(requests));
    }

    IEnumerator StartQuitMinigameAfterRequests(List<WebRequest> requests)
    {
        // Wait until all requests had either completed or failed before loading the quiz game
        yield return new WaitUntil(() => requests.All(request => request.Finished));

        // With no links the list is empty, All returns true, and the controller is created without
        // waiting on any download.
        GameObject go_Clone = null;

        // The controller comes through the DI container as in Init; the loading screen is hidden
        // only after both prefabs exist.
        go_Clone = this.diContainer.InstantiatePrefab(this.controllerLogicGO);
        go_Clone.transform.parent = this.transform;
        go_Clone.transform.localPosition = Vector3.zero;
        go_Clone.transform.localScale = Vector3.one;

        go_Clone = (GameObject) UnityEngine.Object.Instantiate(this.soundEffectsGO);
        go_Clone.transform.parent = this.transform.parent;

        GenericLoadingScreen.Hide();
    }

    public List<Tablature> GetListOfTablatures()
    {
        return ListOfTablatures;
    }

    public List<Sheet> GetListOfSheets()
    {
        return ListOfSheets;
    }

    private WebRequest LoadTexture(string link, System.Action<Texture2D> onSuccess)
    {
        WebRequest request = new WebRequest(link);

        request.Execute(delegate (WebResponse webResponse)
        {
            if (webResponse.IsSuccess)
            {
                // LoadImage resizes this 0 by 0 texture to the downloaded image's size.
                Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                texture.LoadImage(webResponse.RawResponse);

                onSuccess(texture);
            }
            else
            {
                // A failure logs and passes null, so the caller stores nothing for that link.
                Debug.LogError("Failed to load texture from " + link);

                onSuccess(null);
            }
        });

        return request;
    }

    private WebRequest LoadAudioClip(string link, Action<NativeAudioClip> onSuccess)
    {
        WebRequest request = new WebRequest(link);

        request.Execute(delegate (WebResponse webResponse)
        {
            if (webResponse.IsSuccess)
            {
                // The raw bytes are handed to AudioEngine to build the clip; a failure passes
                // null, as in LoadTexture.
                NativeAudioClip audioClip = AudioEngine.Instance.LoadClip(webResponse.RawResponse);

                onSuccess(audioClip);
            }
            else
            {
                Debug.LogError("Failed to load audio clip from " + link);

                onSuccess(null);
            }
        });

        return request;
    }

    public void TogglePause()
    {
        // Ignored until loading finishes and while the present or end menu is shown.
        if (!IsFinishedLoading || MiniGameMenus.IsPresentMenu || MiniGameMenus.IsEndMenu)
        {
            return;
        }

        if (PauseMenuPage.IsPaused)
        {
            PauseMenuPage.Hide();

            // The pause page always toggles, but the resume and pause events are raised only when
            // no exercise is running, so listeners such as MiniGameInstrumentLogic keep their
            // evaluate flag unchanged then.
            if (OnResume_Pressed != null && !LanleTor.AboutThisPlay.ExerciseRunning())
            {
                OnResume_Pressed();
            }
        }
        else
        {
            PauseMenuPage.Show();

            if (OnShow_PauseMenu != null && !LanleTor.AboutThisPlay.ExerciseRunning())
            {
                OnShow_PauseMenu();
            }
        }
    }

    void Update()
    {
        // Escape calls the same TogglePause, with the same loading and menu checks.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TogglePause();
        }
    }

    /// <summary>
    /// Handler types for the static events; T is contravariant.
    /// </summary>
    public delegate void PointerHandler<in T>(T sender);
    public delegate void PointerHandler();
}
