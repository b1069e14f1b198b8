/*
 * Turns deep-link paths into navigation between the app's menu pages. The static constructor pairs
 * each destination with an anchored regex and a handler, and Open waits on IsAppReady before
 * testing the path against the patterns. On the first match, the path is split on '/' and the
 * handler for that destination receives the segments. Handlers show pages directly, after a short
 * delay through the CoroutineRunner singleton, or after fetching data. When content belongs to
 * another instrument, SwitchInstrumentIfNeeded stores a node in the shared pendingDestination,
 * starts the switch, and ResumePendingDestination replays the node once the syllabus reload
 * finishes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using BestHTTP;
using UniRx;

public static class DeepLinkManager
{
    /// <summary>
    /// Regex per destination, each anchored with ^ and $ so the whole path must match. Every
    /// pattern allows an optional leading slash, most allow a singular or plural first word through
    /// (s?), and object ids are exactly 24 hex characters.
    /// </summary>
    private readonly static Dictionary<DeepLinkDestination, string> routePatterns;

    /// <summary>
    /// Segments come from Route, which splits the matched path on '/' and drops empty entries, so
    /// "/song/x" and "song/x" both give ["song", "x"].
    /// </summary>
    private delegate void RouteHandler(string[] segments);
    /// <summary>
    /// Keyed the same way as routePatterns; Route indexes this table without a lookup check, so a
    /// pattern added without a handler would throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<DeepLinkDestination, RouteHandler> routeHandlers;

    /// <summary>
    /// Emits true once when WaitForAppReady completes; Open subscribes to it, so links that arrive
    /// before the profile and syllabus are ready are held until then.
    /// </summary>
    public static ReadOnlyReactiveProperty<bool> IsAppReady { get; private set; }

    /// <summary>
    /// Where to go after an instrument switch. It is set only inside the onSwitch callbacks run by
    /// SwitchInstrumentIfNeeded, cleared at the start of every switch check, and read by
    /// OnSyllabusLoadFinished and ResumePendingDestination.
    /// </summary>
    private static NavigationNode pendingDestination = null;

    static DeepLinkManager()
    {
        routePatterns = new Dictionary<DeepLinkDestination, string>();

        // Builds the regex alternation of instrument API strings, leaving out Any and None, so a
        // path like "instrument/guitar" matches only when "guitar" is one of those strings.
        string[] instrumentNames = ((Instrument[])Enum.GetValues(typeof(Instrument)))
            .Where(instrument => instrument != Instrument.Any && instrument != Instrument.None)
            .Select(instrument => instrument.ApiString())
            .ToArray();
        string instrumentPattern = String.Join("|", instrumentNames);

        // Created before the routes are registered; the coroutine polls until the app is ready and
        // then feeds the property.
        IsAppReady = Observable.FromCoroutine<bool>(WaitForAppReady).ToReadOnlyReactiveProperty();

        // The instrument name lands in segments[1], which OpenInstrument reads.
        routePatterns.Add(DeepLinkDestination.Instrument,     String.Format(@"^\/?instrument(s?)\/({0})$", instrumentPattern));
        routePatterns.Add(DeepLinkDestination.Song,           @"^\/?song(s?)\/(voiceDiscover|[0-9a-fA-F]{24})$");
        routePatterns.Add(DeepLinkDestination.Collection,     @"^\/?collection(s?)(\/(user|my|history|favorites|discover|[0-9a-fA-F]{24}))?$");
        // Accepts challenge, challenge/current, challenge/history, challenge/<id> and
        // challenge/<id>/song/<songId>, giving 1, 2 or 4 segments, the counts OpenChallenge
        // switches on.
        routePatterns.Add(DeepLinkDestination.Challenge,      @"^\/?challenge(s?)(\/(current|history|([0-9a-fA-F]{24}(\/song(s?)\/[0-9a-fA-F]{24})?)))?$");
        // Accepts syllabus/<instrument> (2 segments), syllabus/<instrument>/mission/<id> (4) or
        // the same plus /task/<id> (6); OpenSyllabus reads the mission id at index 3 and the task
        // id at index 5.
        routePatterns.Add(DeepLinkDestination.Syllabus,       String.Format(@"^\/?syllabus\/({0})({1})?$", instrumentPattern, @"\/mission(s?)\/[0-9a-fA-F]{24}(\/task(s?)\/[0-9a-fA-F]{24})?"));
        // "current" or a mission id in segments[1], with an optional task id at index 3.
        routePatterns.Add(DeepLinkDestination.Mission,        @"^\/?mission(s?)\/(current|[0-9a-fA-F]{24})(\/task(s?)\/[0-9a-fA-F]{24})?$");
        routePatterns.Add(DeepLinkDestination.Task,           @"^\/?task(s?)\/[0-9a-fA-F]{24}$");
        routePatterns.Add(DeepLinkDestination.Profile,        @"^\/?profile(s?)(\/[0-9a-fA-F]{24})?$");
        routePatterns.Add(DeepLinkDestination.Following,      @"^\/?following$");
        routePatterns.Add(DeepLinkDestination.Followers,      @"^\/?follower(s?)$");
        routePatterns.Add(DeepLinkDestination.Invites,        @"^\/?invite(s?)\/(teacher)$");
        routePatterns.Add(DeepLinkDestination.Enrol,          @"^\/?enrol\/(teacher)$");
        routePatterns.Add(DeepLinkDestination.Settings,       @"^\/?settings(\/(game|profile|notifications|support))?$");
        routePatterns.Add(DeepLinkDestination.DailyGoal,      @"^\/?daily([_-]?)goal$");
        routePatterns.Add(DeepLinkDestination.DailyLesson,    @"^\/?daily([_-]?)lesson$");
        routePatterns.Add(DeepLinkDestination.Classroom,      @"^\/?classroom$");
        routePatterns.Add(DeepLinkDestination.Student,        @"^\/?student(s?)(\/[0-9a-fA-F]{24}(\/(syllabus|assignments))?)?$");
        routePatterns.Add(DeepLinkDestination.Teacher,        @"^\/?teacher(s?)(\/[0-9a-fA-F]{24})?$");
        routePatterns.Add(DeepLinkDestination.Assignment,     @"^\/?assignment(s?)(\/[0-9a-fA-F]{24})?$");
        routePatterns.Add(DeepLinkDestination.SongCreator,    @"^\/?songcreator\/(upload)$");

        // Each of the 20 destinations registered above has exactly one entry here.
        routeHandlers = new Dictionary<DeepLinkDestination, RouteHandler>()
        {
            {DeepLinkDestination.Instrument,    OpenInstrument },
            {DeepLinkDestination.Song,          OpenSong },
            {DeepLinkDestination.Collection,    OpenCollection },
            {DeepLinkDestination.Challenge,     OpenChallenge },
            {DeepLinkDestination.Syllabus,      OpenSyllabus },
            {DeepLinkDestination.Mission,       OpenMission },
            {DeepLinkDestination.Task,          OpenTask },
            {DeepLinkDestination.Profile,       OpenProfile },
            {DeepLinkDestination.Following,     OpenFollowing },
            {DeepLinkDestination.Followers,     OpenFollowers },
            {DeepLinkDestination.Invites,       OpenInvites },
            {DeepLinkDestination.Enrol,         OpenEnrol },
            {DeepLinkDestination.Settings,      OpenSettings },
            {DeepLinkDestination.DailyGoal,     OpenDailyGoal },
            {DeepLinkDestination.DailyLesson,   OpenDailyLesson },
            {DeepLinkDestination.Classroom,     OpenClassroom },
            {DeepLinkDestination.Student,       OpenStudent },
            {DeepLinkDestination.Teacher,       OpenTeacher },
            {DeepLinkDestination.Assignment,    OpenAssignments },
            {DeepLinkDestination.SongCreator,   OpenSongCreator }
        };
    }

    /// <summary>
    /// WaitUntil re-checks the condition every frame: a non-empty profile id, an existing
    /// SyllabusManager instance, and that instance reporting Loaded.
    /// </summary>
    private static IEnumerator WaitForAppReady(IObserver<bool> observer)
    {
        yield return new WaitUntil(() => !String.IsNullOrEmpty(ProfileManager.CurrentProfileId) &&
            SingletonBehaviour<SyllabusManager>.Instance != null && SingletonBehaviour<SyllabusManager>.Instance.Loaded);

        observer.OnNext(true);
        observer.OnCompleted();
    }

    /// <summary>
    /// Forwards the link's raw path and origin to the string overload.
    /// </summary>
    public static void Open(DeepLink deepLink)
    {
        Open(deepLink.RawPath, deepLink.Origin);
    }

    /// <summary>
    /// Each call adds its own subscription, and the callback runs once readiness is reported. A
    /// null or empty path opens the home page when the DailyLesson toggle is on, or the syllabus
    /// page otherwise.
    /// </summary>
    public static void Open(string path, DeepLinkSource origin = DeepLinkSource.None)
    {
        IsAppReady.Subscribe(ready =>
        {
            if (string.IsNullOrEmpty(path))
            {
                if (FeatureToggles.DailyLesson.IsEnabled)
                {
                    TopMenuPage<HomeMenuPage>.Show();
                }
                else
                {
                    TopMenuPage<SyllabusMenuPage>.Show();
                }
            }
            else
            {
                // Regex.IsMatch is case-sensitive here, so "Song/..." finds no route. The first
                // matching pattern wins and the return skips the warning below.
                foreach (KeyValuePair<DeepLinkDestination, string> route in routePatterns)
                {
                    if (Regex.IsMatch(path, route.Value))
                    {
                        Route(route.Key, path);
                        return;
                    }
                }
            }

            // Reached when no pattern matched, and also after the empty-path branch above, since
            // that branch does not return.
            Debug.LogWarningFormat("[DeepLinkManager] the provided path '{0}' has no route defined.", path);
        });
    }

    private static void Route(DeepLinkDestination destination, string path)
    {
        // The destination came from a successful match, so the segment counts each handler expects
        // are already ensured by its pattern.
        routeHandlers[destination].Invoke(path.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries));
    }

    private static void OpenInstrument(string[] segments)
    {
        // The string overload capitalises this name to parse it into an Instrument; whether a
        // switch happens is decided there.
        SwitchInstrumentIfNeeded(segments[1]);
    }

    // The router's song path: a song by id, or the songs in a singer's range (voiceDiscover).
    private static void OpenSong(string[] segments)
    {
        DeepLinkPath.Follow<SongPath>(segments[1]);
    }

    /// <summary>
    /// Continues ShowChallenge once the song query returns. Non-public songs are dropped. If a
    /// switch starts, the song is stored and shown after the syllabus reloads; otherwise the
    /// loading screen is hidden and the overview opens after the default 0.25 s delay.
    /// </summary>
    private static void OnSongLoaded(Song song)
    {
        if (!song.PublicSong)
        {
            return;
        }

        if (SwitchInstrumentIfNeeded(song.Instrument, () =>
            {
                pendingDestination = new SongNavigationNode(song);
            }))
        {
            return;
        }

        GenericLoadingScreen.Hide();
        ShowSongOverview(song, "Deep Link");
    }

    // Collection menu
    private static void OpenCollection(string[] segments)
    {
        // One segment opens the song menu, and two segments pick a named collection; "user" and
        // "my" both lead to My Songs.
        switch (segments.Length)
        {
            // Open standard song collection view
            case 1:
            {
                TopMenuPage<SongMenuPage>.Show();
                break;
            }
            // Open a specific song collection
            case 2:
            {
                switch (segments[1])
                {
                    // Open player's song collection
                    case "user":
                    case "my":
                    {
                        ShowCollection(CollectionAlgorithm.MySongs, "My Songs");
                        break;
                    }
                    // Open player's history collection
                    case "history":
                    {
                        ShowCollection(CollectionAlgorithm.SongsHistory, "History");
                        break;
                    }
                    case "discover":
                    {
                        ShowCollection(CollectionAlgorithm.TopSongs, "Discover", true);
                        break;
                    }
                    case "favorites":
                    {
                        SongMenuPage.Show(SongPageType.MySongs);
                        break;
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Shows the song home page first, then opens the collection page 0.5 s later, so the
    /// collection sits over the home page.
    /// </summary>
    private static void ShowCollection(CollectionAlgorithm collectionType, string title, bool discoverMode = false)
    {
        SongMenuPage.Show(SongPageType.Home);
        CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 0.5f, () =>
        {
            CollectionMenuPage.Show(collectionType, title, discoverMode);
        });
    }

    /// <summary>
    /// Cases follow the segment counts the Challenge pattern can produce (1, 2 or 4). A second
    /// segment that is neither "history" nor "current" can only be a 24-hex id, which is fetched
    /// before showing.
    /// </summary>
    private static void OpenChallenge(string[] segments)
    {
        switch (segments.Length)
        {
            case 1:
            {
                CurrentChallengeMenuPage.Show();
                break;
            }
            case 2:
            {
                switch (segments[1])
                {
                    case "history":
                    {
                        TopMenuPage<ChallengeHistoryMenuPage>.Show();
                        break;
                    }
                    case "current":
                    {
                        CurrentChallengeMenuPage.Show();
                        break;
                    }
                    default:
                    {
                        WeeklyChallengeRestClient.GetWeeklyChallenge(segments[1], challenge =>
                        {
                            ShowChallenge(challenge);
                        });
                        break;
                    }
                }
                break;
            }
            // challenge/<id>/song/<songId>: segments[1] is the challenge id and segments[3] the
            // song id; the length check is always true in this case.
            case 4:
            {
                WeeklyChallengeRestClient.GetWeeklyChallenge(segments[1], challenge =>
                {
                    ShowChallenge(challenge, segments.Length > 2 ? segments[3] : null);
                });
                break;
            }
        }
    }

    /// <summary>
    /// Two segments: switch to the instrument and queue the syllabus page, or show it now if no
    /// switch is needed. Four or six segments: same, but for the mission at index 3, with index 5
    /// as the task id when present.
    /// </summary>
    private static void OpenSyllabus(string[] segments)
    {
        if (segments.Length == 2)
        {
            if (!SwitchInstrumentIfNeeded(segments[1], () =>
            {
                pendingDestination = new NavigationNode(DeepLinkDestination.Syllabus);
            }))
            {
                TopMenuPage<SyllabusMenuPage>.Show();
            }
        }
        else if (segments.Length > 3)
        {
            string taskId = segments.Length > 5 ? segments[5] : null;
            if (!SwitchInstrumentIfNeeded(segments[1], () =>
            {
                pendingDestination = new MissionNavigationNode(segments[3], taskId);
            }))
            {
                ShowMission(segments[3], taskId);
            }
        }
    }

    // Mission menu
    // Open a specific mission:             mission/<mission_id>
    // Open the current mission:            mission/current
    private static void OpenMission(string[] segments)
    {
        // "current" resolves to the furthest Lead-category mission from MissionProgress. Other
        // values are mission ids, shown with no delay.
        switch(segments[1])
        {
            case "current":
            {
                ShowMission(MissionProgress.GetFurthestMission(MissionCategory.Lead).Id, null, 0.0f);
                break;
            }
            default:
            {
                ShowMission(segments[1], segments.Length > 3 ? segments[3] : null, 0.0f);
                break;
            }
        }
    }

    /// <summary>
    /// Hides the loading screen that OpenStudent showed before the null check, so a failed profile
    /// fetch does not leave it up. Only "assignments" does more than show the student page, and it
    /// opens that tab 0.5 s later.
    /// </summary>
    private static void ShowStudentSyllabus(Student studentProfile, string section = null)
    {
        GenericLoadingScreen.Hide();
        if (studentProfile == null)
        {
            return;
        }

        StudentSyllabusMenuPage.Show(studentProfile);
        switch (section)
        {
            case "assignments":
            {
                CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 0.5f, MenuPage<StudentSyllabusMenuPage>.Instance.ShowAssignments);
                break;
            }
        }
    }

    /// <summary>
    /// Switches instrument first if needed and defers the whole step. If the current-challenge page
    /// exists and holds this challenge, that page is shown; any other challenge opens in the
    /// history page. With a song id, the loading screen stays up until OnSongLoaded hides it.
    /// </summary>
    private static void ShowChallenge(WeeklyChallenge challenge, string songId = null)
    {
        if (SwitchInstrumentIfNeeded(challenge.Instrument, () =>
        {
            pendingDestination = new ChallengeNavigationNode(challenge, songId);
        }))
        {
            return;
        }

        if (MenuPage<CurrentChallengeMenuPage>.Instance != null && challenge.Id == MenuPage<CurrentChallengeMenuPage>.Instance.WeeklyChallenge.Id)
        {
            CurrentChallengeMenuPage.Show();
        }
        else
        {
            ChallengeHistoryMenuPage.Show(challenge);
        }

        if (songId != null)
        {
            YmApiDataModelsQueries.Song(songId, OnSongLoaded);
        }
        else
        {
            GenericLoadingScreen.Hide();
        }
    }

    private static void OpenTask(string[] segments)
    {
    }

    // Profile Stats Menu
    // Open my profile:                 profile

    private static void OpenProfile(string[] segments)
    {
        TopMenuPage<ProfileStatsMenuPage>.Show();
    }

    // Following Menu

    private static void OpenFollowing(string[] segments)
    {
        TopMenuPage<FollowingMenuPage>.Show();
    }

    // Followers Menu

    private static void OpenFollowers(string[] segments)
    {
        TopMenuPage<FollowerMenuPage>.Show();
    }

    // Invites Menu
    private static void OpenInvites(string[] segments)
    {
        // The Invites pattern only admits "teacher" as the second segment.
        switch (segments[1])
        {
            case "teacher":
            {
                TopMenuPage<ProfileSettingsMenuPage>.Show();
                MenuPage<ProfileSettingsMenuPage>.Instance.TeachersList.ToggleExpandedState();
                break;
            }
        }
    }

    // Enrol Menu
    private static void OpenEnrol(string[] segments)
    {
        switch (segments[1])
        {
            case "teacher":
            {
                SimpleMenuPage<TeacherEnrollmentForm>.Show();
                break;
            }
        }
    }

    // Settings Menu
    private static void OpenSettings(string[] segments)
    {
        // The pattern admits only game, profile, notifications or support; "game" shares the
        // default case, so a bare "settings" and "settings/game" land on the same page.
        if (segments.Length == 1)
        {
            TopMenuPage<GameSettingsMenuPage>.Show();
        }
        else
        {
            switch (segments[1])
            {
                case "profile":
                {
                    TopMenuPage<ProfileSettingsMenuPage>.Show();
                    break;
                }
                case "notifications":
                {
                    TopMenuPage<NotificationsSettingsMenuPage>.Show();
                    break;
                }
                case "support":
                {
                    TopMenuPage<SupportMenuPage>.Show();
                    break;
                }
                case "game":
                default:
                {
                    TopMenuPage<GameSettingsMenuPage>.Show();
                    break;
                }
            }
        }
    }

    // Daily Goals Menu
    private static void OpenDailyGoal(string[] segments)
    {
        TopMenuPage<DailyGoalMenuPage>.Show();
    }

    // Daily Lesson Menu
    private static void OpenDailyLesson(string[] segments)
    {
        // Opens the lesson only when it can be played. Otherwise it falls back to the home page
        // when the toggle is on, and does nothing when it is off.
        if (DailyLesson.CanLessonBePlayed)
        {
            DailyLessonMenuPage.Show();
        }
        else if (FeatureToggles.DailyLesson.IsEnabled)
        {
            TopMenuPage<HomeMenuPage>.Show();
        }
    }

    // Classroom Menu
    private static void OpenClassroom(string[] segments)
    {
        // Only an explicit Yes blocks the route; any other ClaimsTeacherResult opens the
        // classroom.
        if (SingletonBehaviour<ProfileManager>.Instance.Current.IsTeacher == Profile.ClaimsTeacherResult.Yes)
        { // Classroom is not for teachers
            return;
        }

        TopMenuPage<ClassroomMenuPage>.Show();
    }

    // Student Menu
    private static void OpenStudent(string[] segments)
    {
        if (SingletonBehaviour<ProfileManager>.Instance.Current.IsTeacher == Profile.ClaimsTeacherResult.Yes)
        { // Classroom/Student is not for teachers
            return;
        }

        // The classroom page is shown even when a student id follows, so the student page opens on
        // top of it once the profile has loaded.
        TopMenuPage<ClassroomMenuPage>.Show();

        if (segments.Length <= 1)
        {
            return;
        }

        GenericLoadingScreen.Show("Loading student...", String.Empty, false, null);
        // Index 2 is "syllabus" or "assignments" when present, per the Student pattern.
        string section = segments.Length > 2 ? segments[2] : null;
        SingletonBehaviour<TeacherProfileManager>.Instance.GetStudentProfile(segments[1], true, studentProfile =>
        {
            ShowStudentSyllabus(studentProfile, section);
        });
    }

    // Teacher Menu
    private static void OpenTeacher(string[] segments)
    {
        // Open only to student profiles; anyone else gets no navigation.
        if (!SingletonBehaviour<ProfileManager>.Instance.Current.IsStudent)
        {
            return;
        }

        TopMenuPage<ProfileSettingsMenuPage>.Show();
        MenuPage<ProfileSettingsMenuPage>.Instance.TeachersList.ToggleExpandedState();
    }

    // Student Assignment Menu
    private static void OpenAssignments(string[] segments)
    {
        if (!SingletonBehaviour<ProfileManager>.Instance.Current.IsStudent)
        {
            return;
        }

        TopMenuPage<AssignmentsMenuPage>.Show();
    }

    // Song Creator
    private static void OpenSongCreator(string[] segments)
    {
        // Checked in order: string-instrument users only, then premium only (non-premium users see
        // the shop), then the creator opens with the optional "upload" segment.
        if (!InstrumentUtilities.IsStringInstrumentUser)
        {
            GenericChoicePopup.Show("This feature is not available on " + ProfileManager.CurrentInstrument.DisplayString(), "Song Creator is currently only available for guitar, bass and ukulele.", new string[] { "OK" });
        }
        else if (!SingletonBehaviour<ProfileManager>.Instance.Current.IsPremium())
        {
            ShopMenuPage.Show(true, null);
        }
        else
        {
            string uploadOption = segments.Length > 1 ? segments[1] : null;
            SongMenuPage.GoToSongCreator(uploadOption);
        }
    }

    /// <summary>
    /// The delay lets earlier page changes settle; callers pass 0.25 s by default or 0.5 s after an
    /// instrument switch.
    /// </summary>
    private static void ShowSongOverview(Song song, string source, float delay = 0.25f)
    {
        CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, delay, () =>
        {
            SongDetailsMenuBase<SongOverviewMenuPage>.Show(song, source);
        });
    }

    /// <summary>
    /// Skips showing the page when it is already visible, so a resumed link does not open it twice.
    /// </summary>
    private static void ShowSyllabusMenu()
    {
        if (!InterpolatedMenuPage<SyllabusMenuPage>.Visible.Value)
        {
            CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 0.5f, TopMenuPage<SyllabusMenuPage>.Show);
        }
    }

    // Check if the required instrument matches the current one, if not, switch to it
    private static bool SwitchInstrumentIfNeeded(string instrumentName, Action onSwitch = null)
    {
        // Upper-cases the first character before parsing, e.g. "guitar" becomes "Guitar", with
        // Instrument.None as the fallback, which means no switch. An empty name would throw on
        // [0], but every caller passes a segment the patterns require.
        return SwitchInstrumentIfNeeded(StringExtensions.ToEnum(char.ToUpper(instrumentName[0]) + instrumentName.Substring(1), Instrument.None), onSwitch);
    }

    /// <summary>
    /// Returns true when a switch was started, and callers then skip their immediate navigation.
    /// Clearing pendingDestination first drops any node left by an earlier link. The load handler
    /// is attached only if onSwitch stored a node, and before SwitchInstrument is called, so it is
    /// in place however soon loading ends.
    /// </summary>
    private static bool SwitchInstrumentIfNeeded(Instrument instrument, Action onSwitch = null)
    {
        pendingDestination = null;
        if (instrument == ProfileManager.CurrentInstrument || instrument == Instrument.None)
        {
            return false;
        }

        if (onSwitch != null)
        {
            onSwitch();
        }

        if (pendingDestination != null)
        {
            SyllabusManager.OnSyllabusLoadFinished += OnSyllabusLoadFinished;
        }

        SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(instrument);
        return true;
    }

    /// <summary>
    /// Detaches itself first so it runs once per switch. After a failed load the node is not
    /// replayed.
    /// </summary>
    private static void OnSyllabusLoadFinished(bool success)
    {
        SyllabusManager.OnSyllabusLoadFinished -= OnSyllabusLoadFinished;
        if (!success || pendingDestination == null)
        {
            return;
        }

        ResumePendingDestination();
    }

    /// <summary>
    /// Each case casts the node to the type its onSwitch callback created. By now the instrument
    /// matches, so ShowChallenge's own switch check returns false (clearing pendingDestination) and
    /// proceeds to show the page. The Challenge case shows the loading screen again because
    /// ShowChallenge or OnSongLoaded hides it at the end.
    /// </summary>
    private static void ResumePendingDestination()
    {
        switch (pendingDestination.Destination)
        {
            case DeepLinkDestination.Syllabus:
            {
                ShowSyllabusMenu();
                break;
            }
            case DeepLinkDestination.Mission:
            {
                MissionNavigationNode missionDestination = pendingDestination as MissionNavigationNode;
                ShowMission(missionDestination.MissionId, missionDestination.TaskId);
                break;
            }
            case DeepLinkDestination.Challenge:
            {
                GenericLoadingScreen.Show("Loading content...", String.Empty, false, null);
                ChallengeNavigationNode challengeDestination = pendingDestination as ChallengeNavigationNode;
                ShowChallenge(challengeDestination.Challenge, challengeDestination.SongId);
                break;
            }
            case DeepLinkDestination.Song:
            {
                ShowSongOverview((pendingDestination as SongNavigationNode).Song, "Deep link", 0.5f);
                break;
            }
        }
    }

    /// <summary>
    /// Opens the mission page after the given delay; only missionId reaches the page.
    /// </summary>
    private static void ShowMission(string missionId, string taskId = null, float delay = 0.25f)
    {
        CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, delay, () =>
        {
            MissionMenuPage.Show(missionId);
        });
    }
}
