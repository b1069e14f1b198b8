/*
 * Gathers notifications from two sources, a REST fetch of /notifications and the live websocket,
 * and routes each one by type. News and silent items that carry teacher-invitation or assignment
 * data are parked per category until that category's data has been fetched. Unread profile-update
 * items patch the local profile and are marked read, and announcements go to AnnouncementHandler.
 * A Dependency record per category tracks readiness: a failed fetch retries after 60 seconds, and
 * once every category succeeds the manager turns Ready and raises NotificationsReady. The manager
 * also keeps read state for news and the user's enabled topics, sending changes to the server.
 */
#pragma warning disable 169

using BestHTTP;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
#pragma warning restore 169

public class NotificationsManager : System.IDisposable
{
	public const string WeeklyChallengeTopic = "wc";
	public const string SocialTopic = "social";
	public const string ContentTopic = "content";
	public const string FreePlaytimeReminderTopic = "lesson_reminder";
	public const string StudentActivityTopic = "student_activity";
	public const string StudentAssignmentsTopic = "student_assignments";

	/// <summary>
	/// Wait before a category whose fetch reported Failure is asked again.
	/// </summary>
	private const float DependencyRetryDelaySeconds = 60f;

	private NotificationWebSocket notificationWebSocket;
	/// <summary>
	/// Creation time of the newest routed notification. It starts at construction time, so fetched
	/// items older than that are stored but never routed.
	/// </summary>
	private DateTime? mostRecentNotificationCreated;
	private TeachersManager teacherDependency;
	private AssignmentsManager assignmentDependency;
	private State currentState;
	private Subject<Notification> incomingNotificationsSubject;
	private IDisposable pauseSubscription;
	private IDisposable websocketSubscription;

	/// <summary>
	/// Holds one entry per NotificationCategory value, filled in Initialize, and every lookup
	/// indexes it directly.
	/// </summary>
	private Dictionary<NotificationStore.NotificationCategory, Dependency> dependencies = new Dictionary<NotificationStore.NotificationCategory, Dependency>();
	private List<Notification> notifications = new List<Notification>();

	public event Action NotificationsReady;

	public event Action UnreadNewsCountChanged;

	public UniRx.IObservable<Notification> IncomingNotifications { get; private set; }

	/// <summary>
	/// A new list is built on each access, but its items are the stored objects, so setting Read on
	/// them changes the stored ones.
	/// </summary>
	public List<Notification> News => notifications.Where(notification => notification.Type == Notification.NotificationType.News).ToList();

	public BindableInt NotificationHandler = new BindableInt();

	private bool AllDependenciesReady => dependencies.All(dependency => dependency.Value.CurrentState == Dependency.State.Ready);

	public int UnreadNewsCount => News.Count(n => n.Read == null);

	public State CurrentState => currentState;

	public NotificationsManager(NotificationWebSocket NotificationWebSocket, TeachersManager TeacherDependency, AssignmentsManager AssignmentDependency)
	{
		this.notificationWebSocket = NotificationWebSocket;
		this.teacherDependency = TeacherDependency;
		this.assignmentDependency = AssignmentDependency;

		// Hands this instance to static fields on other classes; a later instance overwrites them.
		NativeNotificationBridge.notificationsManager = this;
		TermsOfServiceMenuPage.notificationsManager = this;
		WeeklyChallengePage.notificationsManager = this;
		EditorUICanvas.notificationsManager = this;
		StudentManager.notificationsManager = this;

		Initialize();
		// The teacher's student list, refetched on the invitation notices this manager receives.
		StudentManager.Init();
	}

