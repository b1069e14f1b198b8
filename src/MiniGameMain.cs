/*
 * Central singleton of a mini-game scene. It holds the static mode flags other scripts read (game
 * mode, instrument, sheet or tablature view), the content lists that Init reads, and the settings
 * Init derives from its arguments. Init raises OnEnter_MiniGame, normalises those settings against
 * the mode and content type, instantiates the menus, then the logic prefab matching the content
 * type, and finally copies star conditions for the end screen. Quiz content first downloads linked
 * images and audio in a coroutine, and only afterwards creates the controller and sound effects.
 * PausePressed raises the static pause event unless a menu is already showing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using Drasaren.WelEvaluator;

public class MiniGameMain : SingletonBehaviour<MiniGameMain> {

	public GameObject menusGO;
	public GameObject soundEffectsGO;
	public GameObject synthGO;
	public GameObject controllerLogicGO;
    public GameObject lickLogicGO;
    public GameObject bendLogicGO;
    public UnityEngine.BoxCollider pauseButtonBox;

    // UI
    [HideInInspector] public MiniGameDescription descriptionText;
	
	// timer
    public float timerPlayDuration;
    public float timerTotalDuration;
	
	// view
	public static MiniGame.GameMode gameMode;
	public static bool disableColorsForFingers;
	public static bool mgpView;
	public static bool mgpArrow;
	public static bool sheetMiniGame;
    /// <summary>
    /// Read by Init to choose the logic prefab and which settings to override. It must be set
    /// before Init.
    /// </summary>
    public static MiniGame.Content gameType = 0;
    /// <summary>
    /// Backing field for GameplayGame. Being static, it outlives the scene instance.
    /// </summary>
    private static bool gameplayGame = false;


    // settings
    public static Instrument syllabus;
    /// <summary>
    /// Static so other components can read it. Init overwrites it from its argument.
    /// </summary>
    public static bool showInstrumentAndSheet = false;

	// LISTS
    [NonSerialized, HideInInspector] public List<MiniGame.ChordShape> listOfTablatures = new List<MiniGame.ChordShape>();
    [NonSerialized, HideInInspector] public List<MiniGame.SheetNotes> listOfSheets = new List<MiniGame.SheetNotes>();
    /// <summary>
    /// Compared with the tablature or sheet count in Init: any difference turns showFakeChords on.
    /// </summary>
    [NonSerialized, HideInInspector] public List<string> listOfNames = new List<string>();
    [NonSerialized, HideInInspector] public List<string> listOfDisplayNames = new List<string>();
    [NonSerialized, HideInInspector] public List<string> listOfSkip = new List<string>();
    [NonSerialized, HideInInspector] public List<MiniGame.ChordLesson> listOfRounds = new List<MiniGame.ChordLesson>();
    [NonSerialized, HideInInspector] public List<MiniGame.SpeedExercise> listOfLicks = new List<MiniGame.SpeedExercise>();
    [NonSerialized, HideInInspector] public List<MiniGame.QuizQuestion> listOfQuiz = new List<MiniGame.QuizQuestion>();
    [NonSerialized, HideInInspector] public Dictionary<string, object> bendGameParameters = new Dictionary<string, object>();
    /// <summary>
    /// Filled at the end of Init with the time setting and four star conditions.
    /// </summary>
    public MiniGame.GameState endScreenConditions = new MiniGame.GameState();

    // QUIZ GAME
    TextureDownloader textureDownloader;
    GameObject textureDownloaderGo;
    /// <summary>
    /// Keyed by the original link, so each link is downloaded once per session.
    /// </summary>
    public Dictionary<string, Texture> listOfTexturesForQuiz;
    AudioClipDownloader audioDownloader;
    GameObject audioDownloaderGo;
    /// <summary>
    /// Native clips are disposed in OnDestroy. This stays null for non-quiz content.
    /// </summary>
    public Dictionary<string, NativeAudioClip> listOfAudiosForQuiz;

    // SETTINGS
    public bool showPresentScreenInBeginning { get; set; }
    /// <summary>
    /// Clamped in Init to at least 2 when the present screen is shown and at most the list size. In
    /// Once mode it is forced to the full list.
    /// </summary>
    public int amountOfChordsToPresentInBeggining { get; set; }
	public bool unlimitedTime { get; private set; }
    public bool showFakeChords { get; private set; }
    public int timesToPlayInOnceAndPractice { get; set; }

	public int maxSeconds { get; private set; }
	public int plusSeconds { get; private set; }
	public int minusSeconds { get; private set; }

    public bool showDots { get; private set; }
    public int showDotsAfterSec { get; private set; }

    public int currentPart { get; set; }

    // LOGIC
    public MiniGameController miniGameController { get; private set; }
    public MiniGameMenus miniGameMenus { get; private set; }
    public MiniGameSoundEffects miniGameSoundEffects { get; private set; }
    public string SongId { get; set; }

    /// <summary>
    /// The event fires only on an actual change, and with a null sender because the property is
    /// static.
    /// </summary>
    static public bool GameplayGame
    {
        get { return gameplayGame; }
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

    static public event EventHandler GameplayGameChanged;

    #region MonoBehaviour messages

    void Awake()
    {
        RegisterSingleton();
    }

    void OnDestroy()
    {
        // The null check covers non-quiz games, where the dictionary is never created.
        if (listOfAudiosForQuiz != null)
        {
            foreach (NativeAudioClip clip in listOfAudiosForQuiz.Values)
            {
                clip.Dispose();
            }
            listOfAudiosForQuiz = null;
        }
        UnregisterSingleton();
    }

	/// <summary>
	/// The static flags (gameType, gameMode, sheetMiniGame) and the lists must be filled before
	/// this runs, and controller must be non-null because GetStars is called at the end.
	/// OnEnter_MiniGame fires before syllabus is refreshed, so handlers still see the previous
	/// instrument.
	/// </summary>
	public void Init(MiniGameController controller, bool _unlimitedTime, bool _showPresentScreenInBeginning, int _amountOfChordsToPresentInBeggining, int _maxSeconds, int _plusSeconds, int _minusSeconds, int _showDotsAfterSec, bool _showInstrumentAndSheet, int _timesToPlayInOnceAndPractice, bool _disableColorsForFingers, bool _mgpView, bool _mgpArrow)
    {
        if (OnEnter_MiniGame != null)
        {
            OnEnter_MiniGame(gameType);
        }
        syllabus = ProfileManager.CurrentInstrument;

		miniGameController = controller;
		unlimitedTime = _unlimitedTime;
		showPresentScreenInBeginning = _showPresentScreenInBeginning;
		amountOfChordsToPresentInBeggining = _amountOfChordsToPresentInBeggining;
        showInstrumentAndSheet = _showInstrumentAndSheet;
        timesToPlayInOnceAndPractice = _timesToPlayInOnceAndPractice;
        mgpView = _mgpView;
        mgpArrow = _mgpArrow;

        // The mgp view always disables finger colours, ignoring the argument.
        if (!mgpView)
        {
            disableColorsForFingers = _disableColorsForFingers;
        }
        else
        {
            disableColorsForFingers = true;
        }

        if (!sheetMiniGame)
        {
            if (listOfTablatures.Count == listOfNames.Count)
                showFakeChords = false;
            else
                showFakeChords = true;

            // Worked example: with the present screen shown, a requested 0 and 5 tablatures, the
            // value becomes 2. A request of 9 becomes 5. With only 1 tablature it is raised to 2,
            // then lowered to 1.
            if (showPresentScreenInBeginning && amountOfChordsToPresentInBeggining < 2)
                amountOfChordsToPresentInBeggining = 2;

            if (amountOfChordsToPresentInBeggining > listOfTablatures.Count)
                amountOfChordsToPresentInBeggining = listOfTablatures.Count;
        }
        else
        {
            if (listOfSheets.Count == listOfNames.Count)
                showFakeChords = false;
            else
                showFakeChords = true;

            if (showPresentScreenInBeginning && amountOfChordsToPresentInBeggining < 2)
                amountOfChordsToPresentInBeggining = 2;

            if (amountOfChordsToPresentInBeggining > listOfSheets.Count)
                amountOfChordsToPresentInBeggining = listOfSheets.Count;
        }

		maxSeconds = _maxSeconds;
		plusSeconds = _plusSeconds;
		minusSeconds = _minusSeconds;

        // Quiz always runs in Once mode. None forces limited time and Practice forces unlimited
        // time. Once keeps the passed value.
        if (gameType == MiniGame.Content.Question_Quiz)
            gameMode = MiniGame.GameMode.Once;
        if (gameMode == MiniGame.GameMode.None)
            unlimitedTime = false;
        else if (gameMode == MiniGame.GameMode.Practice)
            unlimitedTime = true;

        // Once mode presents every item, overriding the clamp above.
        if (sheetMiniGame)
        {
            if (gameMode == MiniGame.GameMode.Once)
            {
                amountOfChordsToPresentInBeggining = listOfSheets.Count;
            }
        }
        else
        {
            if (gameMode == MiniGame.GameMode.Once)
            {
                amountOfChordsToPresentInBeggining = listOfTablatures.Count;
            }
        }

        // Bend and lick games override the earlier time and present-screen settings.
        if (gameType == MiniGame.Content.Bend_Play || gameType == MiniGame.Content.Lick_Play)
        {
            GameplayGame = true;
            showPresentScreenInBeginning = false;
            unlimitedTime = true;
        }

        // For chord play, 0 seconds means dots show from the start; any other value hides them
        // until that many seconds. Every other content type shows them immediately.
        if (gameType == MiniGame.Content.Chord_Play)
        {
            if (_showDotsAfterSec == 0)
            {
                showDots = true;
                showDotsAfterSec = 0;
            }
            else
            {
                showDots = false;
                showDotsAfterSec = _showDotsAfterSec;
            }
		}
        else
        {
            showDots = true;
            showDotsAfterSec = 0;
        }

        GameObject instance = null;

		// MENU - start
		instance = Instantiate(menusGO) as GameObject;
		instance.transform.parent = transform.parent;
		instance.transform.localScale 	= Vector3.one;
		instance.transform.localPosition	= Vector3.zero;

		// The loading screen stays up until LoadAssetsFromServerForQuizGame finishes, and that
		// coroutine also creates the quiz's controller and sound effects.
		if(gameType == MiniGame.Content.Question_Quiz)
		{
            GenericLoadingScreen.Show("Loading", string.Empty, false, null);
            textureDownloaderGo = ComponentExtensions.CreateGameObjectWithComponent<TextureDownloader>(null);
            textureDownloader = textureDownloaderGo.GetComponent<TextureDownloader>();
            listOfTexturesForQuiz = new Dictionary<string, Texture>();

            audioDownloaderGo = ComponentExtensions.CreateGameObjectWithComponent<AudioClipDownloader>(null);
            audioDownloader = audioDownloaderGo.GetComponent<AudioClipDownloader>();
            listOfAudiosForQuiz = new Dictionary<string, NativeAudioClip>();

            StartCoroutine(LoadAssetsFromServerForQuizGame());
		}
        else if(gameType != MiniGame.Content.Bend_Play && gameType != MiniGame.Content.Lick_Play)
		{
			// MANAGER - synth
			instance = Instantiate(synthGO) as GameObject;
			instance.transform.parent = transform.parent;
			
			// MANAGER - sound effects
			instance = Instantiate(soundEffectsGO) as GameObject;
			instance.transform.parent = transform.parent;
			
            // LOGIC
			instance = Instantiate(controllerLogicGO) as GameObject;
            instance.transform.parent = transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localScale = Vector3.one;
		}
        else if (gameType == MiniGame.Content.Lick_Play)
        {
            instance = Instantiate(lickLogicGO) as GameObject;
            instance.transform.parent = transform;
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
        }
        else if (gameType == MiniGame.Content.Bend_Play)
        {
            instance = Instantiate(bendLogicGO) as GameObject;
            instance.transform.parent = transform;
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            // Only the bend logic instance is explicitly activated.
            instance.SetActive(true);
        }

        // Outside practice, gameplay and chord-play games get a pause collider enlarged to 3000 by
        // 3000 and centred at (1000, 1000).
        if ((GameplayGame || gameType == MiniGame.Content.Chord_Play) && gameMode != MiniGame.GameMode.Practice)
        {
            pauseButtonBox.size = new Vector3(3000, 3000, 1);
            pauseButtonBox.center = new Vector3(1000, 1000, 0);
        }

        // A song id switches to gameplay with mode None and starts the song. unlimitedTime was
        // already decided above, so this late switch to None does not reset it.
        if (!string.IsNullOrEmpty(SongId))
        {
            gameMode = MiniGame.GameMode.None;
            GameplayGame = true;
            Song song = SingletonBehaviour<SongDataManager>.Instance.GetSong(SongId);

            SongLoader.PlaySong(song, false, false, false, new int[] { 0 });
            miniGameController.DisableWave();
        }

        endScreenConditions.unlimitedTime = unlimitedTime;

        endScreenConditions.star1_Conditions = miniGameController.GetStars(0);
        endScreenConditions.star2_Conditions = miniGameController.GetStars(1);
        endScreenConditions.star3_Conditions = miniGameController.GetStars(2);
        endScreenConditions.starG_Conditions= miniGameController.GetStars(3);

    }

    /// <summary>
    /// Downloads one at a time, waiting for each before moving on, with 20 passed as the timeout
    /// argument. Matches are substring checks, so an extension anywhere in the link counts.
    /// </summary>
    IEnumerator LoadAssetsFromServerForQuizGame()
    {
        for (int i = 0; i < listOfQuiz.Count; i++)
        {
            if (listOfQuiz[i].questionLink.Contains("https://s3.amazonaws.com") || listOfQuiz[i].questionLink.Contains("cloudfront.net"))
            {
                // A link already in either dictionary is skipped, so repeated questions download
                // once.
                if (!listOfTexturesForQuiz.ContainsKey(listOfQuiz[i].questionLink) && !listOfAudiosForQuiz.ContainsKey(listOfQuiz[i].questionLink))
                {
                    if (listOfQuiz[i].questionLink.Contains(".jpg") || listOfQuiz[i].questionLink.Contains(".jpeg") || listOfQuiz[i].questionLink.Contains(".png"))
                    {
                        yield return StartCoroutine(textureDownloader.DownloadTextureFromURLForMiniGame(listOfQuiz[i].questionLink, 20f));
                        listOfTexturesForQuiz.Add(listOfQuiz[i].questionLink, textureDownloader.DownloadedTexture);
                    }
                    else if (listOfQuiz[i].questionLink.Contains(".ogg") || listOfQuiz[i].questionLink.Contains(".mp3"))
                    {
                        // The request uses the link with ".ogg" replaced by ".mp3", but the clip
                        // is stored under the original link.
                        yield return StartCoroutine(audioDownloader.DownloadAudioClipFromURLForMiniGame(listOfQuiz[i].questionLink.Replace(".ogg", ".mp3"), 20f));
                        listOfAudiosForQuiz.Add(listOfQuiz[i].questionLink, audioDownloader.Clip);
                    }
                    else if (listOfQuiz[i].questionLink.Contains(".wav"))
                    {
                        // A .wav link is only logged and nothing is stored for it. Links with any
                        // other extension are skipped silently.
                        Debug.LogError("Wrong format for audio in mini-game;");
                    }
                }
            }

            for (int j = 0; j < listOfQuiz[i].answers.Count; j++)
            {
                // True when the answer contains either host string and is not cached yet. Hosted
                // answers are always fetched as textures.
                if (!(!listOfQuiz[i].answers[j].Contains("https://s3.amazonaws.com") && !listOfQuiz[i].answers[j].Contains("cloudfront.net")) && !listOfTexturesForQuiz.ContainsKey(listOfQuiz[i].answers[j]))
                {
                    yield return StartCoroutine(textureDownloader.DownloadTextureFromURLForMiniGame(listOfQuiz[i].answers[j], 20f));
                    listOfTexturesForQuiz.Add(listOfQuiz[i].answers[j], textureDownloader.DownloadedTexture);
                }
            }
        }
        
        // Runs only after every download, so the quiz controller sees full dictionaries.
        GameObject instance = null;

        // LOGIC
        instance = Instantiate(controllerLogicGO) as GameObject;
        instance.transform.parent = transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localScale = Vector3.one;

        // MANAGER - sound effects
        instance = Instantiate(soundEffectsGO) as GameObject;
        instance.transform.parent = transform.parent;
        GenericLoadingScreen.Hide();
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers' changes affect this object.
    /// </summary>
    public List<MiniGame.ChordShape> GetListOfTablatures()
    {
        return listOfTablatures;
    }

    public List<MiniGame.SheetNotes> GetListOfSheets()
    {
        return listOfSheets;
    }

    #endregion MonoBehaviour messages

    #region Events

    public delegate void ShowPauseMenuHandler();
    public static event ShowPauseMenuHandler OnShow_PauseMenu;

    /// <summary>
    /// Ignored while any menu is open, so the pause menu cannot stack on another menu.
    /// </summary>
    public void PausePressed()
    {
        if (MiniGameMenus.IsAnyMenuActive)
        {
            return;
        }

        if (OnShow_PauseMenu != null)
        {
            OnShow_PauseMenu();
        }
    }

    #endregion

    #region Delegates

    public delegate void MiniGameEventHandler<T>(T value);
    public static event MiniGameEventHandler<MiniGame.Content> OnEnter_MiniGame;

    #endregion
}
