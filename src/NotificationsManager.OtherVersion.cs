using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public static class NotificationsManager
{
	public static event Action<int> LatestNewsCountChangedEvent
	{
		add
		{
			LatestNewsCountChangedEventField = (Action<int>)Delegate.Combine(LatestNewsCountChangedEventField, value);
		}
		remove
		{
			LatestNewsCountChangedEventField = (Action<int>)Delegate.Remove(LatestNewsCountChangedEventField, value);
		}
	}

	public static event Action NotificationsReadyEvent
	{
		add
		{
			NotificationsReadyEventField = (Action)Delegate.Combine(NotificationsReadyEventField, value);
		}
		remove
		{
			NotificationsReadyEventField = (Action)Delegate.Remove(NotificationsReadyEventField, value);
		}
	}

	public static event Action<List<NotificationData>> IncomingNotificationsEvent
	{
		add
		{
			IncomingNotificationsEventField = (Action<List<NotificationData>>)Delegate.Combine(IncomingNotificationsEventField, value);
		}
		remove
		{
			IncomingNotificationsEventField = (Action<List<NotificationData>>)Delegate.Remove(IncomingNotificationsEventField, value);
		}
	}

	public const string WeeklyChallengeTopic = "wc";

	public const string SocialTopic = "social";

	public const string ContentTopic = "content";

	public const string LessonReminderTopic = "lesson_reminder";

	public const string StudentActivityTopic = "student_activity";

	public const string StudentAssignmentsTopic = "student_assignments";

	private const float RetryDelaySeconds = 60f;

	private static DateTime? _lastSeenTimestampUtc;

	private static int UnreadNewsCountField;

	private static Action<int> LatestNewsCountChangedEventField;

	private static Action NotificationsReadyEventField;

	private static Action<List<NotificationData>> IncomingNotificationsEventField;

	public static UniRx.IObservable<NotificationData> IncomingNotifications { get; private set; }

	public static List<NotificationData> News
	{
		get
		{
			return _news;
		}
	}

	private static List<NotificationData> _news = new List<NotificationData>();

	private static Dictionary<DependencyType, DependencyState> _notifications = new Dictionary<DependencyType, DependencyState>();

	private static bool AllDependenciesReady
	{
		get
		{
			return _notifications.All((KeyValuePair<DependencyType, DependencyState> kvp) => kvp.Value.CurrentState == DependencyState.State.Ready);
		}
	}

	private static bool _isInitialized;

	public static int UnreadNewsCount
	{
		get
		{
			return UnreadNewsCountField;
		}
		private set
		{
			if (value != UnreadNewsCountField)
			{
				OnLatestNewsCountChanged(value);
			}
			UnreadNewsCountField = value;
		}
	}

	public static State CurrentState
	{
		get
		{
			return _currentState;
		}
	}

	private static State _currentState = State.Idle;

	public static void Init()
	{
		if (_isInitialized)
		{
			return;
		}
		foreach (DependencyType value in Enum.GetValues(typeof(DependencyType)))
		{
			_notifications.Add(value, new DependencyState());
		}
		ProfileManager.OnProfileLoadedFirstTime += OnProfileLoadedFirstTime;
		RankingBadgeController.OnNewNotification += OnWsNotificationReceived;
		IncomingNotifications = Observable.FromEvent<NotificationData>(cbt => RankingBadgeController.OnNewNotification += cbt, cbt => RankingBadgeController.OnNewNotification -= cbt);
		SingletonBehaviour<TeachersManager>.Instance.DependencyUpdatedEvent += OnDependencyUpdated;
		SingletonBehaviour<AssignmentsManager>.Instance.DependencyUpdatedEvent += OnDependencyUpdated;
		_lastSeenTimestampUtc = DateTime.UtcNow;
		_isInitialized = true;
	}

	public static void Cleanup()
	{
		_notifications = new Dictionary<DependencyType, DependencyState>();
		_news.Clear();
		ProfileManager.OnProfileLoadedFirstTime -= OnProfileLoadedFirstTime;
		RankingBadgeController.OnNewNotification -= OnWsNotificationReceived;
		if ((bool)SingletonBehaviour<TeachersManager>.Instance)
		{
			SingletonBehaviour<TeachersManager>.Instance.DependencyUpdatedEvent -= OnDependencyUpdated;
		}
		if ((bool)SingletonBehaviour<AssignmentsManager>.Instance)
		{
			SingletonBehaviour<AssignmentsManager>.Instance.DependencyUpdatedEvent -= OnDependencyUpdated;
		}
		_isInitialized = false;
	}

	public static void TryFetchNotificationsDelayed()
	{
		if (_lastSeenTimestampUtc.HasValue)
		{
			FetchNotifications(_lastSeenTimestampUtc.Value.AddSeconds(1.0));
		}
	}

	private static void OnProfileLoadedFirstTime(Profile profile)
	{
		FetchNotifications();
	}

	private static void FetchNotifications(DateTime? lastSeenTimestampUtc = null)
	{
		if (CurrentState == State.FetchingNotifications)
		{
			return;
		}
		Request request = new Request("/notifications", BestHTTP.HTTPMethods.Get, null, false);
		if (lastSeenTimestampUtc.HasValue)
		{
			request.AddQueryParameter("nt", DateTimeUtils.DateTimeToIso8601String(lastSeenTimestampUtc.Value));
		}
		request.Execute(delegate(Response<NotificationsDto> response)
		{
			if (!response.IsSuccess)
			{
				Debug.LogWarning("[NotificationsManager] Failed to fetch notifications: " + response);
				_currentState = State.Idle;
			}
			else
			{
				_news.AddRange(response.Data.Notifications.Where((NotificationData nd) => nd.Type == NotificationData.NotificationType.News));
				UnreadNewsCount = _news.Count((NotificationData nd) => !nd.Read.HasValue);
				if (_news.Count > 0)
				{
					_lastSeenTimestampUtc = _news.First().Created;
				}
				WaitForAllDependencies();
				DialogCreator.OpenNextAnnouncement(response.Data.Notifications.Where((NotificationData nd) => nd.Type == NotificationData.NotificationType.Announcement).ToList());
			}
		});
		_currentState = State.FetchingNotifications;
	}

	private static void OnWsNotificationReceived(NotificationData data)
	{
		switch (data.Type)
		{
		case NotificationData.NotificationType.News:
			if (data is NewSubstituteTeacherNotification)
			{
				AddNotificationAndTryFetching(data, DependencyType.Teachers);
			}
			else if (data is NewAssignmentNotification)
			{
				AddNotificationAndTryFetching(data, DependencyType.Assignments);
			}
			else
			{
				AddNewsNotification(data);
			}
			break;
		case NotificationData.NotificationType.Silent:
			if (data is NewAssignmentNotification)
			{
				AddNotificationAndTryFetching(data, DependencyType.Assignments);
			}
			break;
		}
		_lastSeenTimestampUtc = data.Created;
		InvokeIncomingNotificationEvent(data);
	}

	private static void FetchDependency(DependencyType dependencyType)
	{
		if (_notifications[dependencyType].CurrentState != DependencyState.State.Ready)
		{
			switch (dependencyType)
			{
			case DependencyType.Teachers:
				SingletonBehaviour<TeachersManager>.Instance.TryFetchTeachers();
				break;
			case DependencyType.Assignments:
				SingletonBehaviour<AssignmentsManager>.Instance.TryFetchAssignments();
				break;
			}
			_notifications[dependencyType].CurrentState = DependencyState.State.CurrentlyFetching;
		}
	}

	private static void WaitForAllDependencies()
	{
		_currentState = State.WaitingForDependencies;
		foreach (DependencyType value in Enum.GetValues(typeof(DependencyType)))
		{
			FetchDependency(value);
		}
	}

	private static void AddNotificationAndTryFetching(NotificationData data, DependencyType dependencyType)
	{
		_notifications[dependencyType].StoreNotificationOnStack(data);
		if (_notifications[dependencyType].CurrentState != DependencyState.State.Ready)
		{
			FetchDependency(dependencyType);
		}
	}

	private static void OnDependencyUpdated(DependencyType dependencyType, DependencyState.ResponseResult result)
	{
		switch (result)
		{
		case DependencyState.ResponseResult.Success:
			_notifications[dependencyType].CurrentState = DependencyState.State.Ready;
			if (_notifications[dependencyType].Stack.Count != 0)
			{
				AddNotificationsToNews(_notifications[dependencyType].Stack);
				InvokeIncomingNotificationsEvent(_notifications[dependencyType].Stack);
				foreach (NotificationData item in _notifications[dependencyType].Stack)
				{
					IncomingNotifications.Publish(item);
				}
				_notifications[dependencyType].Clear();
			}
			if (AllDependenciesReady)
			{
				OnNotificationsReady();
			}
			break;
		case DependencyState.ResponseResult.Failure:
			_notifications[dependencyType].CurrentState = DependencyState.State.Failed;
			SingletonBehaviour<CoroutineRunner>.Instance.WaitAndCall(60f, delegate
			{
				FetchDependency(dependencyType);
			});
			break;
		}
	}

	private static void AddNewsNotification(NotificationData data)
	{
		_news.Insert(0, data);
		UnreadNewsCount++;
	}

	private static void AddNotificationsToNews(List<NotificationData> notifications)
	{
		List<NotificationData> list = notifications.Where((NotificationData nd) => nd.Type == NotificationData.NotificationType.News).ToList();
		_news = list.Concat(_news).ToList();
		UnreadNewsCount += list.Count;
	}

	private static void InvokeIncomingNotificationsEvent(List<NotificationData> notifications)
	{
		if (IncomingNotificationsEventField != null)
		{
			IncomingNotificationsEventField(notifications);
		}
	}

	private static void InvokeIncomingNotificationEvent(NotificationData data)
	{
		InvokeIncomingNotificationsEvent(new List<NotificationData> { data });
	}

	private static void OnLatestNewsCountChanged(int newCount)
	{
		if (LatestNewsCountChangedEventField != null)
		{
			LatestNewsCountChangedEventField(newCount);
		}
	}

	public static void MarkNotificationAsRead(NotificationData data)
	{
		if (!data.Read.HasValue)
		{
			string[] value = new string[1] { data.Id };
			Request request = new Request("/notifications/mark_as_read", BestHTTP.HTTPMethods.Post, null, false);
			request.AddQueryParameter("ids", value);
			request.Execute();
			data.Read = DateTime.UtcNow;
			if (data.Type == NotificationData.NotificationType.News)
			{
				UnreadNewsCount--;
			}
		}
	}

	public static void MarkAllNewsAsRead()
	{
		Request request = new Request("/notifications/mark_news_as_read", BestHTTP.HTTPMethods.Post, null, true);
		request.Execute();
		List<NotificationData> list = _news.Where((NotificationData nd) => !nd.Read.HasValue).ToList();
		list.ForEach(delegate(NotificationData nd)
		{
			nd.Read = DateTime.UtcNow;
		});
		UnreadNewsCount = 0;
	}

	private static void OnNotificationsReady()
	{
		_currentState = State.Ready;
		if (NotificationsReadyEventField != null)
		{
			NotificationsReadyEventField();
		}
	}

	public static void SetNotificationTopics(HashSet<string> topics)
	{
		Request request = new Request("/notifications/topics", BestHTTP.HTTPMethods.Put, null, false);
		request.AddQueryParameter("notification_topics", topics.ToList());
		request.Execute();
		if (ProfileManager.CurrentProfileId != null)
		{
			SingletonBehaviour<ProfileManager>.Instance.Current.EnabledNotificationTopics = topics;
		}
	}

	public static void EnableNotificationCategory(string topic)
	{
		if (ProfileManager.CurrentProfileId != null)
		{
			HashSet<string> hashSet = SingletonBehaviour<ProfileManager>.Instance.Current.EnabledNotificationTopics;
			if (hashSet != null && hashSet.Add(topic))
			{
				SetNotificationTopics(hashSet);
			}
		}
	}

	public static bool IsNotificationTopicEnabled(string topic)
	{
		HashSet<string> enabledNotificationTopics = SingletonBehaviour<ProfileManager>.Instance.Current.EnabledNotificationTopics;
		return enabledNotificationTopics == null || enabledNotificationTopics.Contains(topic);
	}

	public class NotificationsDto
	{
		public List<NotificationData> Notifications { get; set; }
	}

	public enum State
	{
		Idle,
		FetchingNotifications,
		WaitingForDependencies,
		Ready
	}
}
