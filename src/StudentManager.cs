/*
 * Keeps a teacher's cache of student profiles in sync with a REST backend and reports changes
 * through static events. Init must run after notificationsManager is assigned, because it
 * subscribes to that manager's News notifications and creates the StudentProfiles dictionary;
 * Deinit removes the profile hook and disposes the subscription. FetchStudents replaces the whole
 * cache, GetStudentProfile and SetCurrentInstrument replace one entry, and the assignment, delete
 * and rename calls refetch the affected student after a successful response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UniRx;
using UnityEngine;

public static class StudentManager {
	/// <summary>
	/// One shared scope key for every waiting screen, so whichever response arrives first stops it,
	/// even if a different request started it.
	/// </summary>
	private static object waitScope = new object();
	public static event Action OnProfileUpdated;
	public static event Action OnStudentsFetched;
	public static event Action<Student> OnStudentProfileUpdated;

	public static NotificationsManager notificationsManager;
	private static IDisposable notificationsSubscription;

	public static Dictionary<string, Student> StudentProfiles { get; private set; }

	/// <summary>
	/// StudentProfiles is null until this runs, so any call that reads or writes the cache before
	/// Init would fail.
	/// </summary>
	public static void Init() {
		ProfileManager.OnProfileUpdated += OnCurrentProfileUpdated;
		// Only News notifications trigger a reload; other notification types are filtered out.
		notificationsSubscription = notificationsManager.IncomingNotifications.Where(_ => _.Type == Notification.NotificationType.News).Subscribe(OnReceivedInviteNotification);
		StudentProfiles = new Dictionary<string, Student>();
	}

	public static void Deinit() {
		ProfileManager.OnProfileUpdated -= OnCurrentProfileUpdated;
		Disposable.SafeDispose(ref notificationsSubscription);
	}

	public static string TeacherId { get { return ProfileManager.Instance.Current.TeacherId; } }
	public static TeacherProfile Profile { get { return ProfileManager.Instance.Current.TeacherProfile; } }
	/// <summary>
	/// FetchStudents and GetStudentProfile return silently unless the current profile has a teacher
	/// profile with the "invite_students" entitlement.
	/// </summary>
	public static bool IsTeacher { get { return Profile != null && Profile.Entitlements.Contains("invite_students"); } }

	/// <summary>
	/// Clears the cache so entries from the previous profile do not linger, but does not refetch;
	/// listeners of OnProfileUpdated must call FetchStudents themselves.
	/// </summary>
	private static void OnCurrentProfileUpdated(Profile profile) {
		StudentProfiles.Clear();
		if (OnProfileUpdated != null) OnProfileUpdated();
	}

	private static void OnReceivedInviteNotification(Notification notification) {
		StudentProfiles.Clear();
		FetchStudents(false);
	}

	/// <summary>
	/// isManual only controls the waiting screen; the request is the same either way.
	/// </summary>
	public static void FetchStudents(bool isManual = false) {
		if (!IsTeacher) return;

		if (isManual) GenericWaitingScreen.StartWaiting(waitScope, "Fetching students...");
		var req = new RestRequest("/teacher/" + TeacherId + "/students") {
			Method = HTTPMethods.Get,
			IncludesToken = true
		};
		req.AddQuery("s", "true");
		req.Execute<StudentProfiles>(OnStudentsReceived);
	}

	/// <summary>
	/// On failure the cache keeps its old contents. On success it is rebuilt from scratch, and if
	/// two students share a UserId the later one wins.
	/// </summary>
	private static void OnStudentsReceived(Result<StudentProfiles> result) {
		GenericWaitingScreen.StopWaiting(waitScope);
		if (!result.IsSuccess) {
			Debug.LogError("Couldn't fetch students: " + result);
			return;
		}
		StudentProfiles.Clear();
		foreach (var profile in result.Data.Students) StudentProfiles[profile.UserId] = profile;
		if (OnStudentsFetched != null) OnStudentsFetched();
	}

	/// <summary>
	/// The callback fires before the success check, so it also runs for failed requests and
	/// receives whatever Data the failed result holds.
	/// </summary>
	public static void GetStudentProfile(string studentId, bool isManual = false, Action<Student> callback = null) {
		if (!IsTeacher) return;

		if (isManual) GenericWaitingScreen.StartWaiting(waitScope, "Loading student's progression...");
		var req = new RestRequest("/student/" + studentId) {
			Method = HTTPMethods.Get,
			IncludesToken = true
		};
		req.AddQuery("progression", "prelinked");
		req.Execute<Student>(result => OnStudentProfileReceived(result, callback));
	}

	private static void OnStudentProfileReceived(Result<Student> result, Action<Student> callback = null) {
		GenericWaitingScreen.StopWaiting(waitScope);
		if (callback != null) callback(result.Data);
		if (!result.IsSuccess) {
			Debug.LogError("Couldn't fetch student profile: " + result);
			return;
		}
		var profile = result.Data;
		StudentProfiles[profile.UserId] = profile;
		if (OnStudentProfileUpdated != null) OnStudentProfileUpdated(profile);
	}

	/// <summary>
	/// Four instruments, in the order listed here.
	/// </summary>
	public static readonly Instrument[] AvailableInstruments = new[] { Instrument.Guitar, Instrument.Ukulele, Instrument.Bass, Instrument.Sax };

	/// <summary>
	/// Always shows the waiting screen, which OnStudentProfileReceived closes. The response is a
	/// full Student, so it replaces the cached entry and raises OnStudentProfileUpdated.
	/// </summary>
	public static void SetCurrentInstrument(Student student, Instrument instrument) {
		GenericWaitingScreen.StartWaiting(waitScope, "Loading student's progression...");
		var req = new RestRequest("/student/{uid}/instrument?progression=prelinked") {
			Method = HTTPMethods.Post,
			IncludesToken = true
		};
		req.AddUrlParam("uid", student.UserId);
		req.AddQuery("instrument", instrument.ApiString());
		req.Execute<Student>(result => OnStudentProfileReceived(result));
	}

	/// <summary>
	/// The three assignment methods differ only in the kind-specific query parameters their
	/// delegate adds to the request that AddAssignment builds.
	/// </summary>
	public static void AwardStars(Student student, int numStars, string comment, Instrument instrument)
		=> AddAssignment(student, req => {
			req.AddQuery("kind", "collect_stars");
			req.AddQuery("stars", numStars);
			req.AddQuery("instrument", instrument.ApiString());
		}, comment);
	public static void AssignMasterMission(Student student, MissionResult mission, string comment = null)
		=> AddAssignment(student, req => {
			req.AddQuery("kind", "master_mission");
			req.AddQuery("mission_category", mission.Category);
			req.AddQuery("mission_id", mission.Id);
			// Takes the instrument from the student's current one, whereas AwardStars takes it as
			// a parameter.
			req.AddQuery("instrument", student.CurrentInstrument.ApiString());
		}, comment);
	public static void AssignSong(Student student, string songId, int playCount, string comment = null)
		=> AddAssignment(student, req => {
			req.AddQuery("kind", "play_song");
			req.AddQuery("times", playCount);
			req.AddQuery("song_id", songId);
		}, comment);

	private static void AddAssignment(Student student, Action<RestRequest> addAssignmentType, string comment = null) {
		var req = new RestRequest("/student/{uid}/assignment") {
			Method = HTTPMethods.Post,
			IncludesToken = true
		};
		req.AddUrlParam("uid", student.UserId);
		addAssignmentType(req);
		if (!string.IsNullOrEmpty(comment)) {
			// A null or empty comment sends no notes parameter. A 1200-character comment is cut to
			// its first 1000 characters (MaxCommentLength) before it is sent.
			if (comment.Length > MaxCommentLength) comment = comment.Substring(0, MaxCommentLength);
			req.AddQuery("notes", comment);
		}
		req.Execute(result => {
			if (!result.IsSuccess) {
				Debug.LogError("Could not add assignment: " + result);
				return;
			}

			// Refetches without a waiting screen, so the cache and OnStudentProfileUpdated reflect
			// the new assignment.
			GetStudentProfile(student.UserId);
		});
	}

	/// <summary>
	/// Removal is a POST with remove=true rather than a DELETE request, and a failure is only
	/// logged as a normal log message.
	/// </summary>
	public static void DeleteAssignment(Student student, string assignmentId) {
		var req = new RestRequest("/student/{uid}/assignments/{assignment_id}") {
			Method = HTTPMethods.Post,
			IncludesToken = true
		};
		req.AddUrlParam("uid", student.UserId);
		req.AddUrlParam("assignment_id", assignmentId);
		req.AddQuery("remove", true);
		req.Execute(res => {
			if (!res.IsSuccess) {
				Debug.Log("Couldn't delete assignment: " + res);
				return;
			}

			GetStudentProfile(student.UserId);
		});
	}

	/// <summary>
	/// The callback runs only on success; after a failure it is never invoked.
	/// </summary>
	public static void SearchSongsForStudent(Student student, string query, Action<List<Song>> callback) {
		var req = new RestRequest("/student/{uid}/songs") {
			Method = HTTPMethods.Get,
			IncludesToken = true
		};
		req.AddUrlParam("uid", student.UserId);
		req.AddQuery("q", query);
		req.AddQuery("i", student.CurrentInstrument.ApiString());
		req.AddQuery("a", "true");
		req.Execute<BasicFeedResult>(result => {
			if (!result.IsSuccess) {
				Debug.LogError("Could not search for student songs: " + result);
				return;
			}

			callback(result.Data.Songs);
		});
	}

	public static void SearchUsernames(string query, Action<List<string>> callback) {
		var req = new RestRequest("/usernames") {
			Method = HTTPMethods.Get,
			IncludesToken = true
		};
		req.AddQuery("q", query);
		req.Execute<UsernameSearchResult>(result => {
			if (!result.IsSuccess) {
				Debug.LogError("Could not search for usernames: " + result);
				return;
			}

			callback(result.Data.Usernames);
		});
	}

	/// <summary>
	/// A successful invite changes nothing locally; a failure is logged with the raw response text.
	/// </summary>
	public static void InviteStudent(string invitee, Instrument instrument) {
		var req = new RestRequest("/teacher/{tid}/student") {
			Method = HTTPMethods.Post,
			IncludesToken = true
		};
		req.AddUrlParam("tid", TeacherId);
		req.AddQuery("invitee", invitee);
		req.AddQuery("instrument", instrument.ApiString());
		req.Execute(result => {
			if (!result.IsSuccess) {
				Debug.Log("Could not invite student for " + instrument + ": " + result.StringResponse);
				return;
			}
		});
	}

	/// <summary>
	/// On success the student is dropped from the cache and OnProfileUpdated is raised, not
	/// OnStudentsFetched.
	/// </summary>
	public static void RemoveStudent(Student student) {
		var req = new RestRequest("/student/{uid}") {
			Method = HTTPMethods.Delete,
			IncludesToken = true
		};
		req.AddUrlParam("uid", student.UserId);
		req.Execute(result => {
			if (!result.IsSuccess) {
				Debug.Log("Could not remove student " + student.Name + ": " + result.StringResponse);
				return;
			}

			StudentProfiles.Remove(student.UserId);
			if (OnProfileUpdated != null) OnProfileUpdated();
		});
	}

	/// <summary>
	/// On success the renamed student is refetched, which replaces the cached entry.
	/// </summary>
	public static void RenameStudent(Student student, string newName) {
		var req = new RestRequest("/student/{uid}/name") {
			Method = HTTPMethods.Post,
			IncludesToken = true
		};
		req.AddUrlParam("uid", student.UserId);
		req.AddQuery("name", newName);
		req.Execute(result => {
			if (!result.IsSuccess) {
				Debug.Log("Could not rename student " + student.Name + ": " + result.StringResponse);
				return;
			}

			GetStudentProfile(student.UserId);
		});
	}

	/// <summary>
	/// The maximum number of characters AddAssignment sends as notes; longer comments are
	/// truncated.
	/// </summary>
	public const int MaxCommentLength = 1000;
}