	private void Initialize()
	{
		foreach (NotificationStore.NotificationCategory dependencyId in Enum.GetValues(typeof(NotificationStore.NotificationCategory)))
		{
			dependencies.Add(dependencyId, new Dependency());
		}

		ProfileManager.OnProfileLoadedFirstTime += OnProfileLoadedFirstTime;
		notificationWebSocket.OnNewNotification += OnNewNotificationRecieved;

		incomingNotificationsSubject = new Subject<Notification>();
		// FromEvent hooks a handler onto the websocket event when subscribed. Because it is
		// subscribed here, each websocket notification reaches both OnNewNotificationRecieved and
		// the subject.
		websocketSubscription = Observable.FromEvent<Notification>(ListenToWebsocket, StopListeningToWebsocket).Subscribe(incomingNotificationsSubject);
		IncomingNotifications = incomingNotificationsSubject.AsObservable();

		teacherDependency.DependencyUpdatedEvent += OnDependencyUpdated;
		assignmentDependency.DependencyUpdatedEvent += OnDependencyUpdated;

		mostRecentNotificationCreated = DateTime.UtcNow;
		pauseSubscription = Observable.EveryApplicationPause().Subscribe(OnApplicationPause);
	}

	public void Dispose()
	{
		dependencies = new Dictionary<NotificationStore.NotificationCategory, Dependency>();
		notifications.Clear();
		ProfileManager.OnProfileLoadedFirstTime -= OnProfileLoadedFirstTime;
		notificationWebSocket.OnNewNotification -= OnNewNotificationRecieved;

		if (teacherDependency != null)
		{
			teacherDependency.DependencyUpdatedEvent -= OnDependencyUpdated;
		}
		if (assignmentDependency != null)
		{
			assignmentDependency.DependencyUpdatedEvent -= OnDependencyUpdated;
		}

		StudentManager.Deinit();
		Disposable.SafeDispose(ref websocketSubscription);
		Disposable.SafeDispose(ref incomingNotificationsSubject);
		Disposable.SafeDispose(ref pauseSubscription);
	}

	private void UpdateLastestUnreceivedNotificationTime()
	{
		// Asks only for items from one second after the newest routed one.
		if (mostRecentNotificationCreated.HasValue)
		{
			StartFetchingNotifications(mostRecentNotificationCreated.Value.AddSeconds(1f));
		}
	}

	private void OnProfileLoadedFirstTime(Profile Profile)
	{
		// The first profile load drops earlier items and fetches with no time limit.
		notifications.Clear();
		StartFetchingNotifications();
	}

	private void StartFetchingNotifications(DateTime? fromTime = null)
	{
		// currentState leaves FetchingNotifications through QueryForMissingDependencies on a
		// successful response, and back to Idle on a failed one.
		if (currentState == State.FetchingNotifications)
		{
			// we're already fetching - dont start again
			return;
		}
		var request = new ApiRequest("/notifications", HTTPMethods.Get, null, false);
		if (fromTime.HasValue)
		{
			// The start time is sent as Unix seconds.
			request.AddParameter("nt", TimeUtil.ToUnixTimeSeconds(fromTime.Value));
		}
		request.Execute<ResponseData>(OnNotifications);
		currentState = State.FetchingNotifications;
	}

	public class ResponseData
	{
		public List<Notification> Notifications { get; set; }
	}

	private void OnNotifications(ApiResponse<ResponseData> Response)
	{
		if (!Response.IsSuccess)
		{
			currentState = State.Idle;
			return;
		}

		notifications.AddRange(Response.Data.Notifications);

		// Moves to WaitingForDependencies and starts a fetch for each category not yet Ready.
		QueryForMissingDependencies();

		// Taken before the loop below advances the cursor, so every item newer than the cursor
		// before this response is routed, whatever the response's order.
		var filteredNotifications = Response.Data.Notifications.Where(notification => notification.Created > mostRecentNotificationCreated).ToList();
		foreach (Notification notification in filteredNotifications)
		{
			OnNewNotificationRecieved(notification);
			// Each newly routed fetched item is also pushed to IncomingNotifications subscribers.
			incomingNotificationsSubject.OnNext(notification);
		}
	}

