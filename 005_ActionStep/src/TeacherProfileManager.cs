using BestHTTP;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TeacherProfileManager : SingletonBehaviour<TeacherProfileManager>
{
	public static readonly Instrument[] AvailableInstruments = new Instrument[4]
	{
		Instrument.guitar,
		Instrument.Bass,
		Instrument.drums,
		Instrument.keyboard
	};

	public Dictionary<string, Student> StudentProfiles
	{
		get;
		private set;
	}

	public string TeacherId
	{
		get
		{
			return ProfileManager.Instance.Current.TeacherId;
		}
	}

	public TeacherProfile Profile
	{
		get
		{
			return ProfileManager.Instance.Current.TeacherProfile;
		}
	}

	public bool IsTeacher
	{
		get
		{
			// Teacher status depends on the "invite_students" entitlement, not just on having a
			// teacher profile.
			return Profile != null && Profile.Entitlements.Contains("invite_students");
		}
	}

	public event Action OnProfileUpdated;

	public event Action OnStudentsFetched;

	public event Action<Student> OnStudentProfileUpdated;

	public void Awake()
	{
		base.RegisterSingleton();
		ProfileManager.OnProfileUpdated += ProfileManager_OnProfileUpdated;
	}

	public void Start()
	{
		SocialService.IncomingNotificationsEvent += OnIncomingNotification;
	}

	public void OnDestroy()
	{
		ProfileManager.OnProfileUpdated -= ProfileManager_OnProfileUpdated;
		SocialService.IncomingNotificationsEvent -= OnIncomingNotification;
		base.UnregisterSingleton();
	}

	private void ProfileManager_OnProfileUpdated(ProfileData data)
	{
		// Clearing the cache lets the next GetStudents call refetch for the new profile, since
		// GetStudents skips the request while StudentProfiles is non-null.
		StudentProfiles = null;
		if (this.OnProfileUpdated != null)
		{
			this.OnProfileUpdated();
		}
	}

	public void GetStudents(bool withWaiting = false)
	{
		// No request is sent when a list is already cached; callers must null StudentProfiles
		// first to force a refresh.
		if (IsTeacher && StudentProfiles == null)
		{
			if (withWaiting)
			{
				GenericWaitingScreen.StartWaiting(base.gameObject, "Fetching students...");
			}
			MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/teacher/" + TeacherId + "/students", HTTPMethods.Get, null, true);
			metronomeHTTPRequest.SetParameter("s", "true");
			metronomeHTTPRequest.Execute<GetStudentResponse>(OnGetStudentsFinished);
		}
	}

	private void OnGetStudentsFinished(MetronomeHTTPRequestResponse<GetStudentResponse> response)
	{
		// The waiting screen is stopped even when none was started, because withWaiting is not
		// passed through.
		GenericWaitingScreen.StopWaiting(base.gameObject);
		if (!response.IsSuccess)
		{
			Debug.LogError("Couldn't fetch students: " + response);
			return;
		}
		// A new dictionary replaces the cache only on success; on failure StudentProfiles stays
		// null, so a later call retries.
		StudentProfiles = new Dictionary<string, Student>();
		foreach (Student student in response.Data.Students)
		{
			// Duplicate user ids keep the last entry instead of throwing.
			StudentProfiles[student.UserId] = student;
		}
		if (this.OnStudentsFetched != null)
		{
			this.OnStudentsFetched();
		}
	}

	public void GetStudentProfile(string userId, bool withWaiting = false, Action<Student> complete = null)
	{
		if (IsTeacher)
		{
			if (withWaiting)
			{
				GenericWaitingScreen.StartWaiting(base.gameObject, "Loading student's progression...");
			}
			MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/student/" + userId, HTTPMethods.Get, null, true);
			metronomeHTTPRequest.SetParameter("progression", "prelinked");
			metronomeHTTPRequest.Execute<Student>(delegate(MetronomeHTTPRequestResponse<Student> rep)
			{
				OnGetStudentProfileFinished(rep, complete);
			});
		}
	}

	private void OnGetStudentProfileFinished(MetronomeHTTPRequestResponse<Student> response, Action<Student> complete = null)
	{
		GenericWaitingScreen.StopWaiting(base.gameObject);
		if (complete != null)
		{
			// complete runs before the success check, so it also receives response.Data when the
			// request failed.
			complete(response.Data);
		}
		if (!response.IsSuccess)
		{
			Debug.LogError("Couldn't fetch student profile: " + response);
		}
		else
		{
			Student data = response.Data;
			// StudentProfiles is null until GetStudents succeeds and after any profile update or
			// news notification, so this line throws if a profile response lands in such a window.
			StudentProfiles[data.UserId] = data;
			if (this.OnStudentProfileUpdated != null)
			{
				this.OnStudentProfileUpdated(data);
			}
		}
	}

	public void DeleteAssignment(Student profile, string assignmentId)
	{
		// Removal goes through POST with remove=true rather than an HTTP DELETE.
		MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/student/{uid}/assignments/{assignment_id}", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.SetUrlParameter("uid", profile.UserId);
		metronomeHTTPRequest.SetUrlParameter("assignment_id", assignmentId);
		metronomeHTTPRequest.SetParameter("remove", true);
		metronomeHTTPRequest.Execute(delegate(MetronomeHTTPRequestResponse rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.Log("Couldn't delete assignment: " + rep);
			}
			else
			{
				// Refetches the profile so listeners get the assignment list without the removed
				// entry.
				GetStudentProfile(profile.UserId);
			}
		});
	}

	public void ChangeStudentInstrument(Student profile, Instrument instrument)
	{
		// Always shows the waiting screen; OnGetStudentProfileFinished stops it when the response
		// arrives.
		GenericWaitingScreen.StartWaiting(base.gameObject, "Loading student's progression...");
		// The progression parameter is written straight into the URL here, while GetStudentProfile
		// sets it via SetParameter.
		MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/student/{uid}/instrument?progression=prelinked", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.SetUrlParameter("uid", profile.UserId);
		metronomeHTTPRequest.SetParameter("instrument", instrument.ApiString());
		metronomeHTTPRequest.Execute<Student>(delegate(MetronomeHTTPRequestResponse<Student> response)
		{
			OnGetStudentProfileFinished(response);
		});
	}

	public void AddStarsAssignment(Student profile, int stars, string notes, Instrument? instrument = default(Instrument?))
	{
		AddAssignment(profile, delegate(MetronomeHTTPRequest request)
		{
			request.SetParameter("kind", "collect_stars");
			request.SetParameter("stars", stars);
			if (instrument.HasValue)
			{
				request.SetParameter("instrument", instrument.Value.ApiString());
			}
		}, notes);
	}

	public void AddMissionAssignment(Student profile, Mission mission, string notes = null)
	{
		AddAssignment(profile, delegate(MetronomeHTTPRequest r)
		{
			r.SetParameter("kind", "master_mission");
			r.SetParameter("mission_category", mission.Category);
			r.SetParameter("mission_id", mission.Id);
		}, notes);
	}

	public void AddSongAssignment(Student profile, string songId, int times, string notes = null)
	{
		AddAssignment(profile, delegate(MetronomeHTTPRequest r)
		{
			r.SetParameter("kind", "play_song");
			r.SetParameter("times", times);
			r.SetParameter("song_id", songId);
		}, notes);
	}

	/// <summary>
	/// setParams adds the kind-specific fields; notes are sent only when non-empty, and on success
	/// the student profile is refetched so the new assignment shows up.
	/// </summary>
	private void AddAssignment(Student profile, Action<MetronomeHTTPRequest> setParams, string notes = null)
	{
		MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/student/{uid}/assignment", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.SetUrlParameter("uid", profile.UserId);
		setParams(metronomeHTTPRequest);
		if (!string.IsNullOrEmpty(notes))
		{
			metronomeHTTPRequest.SetParameter("notes", notes);
		}
		metronomeHTTPRequest.Execute(delegate(MetronomeHTTPRequestResponse rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.LogError("Could not add assignment: " + rep);
			}
			else
			{
				GetStudentProfile(profile.UserId);
			}
		});
	}

	/// <summary>
	/// Static: it touches no cached state, and complete is not called on failure.
	/// </summary>
	public static void SearchSongs(Student student, string query, Action<List<SongData>> complete)
	{
		MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/student/{uid}/songs", HTTPMethods.Get, null, true);
		metronomeHTTPRequest.SetUrlParameter("uid", student.UserId);
		metronomeHTTPRequest.SetParameter("q", query);
		// Searches against the student's current instrument.
		metronomeHTTPRequest.SetParameter("i", student.CurrentInstrument.ApiString());
		metronomeHTTPRequest.SetParameter("a", "true");
		metronomeHTTPRequest.Execute<GetSongResponse>(delegate(MetronomeHTTPRequestResponse<GetSongResponse> rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.LogError("Could not search for student songs: " + rep);
			}
			else
			{
				complete(rep.Data.Songs);
			}
		});
	}

	public static void SearchPotentialStudents(string emailPartial, Action<List<string>> complete)
	{
		MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/usernames", HTTPMethods.Get, null, true);
		metronomeHTTPRequest.SetParameter("q", emailPartial);
		metronomeHTTPRequest.Execute<GetPotentialStudentsResponse>(delegate(MetronomeHTTPRequestResponse<GetPotentialStudentsResponse> rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.LogError("Could not search for usernames: " + rep);
			}
			else
			{
				complete(rep.Data.Usernames);
			}
		});
	}

	/// <summary>
	/// Nothing refreshes on success; the student list updates only when a later fetch or
	/// notification happens.
	/// </summary>
	public void InviteStudent(string email, Instrument instrument)
	{
		MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/teacher/{tid}/student", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.SetUrlParameter("tid", TeacherId);
		metronomeHTTPRequest.SetParameter("invitee", email);
		metronomeHTTPRequest.SetParameter("instrument", instrument.ApiString());
		metronomeHTTPRequest.Execute(delegate(MetronomeHTTPRequestResponse rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.Log("Could not invite student for " + instrument + ": " + rep.StringResponse);
			}
		});
	}

	public void RemoveStudent(Student profile)
	{
		MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/student/{uid}", HTTPMethods.Delete, null, true);
		metronomeHTTPRequest.SetUrlParameter("uid", profile.UserId);
		metronomeHTTPRequest.Execute(delegate(MetronomeHTTPRequestResponse rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.Log("Could not remove student " + profile.Name + ": " + rep.StringResponse);
			}
			else
			{
				// Updates the cache locally instead of refetching; it throws if StudentProfiles
				// was cleared while the request was pending.
				StudentProfiles.Remove(profile.UserId);
				if (this.OnProfileUpdated != null)
				{
					this.OnProfileUpdated();
				}
			}
		});
	}

	public void RenameStudent(Student profile, string newName)
	{
		MetronomeHTTPRequest metronomeHTTPRequest = new MetronomeHTTPRequest("/student/{uid}/name", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.SetUrlParameter("uid", profile.UserId);
		metronomeHTTPRequest.SetParameter("name", newName);
		metronomeHTTPRequest.Execute(delegate(MetronomeHTTPRequestResponse rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.Log("Could not rename student " + profile.Name + ": " + rep.StringResponse);
			}
			else
			{
				GetStudentProfile(profile.UserId);
			}
		});
	}

	private void OnIncomingNotification(List<Notification> notifications)
	{
		// Only News notifications force a full refetch; other types are ignored.
		if (notifications.Any((Notification n) => n.Type == Notification.NotificationType.News))
		{
			// Cleared first because GetStudents does nothing while a cached list exists.
			StudentProfiles = null;
			GetStudents();
		}
	}
}
