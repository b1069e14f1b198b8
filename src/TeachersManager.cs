/*
 * Holds the signed-in user's teacher list from the API and reports changes through
 * TeachersUpdatedEvent and, as a notification dependency, through DependencyUpdatedEvent. A fetch
 * runs on every profile update, and through TryFetchTeachers only when a profile exists. Each
 * successful fetch replaces the list, sorts it by name and shifts the profile page's notification
 * count by the change in pending invitations. Accepting, refusing or revoking sends an API request
 * and, on success, either reloads the profile or fetches the list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class TeachersManager : SingletonBehaviour<TeachersManager>, INotificationDependency
{
	public class TeacherResponse
	{
		public List<TeacherInfo> Teachers { get; set; }
	}

	/// <summary>
	/// Pending total from the last successful fetch, so that only the difference is applied to the
	/// notification count.
	/// </summary>
	private int lastPendingInvitationsCount;

	public List<TeacherInfo> Teachers { get; private set; }

	/// <summary>
	/// Also true while the list has never been fetched.
	/// </summary>
	public bool NoTeachers
	{
		get
		{
			if (Teachers != null)
			{
				return Teachers.Count == 0;
			}
			return true;
		}
	}

	public int PendingInvitations
	{
		get
		{
			if (Teachers != null)
			{
				// Sums the sizes of the teachers' Pending collections, skipping null ones;
				// teachers with 2, null and 1 pending give 3.
				return Teachers.Where((TeacherInfo teacher) => teacher.Pending != null).Sum((TeacherInfo teacher) => teacher.Pending.Count);
			}
			return 0;
		}
	}

	public event Action TeachersUpdatedEvent;

	public event Action<NotificationStore.NotificationCategory, NotificationStore.FetchResult> DependencyUpdatedEvent;

	private void Awake()
	{
		RegisterSingleton();
		// Subscribed here and removed in OnDestroy, so each profile update triggers a fetch while
		// this object exists.
		ProfileManager.OnProfileUpdated += ProfileManager_OnProfileUpdated;
	}

	private void OnDestroy()
	{
		ProfileManager.OnProfileUpdated -= ProfileManager_OnProfileUpdated;
		UnregisterSingleton();
	}

	public void AcceptInvite(string code)
	{
		ApiRequest request = new ApiRequest("/invite/" + code, BestHTTP.HTTPMethods.Get, null, true);
		request.Execute(OnAcceptInvitationFinished);
	}

	public void RefuseInvite(string code)
	{
		ApiRequest request = new ApiRequest("/invite/" + code, BestHTTP.HTTPMethods.Delete, null, true);
		request.Execute(OnRefuseInvitationFinished);
	}

	public void RevokeTeacher(TeacherInfo teacher)
	{
		ApiRequest request = new ApiRequest("/teacher/" + teacher.TeacherId, BestHTTP.HTTPMethods.Delete, null, true);
		request.Execute(OnRevokeTeacherFinished);
	}

	public bool IsPending(string code)
	{
		// True when any teacher's Pending values contain the code; false while the list is null.
		return (Teachers?.Where((TeacherInfo teacher) => teacher.Pending != null)?.Any((TeacherInfo teacher) => teacher.Pending.ContainsValue(code))).GetValueOrDefault();
	}

	public bool Exists(string teacherId)
	{
		return (Teachers?.Exists((TeacherInfo teacher) => teacher.TeacherId == teacherId)).GetValueOrDefault();
	}

	public bool TeacherHasInstrument(string teacherId, Instrument instrument)
	{
		if (Teachers != null)
		{
			// A teacher without an Instruments list is never matched, so the result for that
			// teacher is false.
			TeacherInfo teacher = Teachers.FirstOrDefault((TeacherInfo t) => t.TeacherId == teacherId && t.Instruments != null);
			if (teacher != null)
			{
				return teacher.Instruments.Contains(instrument);
			}
		}
		return false;
	}

	public void TryFetchTeachers()
	{
		// Without a profile, no request is sent and no event fires.
		if (!SingletonBehaviour<ProfileManager>.Instance.HasProfile())
		{
			return;
		}
		FetchTeachers();
	}

	private void FetchTeachers()
	{
		ApiRequest request = new ApiRequest("/teachers", BestHTTP.HTTPMethods.Get, null, false);
		request.Execute<TeacherResponse>(OnFetchTeachersFinished);
	}

	private void OnFetchTeachersFinished(ApiResponse<TeacherResponse> result)
	{
		if (!result.IsSuccess)
		{
			Debug.LogWarning("Could not fetch teachers! " + result);
			// A failed fetch keeps the previous list and count and fires only the dependency
			// event, with Failure.
			OnDependencyUpdate(NotificationStore.FetchResult.Failure);
			return;
		}
		Teachers = result.Data.Teachers;
		Teachers.Sort((TeacherInfo teacher, TeacherInfo otherTeacher) => teacher.Name.CompareTo(otherTeacher.Name));
		int pendingInvitations = PendingInvitations;
		// Applies only the change since the last fetch: going from 2 to 3 pending adds 1, and
		// going from 3 to 0 subtracts 3.
		TopMenuPage<ProfileSettingsMenuPage>.NotificationHandler.NotificationCount += pendingInvitations - lastPendingInvitationsCount;
		lastPendingInvitationsCount = pendingInvitations;
		OnDependencyUpdate(NotificationStore.FetchResult.Success);
		OnTeachersChanged();
	}

	private void ProfileManager_OnProfileUpdated(Profile profile)
	{
		FetchTeachers();
	}

	private void OnAcceptInvitationFinished(ApiResponse result)
	{
		if (!result.IsSuccess)
		{
			Debug.LogWarning("Could not accept teacher invitation! " + result);
			return;
		}
		Debug.Log("Successfully accepted teacher invitation");
		UpdateStudentStatus();
		// The subscription only triggers the push prompt for teacher notices; its result is ignored.
		PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.EduNotifications, PushPermissionSource.TeacherInvite, false).Subscribe(delegate
		{
		});
	}

	private void OnRefuseInvitationFinished(ApiResponse result)
	{
		if (!result.IsSuccess)
		{
			Debug.LogWarning("Could not refuse teacher invitation! " + result);
			return;
		}
		Debug.Log("Successfully refused teacher invitation");
		UpdateStudentStatus();
	}

	private void OnRevokeTeacherFinished(ApiResponse result)
	{
		if (!result.IsSuccess)
		{
			Debug.LogWarning("Could not revoke teacher! " + result);
			return;
		}
		Debug.Log("Successfully revoked teacher");
		UpdateStudentStatus();
	}

	/// <summary>
	/// With at most one teacher listed, the profile is reloaded instead of the teacher list being
	/// fetched again.
	/// </summary>
	private void UpdateStudentStatus()
	{
		if (Teachers.Count <= 1)
		{
			SingletonBehaviour<ProfileManager>.Instance.ReloadProfile();
		}
		else
		{
			FetchTeachers();
		}
	}

	public void OnDependencyUpdate(NotificationStore.FetchResult newState)
	{
		if (this.DependencyUpdatedEvent != null)
		{
			this.DependencyUpdatedEvent(NotificationStore.NotificationCategory.Teachers, newState);
		}
	}

	private void OnTeachersChanged()
	{
		if (this.TeachersUpdatedEvent != null)
		{
			this.TeachersUpdatedEvent();
		}
	}
}
