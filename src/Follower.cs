/*
 * Base for deep link followers: Create builds one from a matched path, and each subclass's Follow
 * opens its page. Shared helpers show pages and fetch challenges and songs asynchronously, then
 * call the virtual OnGetChallengeFinished and OnGetSongFinished hooks. When content needs another
 * instrument, SwitchInstrumentIfNeeded parks the follower and switches instrument, and
 * OnStartUpCompleted resumes it afterwards.
 */
using System;
using System.Linq;

public abstract class Follower
{
    /// <summary>
    /// The one follower waiting for an instrument switch; a later switch replaces it, and it is
    /// cleared after resuming.
    /// </summary>
    private static Follower pendingFollower;

    protected Follower()
    {
    }

    public abstract void Follow();
    
    public static Follower Create(Type followerType, string path)
    {
        // Keeps every second non-empty segment as an argument: 'mission/<id>/task/<tid>' splits
        // into four segments and keeps <id> and <tid>.
        var parameters = path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).Where((segment, index) => index % 2 != 0).ToArray();

        // Activator picks the constructor taking that many string arguments and throws if none
        // exists, so each route needs a matching constructor.
        return (parameters.Length > 0 ? Activator.CreateInstance(followerType, parameters) : Activator.CreateInstance(followerType)) as Follower;
    }

    public static void Follow<T>(params object[] args) where T : Follower
    {
		Follower follower = (Follower) Activator.CreateInstance(typeof(T), args);
		follower.Follow();
    }

    protected static void ShowHome()
    {
        // If daily lessons are enabled, then go home
        if (StatisticsManager.PlayingStatistics.DailyLesson)
        {
            TopMenuPage<HomeMenuPage>.Show();
        }

        // Else, go directly to syllabus
        else
        {
            ShowSyllabus();
        }
    }

    protected static void ShowSyllabus()
    {
        TopMenuPage<SyllabusMenuPage>.Show();
    }

    /// <summary>
    /// Voice profiles get the guided mission page; other instruments get the regular mission page.
    /// </summary>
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

    protected static void PlaySong(Song song, string source)
    {
        SongLauncher.Play(song, source);
    }

    protected static void ShowCollection(CollectionSource collection, string title, bool isDiscovery = false)
    {
        if (ProfileManager.CurrentInstrument != Instrument.Voice)
        {
			SongMenuPage.Show(SourceMenu.Home);
        }

        CollectionMenuPage.Show(collection, title, isDiscovery);
    }

    protected void LoadChallenge(string challengeId, string songId = null)
    {
        GenericLoadingScreen.Show("Loading content...");
        WeeklyChallengeRestClient.GetWeeklyChallenge(challengeId, challenge =>
        {
            GenericLoadingScreen.Hide();
            OnGetChallengeFinished(challenge, songId);
        });
    }

    protected void LoadSong(string songId)
    {
        if (!MenuPage<GenericLoadingScreen>.Visible.Value)
        {
            GenericLoadingScreen.Show("Loading content...");
        }

        SongController.GetSong(songId, song =>
        {
            GenericLoadingScreen.Hide();

            // A null song only hides the loading screen; no hook is called.
            if (song != null)
            {
                OnGetSongFinished(song);
            }
        });
    }

    protected virtual void OnGetChallengeFinished(WeeklyChallenge challenge, string songId = null)
    {
        // The challenge must be non-null; if it needs another instrument, the rest waits for
        // ResumeChallenge after the switch.
        if (SwitchInstrumentIfNeeded(challenge.Instrument))
        {
            return;
        }

        // A challenge whose id matches the existing current challenge page's opens that page; any
        // other goes to the history page.
        if (MenuPage<CurrentChallengeMenuPage>.Instance != null && challenge.Id == MenuPage<CurrentChallengeMenuPage>.Instance.WeeklyChallenge.Id)
        {
            CurrentChallengeMenuPage.Show();
        }
        else
        {
            ChallengeHistoryMenuPage.Show(challenge);
        }

        if (!string.IsNullOrEmpty(songId))
        {
            LoadSong(songId);
        }
    }

    protected virtual void OnGetSongFinished(Song song)
    {
		TryPlaySong(song, "Deep Link");
    }
    
    protected void TryPlaySong(Song song, string source)
    {
        // The privacy check comes first, so a private song shows an error and never triggers an
        // instrument switch.
        if (!song.PublicSong)
        {
            GenericErrorPopup.Show("This song is private. Sorry for the inconvenience.");
            return;
        }

        if (SwitchInstrumentIfNeeded(song.Instrument))
        {
            return;
        }

        PlaySong(song, source);
    }

    protected bool SwitchInstrumentIfNeeded(Instrument instrument, Action onSwitched = null)
    {
        // False, including for Instrument.None, tells callers to go on showing content; true tells
        // them to stop and wait.
        if (instrument == ProfileManager.CurrentInstrument || instrument == Instrument.None)
        {
            return false;
        }

        pendingFollower = this;
        
        // Removing before adding keeps this handler from being registered twice.
        WelcomeBackScreen.StartUpCompletedEvent -= OnStartUpCompleted;
        WelcomeBackScreen.StartUpCompletedEvent += OnStartUpCompleted;
        
        ProfileManager.Instance.SwitchInstrument(instrument);

        return true;
    }

    private void OnStartUpCompleted()
    {
        WelcomeBackScreen.StartUpCompletedEvent -= OnStartUpCompleted;

        if(pendingFollower == null)
        {
            return;
        }

        // Match gets one handler per listed type and Ignore last: syllabus and mission followers
        // follow again, challenge and song followers replay their stored results through this
        // follower's hooks.
        TypeHelpers.Match<Follower, SyllabusFollower, MissionFollower, ChallengeFollower, SongFollower>(pendingFollower, FollowSyllabus, FollowMission, ResumeChallenge, ResumeSong, Ignore);

        pendingFollower = null;
    }
    
    private static void FollowSyllabus(SyllabusFollower follower)
    {
        follower.Follow();
    }

    private static void FollowMission(MissionFollower follower)
    {
        follower.Follow();
    }

    private void ResumeChallenge(ChallengeFollower follower)
    {
        OnGetChallengeFinished(follower.Challenge, follower.SongId);
    }

    private void ResumeSong(SongFollower follower)
    {
        OnGetSongFinished(follower.Song);
    }

    private static void Ignore(Follower follower)
    {
    }
}
