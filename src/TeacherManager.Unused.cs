/*
 * Keeps a static cache of a teacher's student profiles and wraps the REST calls that read and
 * change them. Initialize must run first: it subscribes to profile changes and news notifications,
 * and it creates the dictionary that the result handlers write into. Fetching all students
 * replaces the cache and raises OnStudentsFetched. Fetching one student adds or overwrites its
 * entry and raises OnStudentProfileUpdated. On success, assignment changes and renames refetch the
 * affected student. A profile change clears the cache, and a news notification clears it and
 * reloads it.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using Zenject;

public class TeacherManager : BaseManager, IDisposable, IInitializable
{
	/// <summary>
	/// Keyed by Student.UserId. It stays null until Initialize runs, so handlers that touch it
	/// depend on that call having happened first.
	/// </summary>
	public static Dictionary<string, Student> StudentProfiles { get; private set; }

	public static event Action OnProfileUpdated;

	public static event Action OnStudentsFetched;

	public static event Action<Student> OnStudentProfileUpdated;

	public void Initialize()
	{
		StudentsApi.OnProfileUpdated += HandleUpdatedProfile;
		// notificationsManager is static and is dereferenced here, so it must be assigned before
		// Initialize. Only News-type notifications pass the filter.
		_notificationsSubscriptor =
			notificationsManager.IncomingNotifications.Where(IsNewsNotification).Subscribe(HandleNewsNotification);

		StudentProfiles = new Dictionary<string, Student>();
	}

	public void Dispose()
	{
		StudentsApi.OnProfileUpdated -= HandleUpdatedProfile;
		Disposable.SafeDispose(ref _notificationsSubscriptor);
	}

	public string TeacherId => StudentsApi.Instance.Current.TeacherId;

	public TeacherProfile Profile => StudentsApi.Instance.Current.TeacherProfile;

	/// <summary>
	/// Teacher status depends on the "invite_students" entitlement. Without a teacher profile this
	/// is false, so GetStudents and GetStudentProfile return without sending a request or raising
	/// an event.
	/// </summary>
	public bool IsTeacher => Profile != null && Profile.Entitlements.Contains("invite_students");

	private void HandleUpdatedProfile(UserProfile user)
	{
		// The cached students belonged to the previous profile, so the cache is emptied. No
		// refetch starts here; OnProfileUpdated listeners only learn that the cache changed.
		StudentProfiles.Clear();
		if (OnProfileUpdated != null) OnProfileUpdated();
	}

	public void GetStudents(bool showWaiting = false)
	{
		if (!IsTeacher) return;
		if (showWaiting)
			GenericWaitingScreen.StartWaiting(_waitHandle, "Fetching students...");

		var request = new RestAPIRequest($"/teacher/{TeacherId}/students", HTTPMethods.Get,
			useTrailingSlash: true);
		request.Arg("s", "true");
		request.Execute<TeacherStudentsResult>(HandleGetStudentsResult);
	}

	private static void HandleGetStudentsResult(IRestResult<TeacherStudentsResult> result)
	{
		// Stops waiting even when showWaiting was false, and before the success check, so a failed
		// request still closes the waiting screen.
		GenericWaitingScreen.StopWaiting(_waitHandle);
		if (!result.IsSuccess)
		{
			Debug.LogError($"Couldn't fetch students: {result}");
			return;
		}

		// The cache is cleared and refilled, so students missing from the response drop out. If
		// two entries share a UserId, the later one wins.
		StudentProfiles.Clear();
		foreach (var profile in result.Data.Students)
		{
			StudentProfiles[profile.UserId] = profile;
		}

		if (OnStudentsFetched != null) OnStudentsFetched();
	}

	public void GetStudentProfile(string studentId, bool showWaiting = false, Action<Student> callback = null)
	{
		if (!IsTeacher) return;
		if (showWaiting)
			GenericWaitingScreen.StartWaiting(_waitHandle, "Loading student's progression...");

		var request = new RestAPIRequest($"/student/{studentId}", HTTPMethods.Get, useTrailingSlash: true);
		request.Arg("progression", "prelinked");
		request.Execute<Student>(result => HandleGetStudentProfileResult(result, callback));
	}

	private static void HandleGetStudentProfileResult(IRestResult<Student> result,
		[CanBeNull] Action<Student> callback = null)
	{
		GenericWaitingScreen.StopWaiting(_waitHandle);
		// The callback runs before the success check. On failure, callers still receive whatever
		// result.Data holds, so they must check it themselves.
		if (callback != null) callback(result.Data);
		if (!result.IsSuccess)
		{
			Debug.LogError($"Couldn't fetch student profile: {result}");
			return;
		}

		var studentProfile = result.Data;

		StudentProfiles[studentProfile.UserId] = studentProfile;

		if (OnStudentProfileUpdated != null) OnStudentProfileUpdated(studentProfile);
	}

	public void DeleteAssignment(Student student, string assignmentId)
	{
		// Doubled braces in the interpolated string produce literal {uid} and {assignment_id}
		// placeholders, which the UrlArg calls fill in.
		var request = new RestAPIRequest($"/student/{{uid}}/assignments/{{assignment_id}}",
			HTTPMethods.Post, useTrailingSlash: true);
		request.UrlArg("uid", student.UserId);
		request.UrlArg("assignment_id", assignmentId);

		request.Arg("remove", true);
		request.Execute(result =>
		{
			if (!result.IsSuccess)
			{
				Debug.Log($"Couldn't delete assignment: {result}");
				return;
			}

			// Refetches without a waiting screen, so the cache and OnStudentProfileUpdated reflect
			// the removed assignment.
			GetStudentProfile(student.UserId, false);
		});
	}

	public void ChangeStudentInstrument(Student student, Instrument instrument)
	{
		// There is no IsTeacher check here. HandleGetStudentProfileResult stops this wait and
		// stores the returned Student, just as a profile fetch would.
		GenericWaitingScreen.StartWaiting(_waitHandle, "Loading student's progression...");
		// The progression query is written into the path instead of being added through Arg.
		var request = new RestAPIRequest($"/student/{{uid}}/instrument?progression=prelinked",
			HTTPMethods.Post, useTrailingSlash: true);
		request.UrlArg("uid", student.UserId);
		request.Arg("instrument", instrument.ApiString());
		request.Execute<Student>(result => HandleGetStudentProfileResult(result));
	}

	public void AddStarsAssignment(Student student, int stars, string instructorNotes, Instrument instrument)
	{
		AddAssignment(student, request =>
		{
			request.Arg("kind", "collect_stars");
			request.Arg("stars", stars);
			request.Arg("instrument", instrument.ApiString());
		}, instructorNotes);
	}

	public void AddMissionAssignment(Student student, MasterMission mission, [CanBeNull] string instructorNotes = null)
	{
		AddAssignment(student, request =>
		{
			request.Arg("kind", "master_mission");
			request.Arg("mission_category", mission.Category);
			request.Arg("mission_id", mission.Id);
			// Mission assignments take the student's current instrument, whereas star assignments
			// receive the instrument explicitly.
			request.Arg("instrument", student.CurrentInstrument.ApiString());
		}, instructorNotes);
	}

	public void AddSongAssignment(Student student, string songId, int times, [CanBeNull] string instructorNotes = null)
	{
		AddAssignment(student, request =>
		{
			request.Arg("kind", "play_song");
			request.Arg("times", times);
			request.Arg("song_id", songId);
		}, instructorNotes);
	}

	private void AddAssignment(Student student, Action<RestAPIRequest> argsUpdater, string instructorNotes = null)
	{
		var request = new RestAPIRequest($"/student/{{uid}}/assignment", HTTPMethods.Post,
			useTrailingSlash: true);
		request.UrlArg("uid", student.UserId);
		// Kind-specific arguments are added first; the notes, if present, are appended afterwards.
		argsUpdater(request);
		if (!string.IsNullOrEmpty(instructorNotes))
		{
			// Notes longer than MaxCommentLength are cut, so 1500 characters become the first
			// 1000. Null or empty notes leave out the "notes" argument entirely.
			if (instructorNotes.Length > MaxCommentLength)
			{
				instructorNotes = instructorNotes.Substring(0, MaxCommentLength);
			}

			request.Arg("notes", instructorNotes);
		}

		request.Execute(result =>
		{
			if (!result.IsSuccess)
			{
				Debug.LogError($"Could not add assignment: {result}");
				return;
			}

			// update profile
			GetStudentProfile(student.UserId);
		});
	}

	public static void SearchForSongs(Student student, string query, Action<List<PerformedSong>> callback)
	{
		var request = new RestAPIRequest($"/student/{{uid}}/songs", HTTPMethods.Get,
			useTrailingSlash: true);
		request.UrlArg("uid", student.UserId);
		request.Arg("q", query);
		request.Arg("i", student.CurrentInstrument.ApiString());
		request.Arg("a", "true");
		request.Execute<SongSearchResults>(result =>
		{
			if (!result.IsSuccess)
			{
				Debug.LogError($"Could not search for student songs: {result}");
				return;
			}

			// The callback runs only on success. On failure the caller gets no call at all, only
			// the log entry.
			callback(result.Data.Songs);
		});
	}


	public static void SearchForUsernames([CanBeNull] string query, Action<List<string>> callback)
	{
		var request = new RestAPIRequest($"/usernames", HTTPMethods.Get, useTrailingSlash: true);
		request.Arg("q", query);
		request.Execute<UsernamesResult>(result =>
		{
			if (!result.IsSuccess)
			{
				Debug.LogError($"Could not search for usernames: {result}");
				return;
			}

			callback(result.Data.Usernames);
		});
	}

	public void InviteStudent(string username, Instrument instrument)
	{
		var request = new RestAPIRequest($"/teacher/{{tid}}/student", HTTPMethods.Post,
			useTrailingSlash: true);
		request.UrlArg("tid", TeacherId);
		request.Arg("invitee", username);
		request.Arg("instrument", instrument.ApiString());
		request.Execute(result =>
		{
			if (!result.IsSuccess)
			{
				// Failure is only logged. On success nothing else happens: the student list isn't
				// refetched.
				Debug.Log($"Could not invite student for {instrument}: {result.StringResponse}");
				return;
			}
		});
	}

	public static void RemoveStudent(Student profile)
	{
		var request = new RestAPIRequest($"/student/{{uid}}", HTTPMethods.Delete,
			useTrailingSlash: true);
		request.UrlArg("uid", profile.UserId);
		request.Execute(result =>
		{
			if (!result.IsSuccess)
			{
				Debug.Log($"Could not remove student {profile.Name}: {result.StringResponse}");
				return;
			}

			// The entry is dropped locally only after the server confirms. OnProfileUpdated is
			// raised here, not OnStudentsFetched.
			StudentProfiles.Remove(profile.UserId);
			if (OnProfileUpdated != null) OnProfileUpdated();
		});
	}

	public void RenameStudent(Student profile, string newName)
	{
		var request = new RestAPIRequest($"/student/{{uid}}/name", HTTPMethods.Post, useTrailingSlash: true);
		request.UrlArg("uid", profile.UserId);
		request.Arg("name", newName);
		request.Execute(result =>
		{
			if (!result.IsSuccess)
			{
				Debug.Log($"Could not rename student {profile.Name}: {result.StringResponse}");
				return;
			}

			GetStudentProfile(profile.UserId);
		});
	}

	/// <summary>
	/// The instruments offered for students.
	/// </summary>
	public static readonly Instrument[] AvailableInstruments =
	{
		Instrument.Drums, Instrument.Guitar, Instrument.Bass, Instrument.Voice
	};

	/// <summary>
	/// A single object is passed to every StartWaiting and StopWaiting call in this class, pairing
	/// them.
	/// </summary>
	private static object _waitHandle = new object();

	/// <summary>
	/// The cap applied to instructor notes in AddAssignment.
	/// </summary>
	public const int MaxCommentLength = 1000;

	[UsedImplicitly]
	public static StudentNotificationsManager notificationsManager;

	private static IDisposable _notificationsSubscriptor;

	private static bool IsNewsNotification(StudentNotification notification)
	{
		return notification.Type == StudentNotification.TypeString.News;
	}

	private void HandleNewsNotification(StudentNotification notification)
	{
		// The cache is emptied before the reload. If the user isn't a teacher, GetStudents returns
		// early and the cache stays empty.
		StudentProfiles.Clear();
		GetStudents();
	}
}
