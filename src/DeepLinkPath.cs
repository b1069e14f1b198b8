using System;
using System.Linq;
using System.Text.RegularExpressions;
using UniRx;
using Zenject;

public abstract class DeepLinkPath
{
    protected static readonly YLog Log = new YLog("DeepLinkPath");
    /// <summary>
    /// Only one path can wait for an instrument switch, and a newer switch replaces it.
    /// </summary>
    private static DeepLinkPath pendingPath;

    public abstract void Follow(string origin);

    protected DeepLinkPath() { }

    /// <summary>
    /// The constructor must have parameters of type string, one for each path value following a key.
    /// </summary>
    public static DeepLinkPath Create(Type pathType, string path, DiContainer container)
    {
        // Keeps every second segment as a constructor argument, so "challenge/<id>/song/<songId>"
        // gives ("<id>", "<songId>").
        var arguments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Where((segment, index) => index % 2 != 0).ToArray();
        // A path whose constructor Zenject marks ([Inject]) is made by the container, which supplies its
        // services; the path values are its other arguments (an empty one when the link gives none).
        if (pathType.GetConstructors().Any(constructor => constructor.IsDefined(typeof(InjectAttribute), false)))
            return container.Instantiate(pathType, arguments.DefaultIfEmpty(string.Empty).Cast<object>()) as DeepLinkPath;
        // With no arguments the parameterless constructor is used; otherwise a public constructor
        // taking that many strings must exist, or Activator throws.
        return (arguments.Length > 0 ? Activator.CreateInstance(pathType, arguments) : Activator.CreateInstance(pathType)) as DeepLinkPath;
    }

    /// <summary>
    /// Create path instance with arguments.
    /// </summary>
    public static void Follow<T>(params object[] arguments) where T : DeepLinkPath
    {
        FollowFromOrigin<T>(null, arguments);
    }

    /// <summary>
    /// Create path instance with arguments. Ah, and set where the deep link came from.
    /// </summary>
    public static void FollowFromOrigin<T>(string origin, params object[] arguments) where T : DeepLinkPath
    {
        // The arguments must match a constructor of T in count and type.
        var path = (DeepLinkPath)Activator.CreateInstance(typeof(T), arguments);

        path.Follow(origin);
    }

    public virtual void Follow()
    {
        // Router-followed links take this overload and carry a null origin.
        Follow(null);
    }

    protected static void ShowHome()
    {
        // With the daily lesson flag off, home falls back to the syllabus page.
        if (VariableDeclarations.Retention.DailyLesson)
        {
            if (ProfileManager.CurrentInstrument == Instrument.Voice)
            {
                TopMenuPage<HomeVoiceMenuPage>.Show();
            }
            else if (VariableDeclarations.Engagement.NewHomeScreen)
            {
                TopMenuPage<NewHomeMenuPage>.Show();
            }
            else
            {
                TopMenuPage<HomeMenuPage>.Show();
            }
        }
        else
        {
            ShowSyllabus();
        }
    }

    private static void ShowSyllabus()
    {
        TopMenuPage<SyllabusMenuPage>.Show();
    }