	private void OnNewNotificationRecieved(Notification Notification)
	{
		switch (Notification.Type)
		{
			// Only news with teacher-invitation or assignment data is parked; other news just
			// advances the cursor.
			case Notification.NotificationType.News:
				switch (Notification)
				{
					case DataNotification<TeacherInvitationData> _:
						OnDependencyOrphanNotification(Notification, NotificationStore.NotificationCategory.Teachers);
						break;
					case DataNotification<AssignmentData> _:
						OnDependencyOrphanNotification(Notification, NotificationStore.NotificationCategory.Assignments);
						break;
				}
				break;
			case Notification.NotificationType.Silent:
				switch (Notification)
				{
					case DataNotification<AssignmentData> _:
						OnDependencyOrphanNotification(Notification, NotificationStore.NotificationCategory.Assignments);
						break;
				}
				break;
			case Notification.NotificationType.ProfileUpdated:
				// An already-read update is skipped so the profile is not patched twice.
				if (Notification.Read != null)
				{
					break;
				}
				var profileUpdatedNotification = Notification as DataNotification<ProfileUpdatedData>;
				if (profileUpdatedNotification != null)
				{
					UpdateLocalProfile(profileUpdatedNotification.Data);
					MarkAsRead(Notification);
				}

				break;
			case Notification.NotificationType.Announcement:
				AnnouncementHandler.HandleAnnouncement(Notification);
				break;
		}

		// The cursor only moves forward, whatever order items arrive in.
		if (Notification.Created > mostRecentNotificationCreated)
		{
			mostRecentNotificationCreated = Notification.Created;
		}
	}

	private void UpdateLocalProfile(ProfileUpdatedData ProfileUpdate)
	{
		// Username and email share one NotifyProfileChanges call; the image change is signalled on
		// its own.
		var changesMade = false;

		if (!string.IsNullOrEmpty(ProfileUpdate.Username))
		{
			SingletonBehaviour<ProfileManager>.Instance.Current.SetUsername(ProfileUpdate.Username);
			changesMade = true;
		}

		if (!string.IsNullOrEmpty(ProfileUpdate.Email))
		{
			SingletonBehaviour<ProfileManager>.Instance.Current.SetEmail(ProfileUpdate.Email);
			changesMade = true;
		}

		if (changesMade)
		{
			SingletonBehaviour<ProfileManager>.Instance.NotifyProfileChanges();
		}

		if (ProfileUpdate.ImageUpdated)
		{
			SingletonBehaviour<ProfileManager>.Instance.NotifyProfileImageUpdate();
		}
	}

	private void HandleUnsatisfiedDependency(NotificationStore.NotificationCategory Id)
	{
		// Any state but Ready, including CurrentlyFetching, asks the owning manager to fetch
		// again.
		if (dependencies[Id].CurrentState != Dependency.State.Ready)
		{
			switch (Id)
			{
				case NotificationStore.NotificationCategory.Teachers:
					teacherDependency.TryFetchTeachers();
					break;
				case NotificationStore.NotificationCategory.Assignments:
					assignmentDependency.TryFetchAssignments();
					break;
			}

			dependencies[Id].CurrentState = Dependency.State.CurrentlyFetching;
		}
	}

	private void QueryForMissingDependencies()
	{
		currentState = State.WaitingForDependencies;
		foreach (NotificationStore.NotificationCategory dependencyId in Enum.GetValues(typeof(NotificationStore.NotificationCategory)))
		{
			HandleUnsatisfiedDependency(dependencyId);
		}
	}

	private void OnDependencyOrphanNotification(Notification Notification, NotificationStore.NotificationCategory Id)
	{
		// Parked in the category's stack and kept until that category next reports a successful
		// fetch.
		dependencies[Id].AddToStack(Notification);
		if (dependencies[Id].CurrentState != Dependency.State.Ready)
		{
			HandleUnsatisfiedDependency(Id);
		}
	}

