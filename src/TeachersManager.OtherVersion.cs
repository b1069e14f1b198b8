/*
 * Keeps the user's teacher list fetched from "/teachers" and the pending invitation count added to
 * the profile settings notification badge. The constructor publishes the instance as Instance and
 * subscribes to profile updates, each of which triggers a fetch; Dispose undoes both. Accept,
 * refuse and revoke send requests whose success handlers reload the data: the profile is reloaded
 * when at most one teacher is known, and otherwise the list is fetched again. A successful fetch
 * sorts the list by name, adjusts the badge by the change in pending count, then raises
 * DependencyUpdatedEvent and TeachersUpdatedEvent. A failed fetch raises only
 * DependencyUpdatedEvent, with Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class TeachersManager : INotificationDependency, IDisposable
{
    public event Action TeachersUpdatedEvent;
    public event Action<NotificationStore.NotificationCategory, NotificationStore.FetchResult> DependencyUpdatedEvent;

    /// <summary>
    /// Null until the first successful fetch, then replaced wholesale by each response.
    /// </summary>
    public List<TeacherInfo> Teachers { get; private set; }

    /// <summary>
    /// Pending invitation count already added to the notification badge
    /// </summary>
    private int notifiedPendingInvitations = 0;

    public bool NoTeachers => Teachers == null || Teachers.Count == 0;

    /// <summary>
    /// Sums the Pending entries of teachers whose Pending is non-null, or 0 when Teachers is null.
    /// For example, teachers with 2, null and 1 entries give 3.
    /// </summary>
    public int PendingInvitations => Teachers?.Where(HasPending).Sum(PendingCount) ?? 0;

    /// <summary>
    /// Refers to the most recently constructed manager; Dispose sets it to null.
    /// </summary>
    public static TeachersManager Instance => instance;
    private static TeachersManager instance;

    public TeachersManager()
    {
        instance = this;
        ProfileManager.OnProfileUpdated += HandleProfileUpdated;
    }

    public void Dispose()
    {
        ProfileManager.OnProfileUpdated -= HandleProfileUpdated;
        instance = null;
    }

    /// <summary>
    /// Accepting sends GET to the invitation path, while refusing sends DELETE to the same path.
    /// </summary>
    public void AcceptInvitation(string invitationId)
    {
        ApiRequest request = new ApiRequest("/invite/" + invitationId, BestHTTP.HTTPMethods.Get, null, true);
        request.Execute(OnInvitationAccepted);
    }

    public void RefuseInvitation(string invitationId)
    {
        ApiRequest request = new ApiRequest("/invite/" + invitationId, BestHTTP.HTTPMethods.Delete, null, true);
        request.Execute(OnInvitationRefused);
    }

    public void RevokeTeacher(TeacherInfo teacher)
    {
        ApiRequest request = new ApiRequest("/teacher/" + teacher.TeacherId, BestHTTP.HTTPMethods.Delete, null, true);
        request.Execute(OnTeacherRevoked);
    }

    public bool HasPendingInvitation(string invitationId)
    {
        // Invitation ids are matched against the values of each Pending collection, not its keys.
        return Teachers != null && Teachers.Where(IsPending).Any(teacher => teacher.Pending.ContainsValue(invitationId));
    }

    public bool TeacherHasInstrument(string teacherId, Instrument instrument)
    {
        if (Teachers == null)
        {
            return false;
        }

        // Only the first teacher with this id and non-null Instruments is checked. A teacher with
        // this id but no instruments yields false.
        var findTeacher = Teachers.FirstOrDefault(teacher => teacher.TeacherId == teacherId && teacher.Instruments != null);
        return findTeacher != null && findTeacher.Instruments.Contains(instrument);
    }

    public void Refresh()
    {
        // Refresh fetches nothing without a profile, whereas profile updates fetch
        // unconditionally.
        if (!SingletonBehaviour<ProfileManager>.Instance.HasProfile())
        {
            return;
        }

        FetchTeachers();
    }

    private void FetchTeachers()
    {
        ApiRequest request = new ApiRequest("/teachers", BestHTTP.HTTPMethods.Get, null, false);
        request.Execute<TeachersResponse>(OnTeachersFetched);
    }

    public class TeachersResponse
    {
        public List<TeacherInfo> Teachers { get; set; }
    }

    private void OnTeachersFetched(ApiResponse<TeachersResponse> response)
    {
        if (!response.IsSuccess)
        {
            UnityEngine.Debug.LogWarning("Could not fetch teachers! " + response);
            OnDependencyUpdate(NotificationStore.FetchResult.Failure);
            return;
        }

        Teachers = response.Data.Teachers;

        Teachers.Sort(CompareByName);

        // The badge receives only the change since the last fetch. If 2 were notified and 5 are
        // pending now, it adds 3; if 1 is pending, it subtracts 1. Storing the new count
        // afterwards stops repeated fetches from counting twice.
        int pendingInvitations = PendingInvitations;

        TopMenuPage<ProfileSettingsMenuPage>.NotificationHandler.NotificationCount += pendingInvitations - notifiedPendingInvitations;

        notifiedPendingInvitations = pendingInvitations;

        OnDependencyUpdate(NotificationStore.FetchResult.Success);

        NotifyTeachersUpdated();
    }

    private void HandleProfileUpdated(Profile profile)
    {
        FetchTeachers();
    }

    private void OnInvitationAccepted(ApiResponse response)
    {
        if (!response.IsSuccess)
        {
            UnityEngine.Debug.LogWarning("Could not accept teacher invitation! " + response);
            return;
        }

        UnityEngine.Debug.Log("Successfully accepted teacher invitation");
        ReloadTeachers();

        // A successful acceptance also asks for push notification permission, and the answer is
        // discarded.
        PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.EduNotifications, PushPermissionSource.TeacherInvite, false).Subscribe(IgnoreNotificationResult);
    }

    private void OnInvitationRefused(ApiResponse response)
    {
        if (!response.IsSuccess)
        {
            UnityEngine.Debug.LogWarning("Could not refuse teacher invitation! " + response);
            return;
        }

        UnityEngine.Debug.Log("Successfully refused teacher invitation");
        ReloadTeachers();
    }

    private void OnTeacherRevoked(ApiResponse response)
    {
        if (!response.IsSuccess)
        {
            UnityEngine.Debug.LogWarning("Could not revoke teacher! " + response);
            return;
        }

        UnityEngine.Debug.Log("Successfully revoked teacher");
        ReloadTeachers();
    }

    private void ReloadTeachers()
    {
        // Throws if no fetch has succeeded yet, since Teachers is then null.
        if (Teachers.Count <= 1)
        {
            SingletonBehaviour<ProfileManager>.Instance.ReloadProfile(null);
        }
        else
        {
            FetchTeachers();
        }
    }

    /// <summary>
    /// Public, so callers can report a fetch result under the Teachers category themselves.
    /// </summary>
    public void OnDependencyUpdate(NotificationStore.FetchResult status)
    {
        DependencyUpdatedEvent?.Invoke(NotificationStore.NotificationCategory.Teachers, status);
    }

    private void NotifyTeachersUpdated()
    {
        TeachersUpdatedEvent?.Invoke();
    }

    private static bool HasPending(TeacherInfo teacher)
    {
        return teacher.Pending != null;
    }

    /// <summary>
    /// Reached only through the HasPending filter, so Pending is non-null here.
    /// </summary>
    private static int PendingCount(TeacherInfo teacher)
    {
        return teacher.Pending.Count;
    }

    private static bool IsPending(TeacherInfo teacher)
    {
        return teacher.Pending != null;
    }

    private static int CompareByName(TeacherInfo first, TeacherInfo second)
    {
        // string.CompareTo compares culture-sensitively, so the order depends on the current
        // culture.
        return first.Name.CompareTo(second.Name);
    }

    /// <summary>
    /// Subscribe needs an onNext action, and this one ignores the prompt result.
    /// </summary>
    private static void IgnoreNotificationResult(bool result)
    {
    }
}
