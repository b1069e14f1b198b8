/*
 * Keeps the current profile's assignments, refreshed from the server every 300 seconds by a
 * coroutine on the shared CoroutineRunner, and reports each fetch result to notification
 * listeners. A successful response replaces the list, rebuilds the id-to-index map and the
 * incomplete-count badge, and re-applies preliminary unlocks on the linked syllabus missions. A
 * profile update clears all of this, relocks those missions and restarts polling. The constructor
 * sets the static Instance and subscribes to profile and syllabus events, which Dispose undoes.
 * OpenAssignment opens a mission page or song overview, switching instrument first when needed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// AssignmentsManager keeps a list of assignments for the current student.  It also knows how to
// refresh the list periodically.
public class AssignmentsManager : INotificationDependency, System.IDisposable
{
    public event System.Action AssignmentsUpdatedEvent;
    public event System.Action<NotificationStore.NotificationCategory, NotificationStore.FetchResult> DependencyUpdatedEvent;

    public List<Assignment> Assignments { get; private set; }
    // This dictionary maps assignment Ids to their (current) index in the list of assignments.
    private Dictionary<string, int> assignmentIndices = new Dictionary<string, int>();

    /// <summary>
    /// 300 seconds is five minutes between requests.
    /// </summary>
    const int UpdateIntervalSeconds = 300;   // seconds between updates

    public float LastUpdate
    {
        get
        {
            return lastUpdate;
        }
    }
    /// <summary>
    /// Starts at negative infinity so that before any request it reads as infinitely old. It is set
    /// when each request is sent, not when the answer arrives.
    /// </summary>
    float lastUpdate = -Mathf.Infinity;  // Time.time of the most recent request to the server

    private Coroutine updateCoroutine;


    public int IncompleteCount
    {
        get
        {
            if (Assignments == null)
            {
                return 0;
            }
            else
            {
                return Assignments.Count(IsIncomplete);
            }
        }
    }

    private static AssignmentsManager instance;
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
        StopUpdateLoop();
        ProfileManager.OnProfileUpdated -= OnProfileUpdated;
        SyllabusManager.OnSyllabusLoadFinished -= OnSyllabusLoadFinished;
        instance = null;
    }

    ///<summary>Refresh assignments if a profile was selected.  Otherwise do nothing.</summary>
    public void RefreshAssignments()
    {
        if (!SingletonBehaviour<ProfileManager>.Instance.HasProfile())
        {
            return;  // Don't update until a profile is selected.
        }

        // Stopping first keeps only one polling loop running; otherwise each call would add
        // another coroutine sending its own requests.
        StopUpdateLoop();

        updateCoroutine = SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(UpdateLoop());
    }

    private void StopUpdateLoop()
    {
        if (updateCoroutine != null)
        {
            SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine(updateCoroutine);
            updateCoroutine = null;
        }
    }

    private IEnumerator UpdateLoop()
    {
        while (true)
        {
            ApiRequest request = new ApiRequest("/assignments", BestHTTP.HTTPMethods.Post);
            // Sends at the top of each pass, then waits 300 seconds. RefreshAssignments, a profile
            // change and Dispose stop the loop.
            request.Execute<AssignmentsResponse>(OnAssignmentsFetched);
            lastUpdate = Time.time;
            yield return new WaitForSeconds(UpdateIntervalSeconds);
        }
    }

    ///<summary>Callback from web service</summary>
    public void OnAssignmentsFetched(ApiResponse<AssignmentsResponse> response)
    {
        // On failure, Assignments and the index map keep their previous contents.
        if (!response.IsSuccess)
        {
            Debug.LogWarning("Could not fetch assignments! " + response);
            // Continue using cached assignments
            OnDependencyUpdate(NotificationStore.FetchResult.Failure);
            return;
        }

        // Unlocks from the old list are cleared before it is replaced, so missions no longer
        // assigned lose their preliminary unlock. The new list's missions are unlocked afterwards.
        SetMissionLinksEnabled(false);
        Assignments = response.Data.Assignments;
        TopMenuPage<AssignmentsMenuPage>.NotificationHandler.NotificationCount = IncompleteCount;
        assignmentIndices.Clear();
        // Add throws ArgumentException if two assignments share an Id.
        for (int i = 0; i < Assignments.Count; i++)
        {
            assignmentIndices.Add(Assignments[i].Id, i);
        }
        OnDependencyUpdate(NotificationStore.FetchResult.Success);
        SetMissionLinksEnabled(true);
        RaiseAssignmentsUpdated();
    }

    private void SetMissionLinksEnabled(bool enabled)
    {
        // Nothing happens until both a syllabus and a list exist. OnSyllabusLoadFinished
        // re-applies the unlocks once a syllabus arrives later.
        FXQSCCf currentSyllabus = CurrentState.CurrentSyllabus;
        if (currentSyllabus == null || Assignments == null)
        {
            return; // nothing to enable/disable if we don't have a syllabus
        }

        // enable/disable mission links
        int count = Assignments.Count;
        for (int i = 0; i < count; i++)
        {
            string id = Assignments[i].GetLinkMissionId();
            if (id != null)
            {
                DBWBAAA mission = currentSyllabus.GetMission(id);
                if (mission != null)
                {
                    mission.SetPreliminaryUnlock(enabled);
                }
            }
        }
    }

    private void OnProfileUpdated(Profile profile)
    {
        // Throw away any assignments from the previous profile
        SetMissionLinksEnabled(false);
        Assignments = null;
        assignmentIndices.Clear();
        RaiseAssignmentsUpdated();
        StopUpdateLoop();

        // Without a selected profile RefreshAssignments returns early, so polling stays stopped
        // until the next profile update or refresh call.
        RefreshAssignments();
    }

    // Update mission availability when the syllabus changes
    private void OnSyllabusLoadFinished(bool loaded)
    {
        SetMissionLinksEnabled(true);
    }

    public void OpenAssignment(Assignment assignment)
    {
        if (!assignment.CanLink)
        {
            return;
        }
        // When the instrument differs, a helper component carries the assignment while
        // ProfileManager switches instrument, and the link is not opened here.
        if (ProfileManager.CurrentInstrument != assignment.Instrument)
        {
            SwitchInstrumentForAssignment(assignment);
            return;
        }
        string linkId = assignment.GetLinkId();
        if (assignment.GetLinkType() == "Mission")
        {
            MissionMenuPage.Show(linkId);
        }
        else if (assignment.GetLinkType() == "Song")
        {
            // Is song available offline?
            var song = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(linkId);
            // A song found in local syllabus data opens at once. Otherwise a waiting screen stays
            // up until the online query answers in OnOnlineSongLoaded.
            if (song != null)
            {
                SongOverviewMenuPage.Show(song, "Assignment", false);
            }
            else
            {
                // load online
                GenericWaitingScreen.StartWaiting(this, "Loading song...");
                YmApiDataModelsQueries.Song(linkId, OnOnlineSongLoaded);
            }
        }
    }

    private void SwitchInstrumentForAssignment(Assignment assignment)
    {
        // Create a temporary game object to hold the helper script that does the switch.
        GameObject switcherObject = ComponentExtensions.CreateGameObjectWithComponent<AssignmentInstrumentSwitch>();
        var switcher = switcherObject.GetComponent<AssignmentInstrumentSwitch>();
        switcher.Assignment = assignment;
        SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(assignment.Instrument);
    }


    public Assignment GetAssignment(string assignmentId)
    {
        // The index map gives a direct lookup. Ids missing from the latest list, or from a list
        // cleared by a profile change, return null.
        if (assignmentIndices.ContainsKey(assignmentId))
        {
            return Assignments[assignmentIndices[assignmentId]];
        }
        else
        {
            return null;
        }
    }

    ///<summary>Dispatch the DependencyUpdatedEvent event.</summary>
    public void OnDependencyUpdate(NotificationStore.FetchResult status)
    {
        if (DependencyUpdatedEvent != null)
        {
            DependencyUpdatedEvent(NotificationStore.NotificationCategory.Assignments, status);
        }
    }

    ///<summary>Dispatch the AssignmentsUpdatedEvent event.</summary>
    private void RaiseAssignmentsUpdated()
    {
        if (AssignmentsUpdatedEvent != null)
        {
            AssignmentsUpdatedEvent();
        }
    }

    private static bool IsIncomplete(Assignment assignment)
    {
        // Any completion below 1.0 counts as incomplete: 0.99 counts, 1.0 does not.
        return assignment.Completion < 1.0f;
    }

    private void OnOnlineSongLoaded(Song song)
    {
        // The waiting screen is keyed by this instance, matching StartWaiting in OpenAssignment,
        // and is closed before either outcome is shown.
        GenericWaitingScreen.StopWaiting(this);
        if (song != null)
        {
            SongOverviewMenuPage.Show(song, "Assignment", false);
        }
        else
        {
            GenericErrorPopup.Show("The song does not exist anymore");
        }
    }

    public class AssignmentsResponse
    {
        public List<Assignment> Assignments { get; set; }
    }
}
