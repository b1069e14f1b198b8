/*
 * Keeps the current profile's teacher list, fetched from "/teachers" and sorted by name, and
 * reports changes through two events. Constructing the manager sets the static Instance and
 * subscribes to profile updates, which refetch the list; Dispose undoes both. Accepting or
 * refusing an invitation and revoking a teacher each send one request; on success, either the
 * teacher list or the whole profile is reloaded. Each successful fetch adjusts the profile page's
 * notification badge by the change in pending invitations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

public class TeacherManager : INotificationDependency, IDisposable
{
	public class TeachersResponse
	{
		public List<TeacherInfo> Teachers { get; set; }
	}

	private int lastPendingInvitations;

	private static TeacherManager instance;

	public event Action TeachersUpdatedEvent;

	public event Action<NotificationStore.NotificationCategory, NotificationStore.FetchResult> DependencyUpdatedEvent;

	public List<TeacherInfo> Teachers { get; private set; }

	public bool NoTeachers
	{
		get
		{
			return Teachers == null || Teachers.Count == 0;
		}
	}

	public int PendingInvitations
	{
		get
		{
			// Sums the entry counts of each teacher's Pending map and skips null maps. It returns
			// 0 when the list is null. For example, maps of sizes 2 and 1 plus one null map give
			// 3.
			return Teachers?.Where(HasPending).Sum(PendingCount) ?? 0;
		}
	}

	public static TeacherManager Instance => instance;

	public TeacherManager()
	{
		instance = this;
		ProfileManager.OnProfileUpdated += OnProfileUpdated;
	}

	public void Dispose()
	{
		ProfileManager.OnProfileUpdated -= OnProfileUpdated;
		instance = null;
	}

	public void AcceptInvitation(string invitationId)
	{
		// Accepting uses GET on the invite path, while refusing uses DELETE on the same path.
		ApiRequest request = new ApiRequest("/invite/" + invitationId, HTTPMethods.Get);
		request.Execute(OnInvitationAccepted);
	}

	public void RefuseInvitation(string invitationId)
	{
		ApiRequest request = new ApiRequest("/invite/" + invitationId, HTTPMethods.Delete);
		request.Execute(OnInvitationRefused);
	}

	public void RevokeTeacher(TeacherInfo teacher)
	{
		ApiRequest request = new ApiRequest("/teacher/" + teacher.TeacherId, HTTPMethods.Delete);
		request.Execute(OnTeacherRevoked);
	}

	public bool HasPendingInvitation(string invitationId)
	{
		return Teachers?.Where(HasAnyPending).Any((TeacherInfo teacher) => teacher.Pending.ContainsValue(invitationId)) ?? false;
	}

	public bool HasTeacher(string teacherId)
	{
		return Teachers?.Exists((TeacherInfo teacher) => teacher.TeacherId == teacherId) ?? false;
	}

	public bool HasTeacherForInstrument(string teacherId, Instrument instrument)
	{
		if (Teachers == null)
		{
			return false;
		}
		// Only the first teacher with this id and a non-null Instruments list is checked. A match
		// with a null list is skipped over, not counted as false.
		TeacherInfo found = Teachers.FirstOrDefault((TeacherInfo teacher) => teacher.TeacherId == teacherId && teacher.Instruments != null);
		return found != null && found.Instruments.Contains(instrument);
	}

	public void Refresh()
	{
		// Without a loaded profile nothing is fetched. Profile-update events fetch without this
		// check.
		if (!SingletonBehaviour<ProfileManager>.Instance.HasProfile())
		{
			return;
		}
		FetchTeachers();
	}

	private void FetchTeachers()
	{
		ApiRequest request = new ApiRequest("/teachers", HTTPMethods.Get, null, false);
		request.Execute<TeachersResponse>(OnTeachersFetched);
	}

	private void OnTeachersFetched(ApiResponse<TeachersResponse> response)
	{
		if (response.IsSuccess)
		{
			Teachers = response.Data.Teachers;
			Teachers.Sort(CompareByName);
			int pendingInvitations = PendingInvitations;
			// Adds only the difference from the last fetch, so other contributors to the badge
			// count are left alone. For example, going from 3 pending to 1 adds -2.
			TopMenuPage<ProfileSettingsMenuPage>.NotificationHandler.NotificationCount += pendingInvitations - lastPendingInvitations;
			lastPendingInvitations = pendingInvitations;
			OnDependencyUpdate(NotificationStore.FetchResult.Success);
			OnTeachersUpdated();
		}
		else
		{
			Debug.LogWarning("Could not fetch teachers! " + response);
			OnDependencyUpdate(NotificationStore.FetchResult.Failure);
		}
	}

	private void OnProfileUpdated(Profile profile)
	{
		FetchTeachers();
	}

	private void OnInvitationAccepted(ApiResponse response)
	{
		if (response.IsSuccess)
		{
			Debug.Log("Successfully accepted teacher invitation");
			ReloadAfterChange();
			// Subscribes with an empty handler, so the bool the push-prompt observable returns is
			// discarded.
			UniRx.ObservableExtensions.Subscribe<bool>(PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.EduNotifications, PushPermissionSource.TeacherInvite, false), IgnoreResult);
		}
		else
		{
			Debug.LogWarning("Could not accept teacher invitation! " + response);
		}
	}

	private void OnInvitationRefused(ApiResponse response)
	{
		if (response.IsSuccess)
		{
			Debug.Log("Successfully refused teacher invitation");
			ReloadAfterChange();
		}
		else
		{
			Debug.LogWarning("Could not refuse teacher invitation! " + response);
		}
	}

	private void OnTeacherRevoked(ApiResponse response)
	{
		if (response.IsSuccess)
		{
			Debug.Log("Successfully revoked teacher");
			ReloadAfterChange();
		}
		else
		{
			Debug.LogWarning("Could not revoke teacher! " + response);
		}
	}

	private void ReloadAfterChange()
	{
		// With more than one teacher the list is refetched. With one or none, the whole profile is
		// reloaded.
		if (Teachers.Count > 1)
		{
			FetchTeachers();
		}
		else
		{
			SingletonBehaviour<ProfileManager>.Instance.ReloadProfile();
		}
	}

	public void OnDependencyUpdate(NotificationStore.FetchResult status)
	{
		if (DependencyUpdatedEvent != null)
		{
			DependencyUpdatedEvent(NotificationStore.NotificationCategory.Teachers, status);
		}
	}

	private void OnTeachersUpdated()
	{
		if (TeachersUpdatedEvent != null)
		{
			TeachersUpdatedEvent();
		}
	}

	private static bool HasPending(TeacherInfo teacher)
	{
		return teacher.Pending != null;
	}

	private static int PendingCount(TeacherInfo teacher)
	{
		return teacher.Pending.Count;
	}

	private static bool HasAnyPending(TeacherInfo teacher)
	{
		return teacher.Pending != null;
	}

	private static int CompareByName(TeacherInfo first, TeacherInfo second)
	{
		return first.Name.CompareTo(second.Name);
	}

	private static void IgnoreResult(bool result)
	{
	}
}