    protected static void ShowMission(string missionId, string taskId = null)
    {
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            GuidedMissionMenuPage.Show(missionId);
        }
        else
        {
            MissionMenuPage.Show(missionId);
        }
    }

    private static void PlaySong(Song song, string entrancePoint)
    {
        SongDetailsMenuBase<SongOverviewMenuPage>.Show(song, entrancePoint);
    }

    protected static void ShowCollection(CollectionAlgorithm collectionType, string title, bool isDiscover = false)
    {
        // Turing skips the song menu, and other instruments open it before the collection page.
        if (ProfileManager.CurrentInstrument != Instrument.Voice)
        {
            SongMenuPage.Show(SongPageType.Home);
        }

        CollectionMenuPage.Show(collectionType, title, isDiscover);
    }

    protected void LoadChallenge(string challengeId, string songId = null)
    {
        GenericLoadingScreen.Show("Loading content...", string.Empty, false, null);

        WeeklyChallengeRestClient.GetWeeklyChallenge(challengeId, challenge =>
        {
            // Hidden before handling, since handling may start a song load that shows its own
            // loading screen.
            GenericLoadingScreen.Hide();
            OnGetChallengeFinished(challenge, songId);
        });
    }

    protected void LoadSong(string songId)
    {
        // Avoids showing the loading screen twice when a load is already in progress.
        if (!GenericLoadingScreen.Visible.Value) 
        {
            GenericLoadingScreen.Show("Loading content...", string.Empty, false, null);
        }

        YmApiDataModelsQueries.Song(songId, song =>
        {
            GenericLoadingScreen.Hide();
            // A null song only closes the loading screen.
            if (song != null) OnGetSongFinished(song);
        });
    }

    protected virtual void OnGetChallengeFinished(WeeklyChallenge challenge, string songId = null)
    {
        // A started switch ends this call, and OnStartUpCompleted resumes the challenge
        // afterwards.
        if (SwitchInstrumentIfNeeded(challenge.Instrument)) return;

        // If the challenge is the current one, go to the current challenge menu, otherwise
        // go to history.
        if (MenuPage<CurrentChallengeMenuPage>.Instance != null && challenge.Id == MenuPage<CurrentChallengeMenuPage>.Instance.WeeklyChallenge.Id)
        {
            CurrentChallengeMenuPage.Show();
        }
        else
        {
            ChallengeHistoryMenuPage.Show(challenge);
        }

        // The song is loaded only after the challenge page is shown.
        if (!string.IsNullOrEmpty(songId))
        {
            LoadSong(songId);
        }
    }

    protected virtual void OnGetSongFinished(Song song)
    {
        TryPlaySong(song, "Deep Link");
    }

    protected void TryPlaySong(Song song, string entrancePoint)
    {
        // Private songs are refused before any instrument switch is started.
        if (!song.PublicSong)
        {
            GenericErrorPopup.Show("This song is private. Sorry for the inconvenience.", null);
            return;
        }

        // After the switch, ResumeSong calls back into this method with the instrument now
        // matching.
        if (SwitchInstrumentIfNeeded(song.Instrument)) return;

        PlaySong(song, entrancePoint);
    }

    /// <summary>
    /// Ensure correct syllabus before proceeding.
    /// </summary>
    protected bool SwitchInstrumentIfNeeded(Instrument instrument, Action onSwitched = null)
    {
        // Returns false when no switch is needed, and None never triggers one. True means the
        // caller must stop and wait to be resumed.
        if (instrument == ProfileManager.CurrentInstrument || instrument == Instrument.None) return false;

        pendingPath = this;
        // Removing before adding keeps this instance subscribed only once.
        SyllabusLoadingMenuPage.StartUpCompletedEvent -= OnStartUpCompleted;
        SyllabusLoadingMenuPage.StartUpCompletedEvent += OnStartUpCompleted;

        // The handler is attached first so it is in place whenever the startup event fires.
        SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(instrument);

        return true;
    }

    /// <summary>
    /// Process cascade callback (re-entry).
    /// </summary>
    private void OnStartUpCompleted()
    {
        SyllabusLoadingMenuPage.StartUpCompletedEvent -= OnStartUpCompleted;

        // Handlers from other path instances may also fire, but the first one clears pendingPath,
        // so later ones stop here.
        if (null == pendingPath) return;

        // Syllabus and mission paths are followed again, and challenge and song paths resume with
        // their loaded data. Other types, such as InstrumentPath, need nothing more.
        TypeHelpers.Match<DeepLinkPath, SyllabusPath, MissionPath, ChallengePath, SongPath>(pendingPath, FollowSyllabus, FollowMission, ResumeChallenge, ResumeSong, Ignore);

        pendingPath = null;
    }

    private static void FollowSyllabus(SyllabusPath path) => path.Follow();
    private static void FollowMission(MissionPath path) => path.Follow();
    private void ResumeChallenge(ChallengePath path) => OnGetChallengeFinished(path.Challenge, path.SongId);
    private void ResumeSong(SongPath path) => OnGetSongFinished(path.Song);
    private static void Ignore(DeepLinkPath path) { }
}
