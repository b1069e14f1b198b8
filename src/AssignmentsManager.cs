/*
 * Keeps the current profile's assignment list by polling the /assignments endpoint every 300
 * seconds on the shared CoroutineRunner while a profile exists. Each successful response replaces
 * the list, rebuilds an id-to-index map and updates the assignments page badge. It then raises
 * both the notification dependency event and AssignmentsUpdatedEvent. Missions linked from
 * assignments get a preliminary unlock in the current syllabus, and that unlock is withdrawn
 * before the list is replaced or dropped on a profile change. An assignment can also open its
 * linked mission or song, switching instrument first when needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UnityEngine;

public class AssignmentsManager : SingletonBehaviour<AssignmentsManager>, INotificationDependency
{
	public class AssignmentsResponse
	{
		public AssignmentsResponse()
		{
		}
		public List<Assignment> Assignments { get; set; }
	}

	private const int refreshDelay = 300;

	public List<Assignment> Assignments { get; private set; }

	public float LastUpdate => lastUpdate;

	/// <summary>
	/// Counts assignments whose Completion is below 1, so completions 1, 0.5 and 0 give 2; returns
	/// 0 before any list has arrived or after a profile change cleared it.
	/// </summary>
	public int IncompleteCount
	{
		get
		{
			if (Assignments == null)
			{
				return 0;
			}
			return Assignments.Count((Assignment assignment) => assignment.Completion < 1f);
		}
	}

	/// <summary>
	/// Handle of the polling loop, which runs on CoroutineRunner rather than on this component, so
	/// it has to be stopped explicitly.
	/// </summary>
	private Coroutine fetchingRoutine;

	/// <summary>
	/// Maps each assignment Id to its index in Assignments; rebuilt together with the list, so
	/// indexes match the list currently held.
	/// </summary>
	private Dictionary<string, int> assignmentDictionary = new Dictionary<string, int>();

	/// <summary>
	/// Time.time when the last request was sent, not when its answer came; negative infinity until
	/// the first request.
	/// </summary>
	private float lastUpdate = float.NegativeInfinity;

	public event Action AssignmentsUpdatedEvent;

	public event Action<NotificationStore.NotificationCategory, NotificationStore.FetchResult> DependencyUpdatedEvent;

	public void Awake()
	{
		RegisterSingleton();
		ProfileManager.OnProfileUpdated += ProfileManager_OnProfileUpdated;
		SyllabusManager.OnSyllabusLoadFinished += SillabusManager_OnSillabusLoadFinished;
	}

	public void OnDestroy()
	{
		// Destroying this object does not end a coroutine owned by CoroutineRunner, so it is
		// stopped here while the runner still exists.
		if (fetchingRoutine != null && SingletonBehaviour<CoroutineRunner>.Instance != null)
		{
			SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine(fetchingRoutine);
		}
		ProfileManager.OnProfileUpdated -= ProfileManager_OnProfileUpdated;
		SyllabusManager.OnSyllabusLoadFinished -= SillabusManager_OnSillabusLoadFinished;
		UnregisterSingleton();
	}

	public void TryFetchAssignments()
	{
		// Without a profile nothing starts; any running loop is stopped first, so only one poller
		// exists and the cycle restarts with an immediate request.
		if (SingletonBehaviour<ProfileManager>.Instance.HasProfile())
		{
			if (fetchingRoutine != null)
			{
				SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine(fetchingRoutine);
			}
			fetchingRoutine = SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(FetchAssignmentsRoutine());
		}
	}

	private IEnumerator FetchAssignmentsRoutine()
	{
		while (true)
		{
			// Each pass sends a request and then waits 300 seconds without waiting for the answer.
			ApiRequest request = new ApiRequest("/assignments", HTTPMethods.Post);
			request.Execute<AssignmentsResponse>(OnFetchAssignmentsFinished);
			lastUpdate = Time.time;
			yield return new WaitForSeconds(300f);
		}
	}

	public void OnFetchAssignmentsFinished(ApiResponse<AssignmentsResponse> response)
	{
		// On failure the previous list and map are kept, and only the dependency listeners learn
		// of the failure.
		if (!response.IsSuccess)
		{
			Debug.LogWarning("Could not fetch assignments! " + response);
			OnDependencyUpdate(NotificationStore.FetchResult.Failure);
			return;
		}
		// Unlocks granted for the old list are withdrawn before it is replaced, so missions no
		// longer assigned lose them; the new list's unlocks are granted near the end.
		UnlockMissions(isUnlocked: false);
		Assignments = response.Data.Assignments;
		TopMenuPage<AssignmentsMenuPage>.NotificationHandler.NotificationCount = IncompleteCount;
		assignmentDictionary.Clear();
		for (int i = 0; i < Assignments.Count; i++)
		{
			// Dictionary.Add throws on a repeated key, so Ids in one response must be unique.
			assignmentDictionary.Add(Assignments[i].Id, i);
		}
		OnDependencyUpdate(NotificationStore.FetchResult.Success);
		UnlockMissions(isUnlocked: true);
		OnAssignmentsChanged();
	}

	/// <summary>
	/// Sets or clears the preliminary unlock on each syllabus mission linked from the current list;
	/// does nothing until both a syllabus and a list exist, and skips assignments with no mission
	/// link or whose mission is not in the syllabus.
	/// </summary>
	private void UnlockMissions(bool isUnlocked)
	{
		Syllabus syllabus = Syllabi.CurrentSyllabus;
		if (syllabus == null)
		{
			return;
		}
		if (Assignments == null)
		{
			return;
		}
		for (int i = 0; i < Assignments.Count; i++)
		{
			string text = Assignments[i].GetLinkMissionId();
			if (text == null)
			{
				continue;
			}
			Mission mission = syllabus.GetMission(text);
			if (mission != null)
			{
				mission.SetPreliminaryUnlock(isUnlocked);
			}
		}
	}

	private void ProfileManager_OnProfileUpdated(Profile profile)
	{
		// The old profile's unlocks are cleared and listeners see an empty state before the fetch
		// for the new profile starts.
		UnlockMissions(isUnlocked: false);
		Assignments = null;
		assignmentDictionary.Clear();
		OnAssignmentsChanged();
		TryFetchAssignments();
	}

	private void SillabusManager_OnSillabusLoadFinished(bool success)
	{
		// The syllabus can finish loading after the assignments arrived, so unlocks are reapplied
		// here whatever the success flag says.
		UnlockMissions(isUnlocked: true);
	}

	public void NavigateToAssignmentTarget(Assignment assignment)
	{
		if (!assignment.CanLink)
		{
			return;
		}
		// For an assignment on another instrument, the switch is started and navigation stops
		// here; links of types other than Mission and Song do nothing.
		if (ProfileManager.CurrentInstrument != assignment.Instrument)
		{
			SwitchInstrument(assignment);
			return;
		}
		string text = assignment.GetLinkId();
		if (assignment.GetLinkType() == "Mission")
		{
			MissionMenuPage.Show(text);
		}
		else if (assignment.GetLinkType() == "Song")
		{
			// A locally known song opens at once; otherwise it is queried behind a waiting screen
			// tied to this object, which the callback always dismisses, opening the page only if a
			// song came back.
			Song song = SingletonBehaviour<SongDataManager>.Instance.GetSong(text);
			if (song != null)
			{
				SongDetailsMenuBase<SongOverviewMenuPage>.Show(song, "Assignment");
				return;
			}
			GenericWaitingScreen.StartWaiting(base.gameObject, "Loading song...");
			YmApiDataModelsQueries.Song(text, delegate(Song loadedSong)
			{
				GenericWaitingScreen.StopWaiting(base.gameObject);
				if (loadedSong != null)
				{
					SongDetailsMenuBase<SongOverviewMenuPage>.Show(loadedSong, "Assignment");
				}
			});
		}
	}

	private void SwitchInstrument(Assignment assignment)
	{
		GameObject gameObject = ComponentExtensions.CreateGameObjectWithComponent<AssignmentInstrumentSwitch>();
		AssignmentInstrumentSwitch component = gameObject.GetComponent<AssignmentInstrumentSwitch>();
		component.Assignment = assignment;
		SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(assignment.Instrument);
	}

	/// <summary>
	/// Returns null for unknown ids, including while no list is held after a profile change.
	/// </summary>
	public Assignment GetAssignment(string id)
	{
		if (assignmentDictionary.ContainsKey(id))
		{
			return Assignments[assignmentDictionary[id]];
		}
		return null;
	}

	public void OnDependencyUpdate(NotificationStore.FetchResult status)
	{
		if (this.DependencyUpdatedEvent != null)
		{
			this.DependencyUpdatedEvent(NotificationStore.NotificationCategory.Assignments, status);
		}
	}

	private void OnAssignmentsChanged()
	{
		if (this.AssignmentsUpdatedEvent != null)
		{
			this.AssignmentsUpdatedEvent();
		}
	}
}
