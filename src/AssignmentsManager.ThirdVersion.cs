/*
 * Keeps the signed-in student's assignment list in sync with the server and reflects it in the
 * app. While the current profile is a student, a coroutine posts to "/assignments" every five
 * minutes, and each reply goes to OnAssignmentsFetched. That handler replaces the list, rebuilds
 * an id-to-index map, updates the menu badge, notifies listeners, and marks each assignment's
 * linked syllabus topic as preliminarily unlocked. A profile change clears the list and unlocks
 * and restarts polling, and a syllabus load reapplies the unlocks. OpenAssignment routes an
 * assignment to its mission or song page, switching instrument first when needed.
 */
using BestHTTP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The constructor publishes this object through Instance, and Dispose clears it, so only the most
/// recently created manager is reachable there.
/// </summary>
public class AssignmentsManager : INotificationDependency, IDisposable
{
    public class AssignmentsResponse
    {
        public List<Assignment> Assignments
        {
            get;
            set;
        }
    }

    private const int RefreshIntervalSeconds = 300;

    private Coroutine refreshCoroutine;

    private static AssignmentsManager instance;

    public event Action AssignmentsUpdatedEvent;

    public event Action<NotificationStore.NotificationCategory, NotificationStore.FetchResult> DependencyUpdatedEvent;

    public List<Assignment> Assignments
    {
        get;
        private set;
    }

    /// <summary>
    /// Counts assignments whose Completion is below 1, so 0.5 is counted and 1.0 is not; this is 0
    /// while no list has been fetched.
    /// </summary>
    public int IncompleteCount
    {
        get
        {
            if (Assignments == null)
            {
                return 0;
            }

            return Assignments.Count(IsIncomplete);
        }
    }

    /// <summary>
    /// Maps assignment Id to its position in Assignments, and is rebuilt whenever the list is
    /// replaced or cleared.
    /// </summary>
    private Dictionary<string, int> assignmentIndexById = new Dictionary<string, int>();

    public static AssignmentsManager Instance
    {
        get
        {
            return instance;
        }
    }

    public AssignmentsManager()
    {
        instance = this;
        ProfileManager.OnProfileUpdated += OnProfileUpdated;
        SyllabusManager.OnSyllabusLoadFinished += OnSyllabusLoadFinished;
    }

    public void Dispose()
    {
        StopRefreshing();
        ProfileManager.OnProfileUpdated -= OnProfileUpdated;
        SyllabusManager.OnSyllabusLoadFinished -= OnSyllabusLoadFinished;
        instance = null;
    }

    public void StartRefreshing()
    {
        StopRefreshing();

        // Any running loop is stopped first, so repeated calls leave just one polling coroutine.
        refreshCoroutine = SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(RefreshRoutine());
    }

    private void StopRefreshing()
    {
        if (refreshCoroutine != null)
        {
            SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine(refreshCoroutine);
            refreshCoroutine = null;
        }
    }

    private IEnumerator RefreshRoutine()
    {
        // The condition is checked again after each wait, so polling ends once there is no profile
        // or the profile is not a student.
        while (SingletonBehaviour<ProfileManager>.Instance.Current != null && SingletonBehaviour<ProfileManager>.Instance.Current.IsStudent)
        {
            ApiRequest request = new ApiRequest("/assignments", HTTPMethods.Post, null, false);
            // The reply comes back asynchronously, so the loop doesn't wait for one request to
            // finish before the next interval starts.
            request.Execute<AssignmentsResponse>(OnAssignmentsFetched);
            yield return new WaitForSeconds(300f);
        }
    }

    public void OnAssignmentsFetched(ApiResponse<AssignmentsResponse> response)
    {
        // On failure the previous list, index and topic unlocks are kept, and only a Failure
        // result is reported.
        if (!response.IsSuccess)
        {
            Debug.LogWarning("Could not fetch assignments! " + response);
            OnDependencyUpdate(NotificationStore.FetchResult.Failure);
            return;
        }

        // Clears the unlocks of the outgoing list before Assignments is replaced; done afterwards,
        // topics dropped from the new list would stay unlocked.
        SetSyllabusTopicsAssigned(false);
        Assignments = response.Data.Assignments;
        TopMenuPage<AssignmentsMenuPage>.NotificationHandler.NotificationCount = IncompleteCount;
        assignmentIndexById.Clear();
        for (int i = 0; i < Assignments.Count; i++)
        {
            // Dictionary.Add throws ArgumentException if two assignments share an Id.
            assignmentIndexById.Add(Assignments[i].Id, i);
        }

        OnDependencyUpdate(NotificationStore.FetchResult.Success);
        SetSyllabusTopicsAssigned(true);
        RaiseAssignmentsUpdated();
    }