	private void OnDependencyUpdated(NotificationStore.NotificationCategory Id, NotificationStore.FetchResult Result)
	{
		switch (Result)
		{
			case NotificationStore.FetchResult.Success:
				dependencies[Id].CurrentState = Dependency.State.Ready;
				if (dependencies[Id].Stack.Count != 0)
				{
					dependencies[Id].Stack.ForEach((Notification n) => incomingNotificationsSubject.Publish(n));
					dependencies[Id].Flush();
				}
				// Becomes Ready only when every category has reached Ready; a later Failure marks
				// that category Failed but leaves currentState as it is.
				if (AllDependenciesReady)
				{
					OnAllDependenciesReady();
				}
				break;
			case NotificationStore.FetchResult.Failure:
				dependencies[Id].CurrentState = Dependency.State.Failed;
				// After 60 seconds HandleUnsatisfiedDependency runs again, and it re-checks Ready
				// before fetching.
				CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, DependencyRetryDelaySeconds, () => { this.HandleUnsatisfiedDependency(Id); });
				break;
		}
	}

	public void MarkAsRead(Notification Notifications)
	{
		// An already-read item sends no request and raises no event.
		if (Notifications.Read != null)
		{
			return;
		}
		var payload = new[] { Notifications.Id };
		var request = new ApiRequest("/notifications/mark_as_read", HTTPMethods.Post, null, false);
		request.AddParameter("ids", payload);
		request.Execute(null);
		// Read is set locally at once; the request has no callback, so a failed post leaves the
		// local value set.
		Notifications.Read = DateTime.UtcNow;

		if (Notifications.Type == Notification.NotificationType.News)
		{
			UnreadNewsCountChanged?.Invoke();
		}
	}

	public void MarkAllNewsAsRead()
	{
		var request = new ApiRequest("/notifications/mark_news_as_read", HTTPMethods.Post, null, true);
		request.Execute(null);
		// Every unread news item is stamped locally at the same moment the request is sent.
		News.Where(n => n.Read == null).ToList().ForEach(n => n.Read = DateTime.UtcNow);
		UnreadNewsCountChanged?.Invoke();
	}

	private void OnAllDependenciesReady()
	{
		currentState = State.Ready;
		NotificationsReady?.Invoke();
	}

	public void UpdateUserTopics(HashSet<string> Topics)
	{
		var request = new ApiRequest("/notifications/topics", HTTPMethods.Put, null, false);
		request.AddParameter("notification_topics", Topics.ToList());
		request.Execute(null);

		// The server is always told; the local copy changes only while a profile is loaded.
		if (ProfileManager.CurrentProfileId != null)
		{
			SingletonBehaviour<ProfileManager>.Instance.Current.EnabledNotificationTopics = Topics;
		}
	}

	public void SubscribeToTopic(string Topic)
	{
		if (ProfileManager.CurrentProfileId == null)
		{
			return;
		}

		// A null set means every topic is allowed, this one too, so nothing is changed or sent.
		var topics = SingletonBehaviour<ProfileManager>.Instance.Current.EnabledNotificationTopics;
		// A null set means every topic is allowed. HashSet.Add returns false for a topic already
		// present, so no request is sent then.
		var mutationsMade = topics != null && topics.Add(Topic);

		if (mutationsMade)
		{
			UpdateUserTopics(topics);
		}
	}

	public static bool ShouldAllowAlertForTopic(string Topic)
	{
		var enabledTopics = SingletonBehaviour<ProfileManager>.Instance.Current.EnabledNotificationTopics;
		// A null set means no topic is filtered out.
		return enabledTopics == null || enabledTopics.Contains(Topic);
	}

	private void ListenToWebsocket(Action<Notification> Listener)
	{
		notificationWebSocket.OnNewNotification += Listener;
	}

	private void StopListeningToWebsocket(Action<Notification> Listener)
	{
		notificationWebSocket.OnNewNotification -= Listener;
	}

	private void OnApplicationPause(bool Pause)
	{
		// Only resuming triggers the catch-up fetch.
		if (!Pause)
		{
			UpdateLastestUnreceivedNotificationTime();
		}
	}

	/// <summary>
	/// Idle moves to FetchingNotifications, then to WaitingForDependencies on success or back to
	/// Idle on failure, and to Ready once every category is ready.
	/// </summary>
	public enum State
	{
		Idle,
		FetchingNotifications,
		WaitingForDependencies,
		Ready
	}
}
