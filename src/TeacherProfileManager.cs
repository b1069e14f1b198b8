/*
 * Client for the teacher-side student API, plus a cache of the teacher's students keyed by user
 * id. StudentProfiles is null until GetStudents succeeds, and it is reset to null on every
 * ProfileManager profile update and on any News notification, after which the list is fetched
 * again. Changes such as assignments and renames end by refetching one student through
 * GetStudentProfile, which writes into the cache and raises OnStudentProfileUpdated. Event
 * subscriptions are made in Awake and Start and removed in OnDestroy.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TeacherProfileManager : SingletonBehaviour<TeacherProfileManager>
{
	public static readonly Instrument[] AvailableInstruments = new Instrument[4]
	{
		Instrument.Guitar,
		Instrument.Bass,
		Instrument.Drums,
		Instrument.Piano
	};

	/// <summary>
	/// Keyed by Student.UserId; null means the list was not fetched yet or was invalidated.
	/// </summary>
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
			// Returns false when there is no teacher profile; being a teacher requires the
			// "invite_students" entitlement.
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
		StudentManager.OnStudentProfileUpdated += StudentManager_OnStudentProfileUpdated;
	}

	public void Start()
	{
		SocialService.IncomingNotificationsEvent += OnIncomingNotification;
	}

	public void OnDestroy()
	{
		ProfileManager.OnProfileUpdated -= ProfileManager_OnProfileUpdated;
		StudentManager.OnStudentProfileUpdated -= StudentManager_OnStudentProfileUpdated;
		SocialService.IncomingNotificationsEvent -= OnIncomingNotification;
		base.UnregisterSingleton();
	}

	private void ProfileManager_OnProfileUpdated(Profile data)
	{
		// GetStudents does nothing while the cache is non-null, so clearing it is what makes the
		// next call fetch again.
		StudentProfiles = null;
		if (this.OnProfileUpdated != null)
		{
			this.OnProfileUpdated();
		}
	}

	// A student's profile that StudentManager fetched (his instrument switched, homework given) reaches this one's
	// listeners too (the student's page).
	private void StudentManager_OnStudentProfileUpdated(Student data)
	{
		if (this.OnStudentProfileUpdated != null)
		{
			this.OnStudentProfileUpdated(data);
		}
	}

	public void GetStudents(bool withWaiting = false)
	{
		// Fetches only for teachers and only when nothing is cached; a second call before the
		// first response arrives sends another request, because the cache stays null until a
		// response lands.
		if (IsTeacher && StudentProfiles == null)
		{
			if (withWaiting)
			{
				GenericWaitingScreen.StartWaiting(base.gameObject, "Fetching students...");
			}
			ApiRequest metronomeHTTPRequest = new ApiRequest("/teacher/" + TeacherId + "/students", HTTPMethods.Get, null, true);
			metronomeHTTPRequest.AddParameter("s", "true");
			metronomeHTTPRequest.Execute<StudentList>(OnGetStudentsFinished);
		}
	}

	private void OnGetStudentsFinished(ApiResponse<StudentList> response)
	{
		// Called on every outcome, including when withWaiting was false and no waiting screen was
		// started.
		GenericWaitingScreen.StopWaiting(base.gameObject);
		if (!response.IsSuccess)
		{
			Debug.LogError("Couldn't fetch students: " + response);
			return;
		}
		// A new dictionary replaces the old one outright; if a user id appears twice, the later
		// student wins.
		StudentProfiles = new Dictionary<string, Student>();
		foreach (Student student in response.Data.Students)
		{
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
			ApiRequest metronomeHTTPRequest = new ApiRequest("/student/" + userId, HTTPMethods.Get, null, true);
			metronomeHTTPRequest.AddParameter("progression", "prelinked");
			metronomeHTTPRequest.Execute<Student>(delegate(ApiResponse<Student> rep)
			{
				OnGetStudentProfileFinished(rep, complete);
			});
		}
	}

	private void OnGetStudentProfileFinished(ApiResponse<Student> response, Action<Student> complete = null)
	{
		GenericWaitingScreen.StopWaiting(base.gameObject);
		// complete runs before the success check, so it receives response.Data even when the fetch
		// failed.
		if (complete != null)
		{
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
			// news notification: a profile that lands in such a window is not kept (the list brings it).
			if (StudentProfiles != null)
				StudentProfiles[data.UserId] = data;
			// The event fires even when the cache is null and the profile was not stored.
			if (this.OnStudentProfileUpdated != null)
			{
				this.OnStudentProfileUpdated(data);
			}
		}
	}

	public void DeleteAssignment(Student profile, string assignmentId)
	{
		// Removal is a POST carrying remove=true, not an HTTP DELETE.
		ApiRequest metronomeHTTPRequest = new ApiRequest("/student/{uid}/assignments/{assignment_id}", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.AddUrlSegment("uid", profile.UserId);
		metronomeHTTPRequest.AddUrlSegment("assignment_id", assignmentId);
		metronomeHTTPRequest.AddParameter("remove", true);
		metronomeHTTPRequest.Execute(delegate(ApiResponse rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.Log("Couldn't delete assignment: " + rep);
			}
			else
			{
				// Refetching the student refreshes the cache and notifies listeners, with no
				// waiting screen.
				GetStudentProfile(profile.UserId);
			}
		});
	}

	public void ChangeStudentInstrument(Student profile, Instrument instrument)
	{
		// OnGetStudentProfileFinished stops this screen; the server's reply is the updated
		// Student, so the profile handler is reused and no callback is passed.
		GenericWaitingScreen.StartWaiting(base.gameObject, "Loading student's progression...");
		// The progression query is part of the URL template, and the instrument goes in as a
		// separate parameter.
		ApiRequest metronomeHTTPRequest = new ApiRequest("/student/{uid}/instrument?progression=prelinked", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.AddUrlSegment("uid", profile.UserId);
		metronomeHTTPRequest.AddParameter("instrument", instrument.ApiString());
		metronomeHTTPRequest.Execute<Student>(delegate(ApiResponse<Student> response)
		{
			OnGetStudentProfileFinished(response);
		});
	}

	public void AddStarsAssignment(Student profile, int stars, string notes, Instrument? instrument = default(Instrument?))
	{
		AddAssignment(profile, delegate(ApiRequest request)
		{
			request.AddParameter("kind", "collect_stars");
			request.AddParameter("stars", stars);
			// With no instrument given, the parameter is left out of the request entirely.
			if (instrument.HasValue)
			{
				request.AddParameter("instrument", instrument.Value.ApiString());
			}
		}, notes);
	}

	public void AddMissionAssignment(Student profile, Mission mission, string notes = null)
	{
		AddAssignment(profile, delegate(ApiRequest r)
		{
			r.AddParameter("kind", "master_mission");
			r.AddParameter("mission_category", mission.Category);
			r.AddParameter("mission_id", mission.Id);
		}, notes);
	}

	public void AddSongAssignment(Student profile, string songId, int times, string notes = null)
	{
		AddAssignment(profile, delegate(ApiRequest r)
		{
			r.AddParameter("kind", "play_song");
			r.AddParameter("times", times);
			r.AddParameter("song_id", songId);
		}, notes);
	}

	/// <summary>
	/// Shared by all assignment kinds: setParams adds the kind-specific fields, notes are sent only
	/// when non-empty, and a success triggers a refetch of the student.
	/// </summary>
	private void AddAssignment(Student profile, Action<ApiRequest> setParams, string notes = null)
	{
		ApiRequest metronomeHTTPRequest = new ApiRequest("/student/{uid}/assignment", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.AddUrlSegment("uid", profile.UserId);
		setParams(metronomeHTTPRequest);
		if (!string.IsNullOrEmpty(notes))
		{
			metronomeHTTPRequest.AddParameter("notes", notes);
		}
		metronomeHTTPRequest.Execute(delegate(ApiResponse rep)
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
	/// On failure the error is only logged and complete is never called, so callers waiting on it
	/// get no reply.
	/// </summary>
	public static void SearchSongs(Student student, string query, Action<List<SongData>> complete)
	{
		ApiRequest metronomeHTTPRequest = new ApiRequest("/student/{uid}/songs", HTTPMethods.Get, null, true);
		metronomeHTTPRequest.AddUrlSegment("uid", student.UserId);
		metronomeHTTPRequest.AddParameter("q", query);
		metronomeHTTPRequest.AddParameter("i", student.CurrentInstrument.ApiString());
		metronomeHTTPRequest.AddParameter("a", "true");
		metronomeHTTPRequest.Execute<GetSongResponse>(delegate(ApiResponse<GetSongResponse> rep)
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

	/// <summary>
	/// As with SearchSongs, complete runs only on success.
	/// </summary>
	public static void SearchPotentialStudents(string emailPartial, Action<List<string>> complete)
	{
		ApiRequest metronomeHTTPRequest = new ApiRequest("/usernames", HTTPMethods.Get, null, true);
		metronomeHTTPRequest.AddParameter("q", emailPartial);
		metronomeHTTPRequest.Execute<UsernameList>(delegate(ApiResponse<UsernameList> rep)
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

	public void InviteStudent(string email, Instrument instrument)
	{
		ApiRequest metronomeHTTPRequest = new ApiRequest("/teacher/{tid}/student", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.AddUrlSegment("tid", TeacherId);
		metronomeHTTPRequest.AddParameter("invitee", email);
		metronomeHTTPRequest.AddParameter("instrument", instrument.ApiString());
		// A successful invite changes nothing locally; the student list is not refreshed.
		metronomeHTTPRequest.Execute(delegate(ApiResponse rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.Log("Could not invite student for " + instrument + ": " + rep.StringResponse);
			}
		});
	}

	public void RemoveStudent(Student profile)
	{
		ApiRequest metronomeHTTPRequest = new ApiRequest("/student/{uid}", HTTPMethods.Delete, null, true);
		metronomeHTTPRequest.AddUrlSegment("uid", profile.UserId);
		metronomeHTTPRequest.Execute(delegate(ApiResponse rep)
		{
			if (!rep.IsSuccess)
			{
				Debug.Log("Could not remove student " + profile.Name + ": " + rep.StringResponse);
			}
			else
			{
				// Unlike the other edits, this updates the cache in place and raises
				// OnProfileUpdated instead of refetching.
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
		ApiRequest metronomeHTTPRequest = new ApiRequest("/student/{uid}/name", HTTPMethods.Post, null, true);
		metronomeHTTPRequest.AddUrlSegment("uid", profile.UserId);
		metronomeHTTPRequest.AddParameter("name", newName);
		metronomeHTTPRequest.Execute(delegate(ApiResponse rep)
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
		// Any News entry in the batch clears the cache and refetches the list without a waiting
		// screen.
		if (notifications.Any((Notification n) => n.Type == Notification.NotificationType.News))
		{
			StudentProfiles = null;
			GetStudents();
		}
	}
}