    private void SetSyllabusTopicsAssigned(bool assigned)
    {
        // Nothing happens until a syllabus is loaded; OnSyllabusLoadFinished applies the unlocks
        // later.
        FXQSCCf currentSyllabus = CurrentState.CurrentSyllabus;
        if (currentSyllabus == null)
        {
            return;
        }

        if (Assignments == null)
        {
            return;
        }

        for (int i = 0; i < Assignments.Count; i++)
        {
            // Assignments with no linked mission id, or whose mission isn't in the current
            // syllabus, are skipped.
            string syllabusTopicId = Assignments[i].GetLinkMissionId();
            if (syllabusTopicId != null)
            {
                DBWBAAA topic = currentSyllabus.GetMission(syllabusTopicId);
                if (topic != null)
                {
                    topic.SetPreliminaryUnlock(assigned);
                }
            }
        }
    }

    private void OnProfileUpdated(Profile profile)
    {
        SetSyllabusTopicsAssigned(false);
        Assignments = null;
        assignmentIndexById.Clear();
        RaiseAssignmentsUpdated();
        StartRefreshing();
    }

    /// <summary>
    /// Reapplies unlocks whatever the success flag is, because a newly loaded syllabus has not yet
    /// received them.
    /// </summary>
    private void OnSyllabusLoadFinished(bool success)
    {
        SetSyllabusTopicsAssigned(true);
    }

    public void OpenAssignment(Assignment assignment)
    {
        if (!assignment.CanLink)
        {
            return;
        }

        // On an instrument mismatch the content is not opened here; the assignment is handed to an
        // AssignmentInstrumentSwitch and the instrument is switched, either right away or through
        // the callback given to the paywall check when that check returns true.
        if (ProfileManager.CurrentInstrument != assignment.Instrument)
        {
            if (LegacySingleton<HHDGaDf>.Instance.ShowHardPaywallForStudent(() =>
            {
                SwitchInstrumentForAssignment(assignment);
            }))
            {
                return;
            }

            SwitchInstrumentForAssignment(assignment);
            return;
        }

        string contentId = assignment.GetLinkId();
        // Link types other than "Mission" and "Song" do nothing.
        if (assignment.GetLinkType() == "Mission")
        {
            MissionMenuPage.Show(contentId);
        }
        else if (assignment.GetLinkType() == "Song")
        {
            // A song already known locally opens at once; otherwise it is queried remotely behind
            // a waiting screen keyed by this manager, which the callback stops in both outcomes.
            Song song = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(contentId);
            if (song != null)
            {
                SongOverviewMenuPage.Show(song, "Assignment", false);
                return;
            }
            GenericWaitingScreen.StartWaiting(this, "Loading song...", false, null);
            YmApiDataModelsQueries.Song(contentId, delegate (Song loadedSong)
            {
                GenericWaitingScreen.StopWaiting(this);
                if (loadedSong != null)
                {
                    SongOverviewMenuPage.Show(loadedSong, "Assignment", false);
                }
                else
                {
                    GenericErrorPopup.Show("The song does not exist anymore", null);
                }
            });
        }
    }

    private void SwitchInstrumentForAssignment(Assignment assignment)
    {
        GameObject gameObject = ComponentExtensions.CreateGameObjectWithComponent<AssignmentInstrumentSwitch>(null);
        var component = gameObject.GetComponent<AssignmentInstrumentSwitch>();
        component.Assignment = assignment;
        SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(assignment.Instrument, null);
    }

    /// <summary>
    /// Returns null for unknown ids; a null id makes ContainsKey throw.
    /// </summary>
    public Assignment GetAssignment(string assignmentId)
    {
        if (assignmentIndexById.ContainsKey(assignmentId))
        {
            return Assignments[assignmentIndexById[assignmentId]]; 
        }
        return null;
    }

    public void OnDependencyUpdate(NotificationStore.FetchResult state)
    {
        if (this.DependencyUpdatedEvent != null)
        {
            // Every notification from this manager is reported under the Assignments category.
            this.DependencyUpdatedEvent(NotificationStore.NotificationCategory.Assignments, state);
        }
    }

    private void RaiseAssignmentsUpdated()
    {
        if (this.AssignmentsUpdatedEvent != null)
        {
            this.AssignmentsUpdatedEvent();
        }
    }

    private static bool IsIncomplete(Assignment assignment)
    {
        return assignment.Completion < 1f;
    }
}
