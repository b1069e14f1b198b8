/*
 * Turns notification JSON into typed objects, reports notification analytics, handles
 * announcements and keeps a feed of notifications. NotificationConverter parses each notification
 * object, picks a Notification<T> whose data type depends on which keys appear under "data", and
 * lets Json.NET fill it in. Each data class builds its own analytics dictionary.
 * NotificationAnalytics wraps that dictionary into events, which are either sent at once or held
 * in one static queue until SendQueuedEvents. AnnouncementHandler opens the terms-of-service page
 * only for news data tagged "tos", and NotificationFeed is a newest-first list with a public fetch
 * state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class AnnouncementHandler
{
    /// <summary>
    /// Only the first announcement is handled and the rest are ignored. An empty list does nothing,
    /// and a null list throws NullReferenceException at the Count check.
    /// </summary>
    public static void HandleAnnouncements( List<Notification> announcements )
    {
        if( announcements.Count > 0 )
        {
            HandleAnnouncement( announcements[0] );
        }
    }

    private static void HandleAnnouncement( Notification notification )
    {
        // Generic classes are not covariant, so this cast succeeds only for
        // Notification<NewsNotificationData> itself. A Notification<AssignmentNotificationData>
        // returns null here even though its T derives from NewsNotificationData.
        Notification<NewsNotificationData> newsNotification = notification as Notification<NewsNotificationData>;
        if( newsNotification == null )
        {
            Debug.Log( "Odd, an announcement which is not a news" );
            return;
        }

        // A news announcement with no tags is logged as unsupported.
        if( newsNotification.Data.Tags != null && newsNotification.Data.Tags.Contains( "tos" ) )
        {
            // Reached when any tag, in any position, equals "tos" exactly, since List.Contains is
            // case-sensitive. NotificationConverter, by contrast, looks only at the first tag.
            TermsOfServiceMenuPage.Show( newsNotification );
        }
        else
        {
            // Tags are joined with commas for the log, e.g. ["promo","sale"] gives "promo,sale";
            // null Tags log an empty string.
            Debug.Log( "Unsupported announcement type: " + ( newsNotification.Data.Tags == null ? string.Empty : String.Join( ",", newsNotification.Data.Tags.ToArray() ) ) );
        }
    }
}

/// <summary>
/// Json.NET's case-insensitive name matching lets the JSON "data" object fill Data during Populate.
/// </summary>
public class Notification<T> : Notification where T : NotificationData
{
    public T Data { get; set; }
}

/// <summary>
/// Json.NET cannot instantiate this abstract class itself, so Notification-typed values are created
/// by NotificationConverter.
/// </summary>
[JsonConverter( typeof(NotificationConverter) )]
public abstract class Notification
{
    public enum NotificationType
    {
        News,
        ProfileUpdated,
        Silent,
        Announcement
    }

    [JsonProperty( "_id" )]
    public string Id { get; set; }

    public string UserId { get; set; }
    public NotificationType Type { get; set; }
    public DateTime Created { get; set; }
    public DateTime? Read { get; set; }
}

public class NotificationConverter : CustomCreationConverter<Notification>
{
    /// <summary>
    /// ReadJson is overridden to create instances through CreateNotification, which needs the
    /// parsed JSON. The type-only base path is therefore not used, and it throws if reached.
    /// </summary>
    public override Notification Create( Type objectType )
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The first matching check wins. For example, data holding both "beater_uid" and
    /// "challenge_id" yields HighscoreBeatenNotificationData. A key with an explicit null value
    /// still counts as present, because JObject indexing returns a null JValue rather than null.
    /// </summary>
    public Notification CreateNotification( Type objectType, JObject jObject )
    {
        JToken data = jObject["data"];

        // Only a missing "data" key lands here. Data then stays null, since NotificationData is
        // abstract and Populate has nothing to fill it from.
        if( data == null )
        {
            return new Notification<NotificationData>();
        }

        JToken assignmentId = data[ "assignment_id" ];
        if( assignmentId != null )
        {
            return new Notification<AssignmentNotificationData>();
        }

        JToken inviteId = data[ "invite_id" ];
        if( inviteId != null )
        {
            return new Notification<TeacherInvitationNotificationData>();
        }
        
        JToken followerUserId = data[ "follower_uid" ];
        if( followerUserId != null )
        {
            return new Notification<FollowerNotificationData>();
        }
        
        JToken levelerUserId = data[ "leveler_uid" ];
        if( levelerUserId != null )
        {
            return new Notification<LevelUpNotificationData>();
        }
        
        JToken beaterUserId = data[ "beater_uid" ];
        if( beaterUserId != null )
        {
            return new Notification<HighscoreBeatenNotificationData>();
        }
        
        JToken challengeId = data[ "challenge_id" ];
        if( challengeId != null )
        {
            return new Notification<ChallengeNotificationData>();
        }
        
        // Tags are consulted only when no id key above matched, and only the first element is
        // compared. ["subscription_info","x"] gives SubscriptionInfoNotificationData, while
        // ["x","subscription_info"] falls through to news.
        JToken tags = data[ "tags" ];

        if( tags != null && tags.HasValues )
        {
            if( tags.First.Value<string>() == "songprocessing" )
            {
                return new Notification<SongProcessingNotificationData>();
            }

            if( tags.First.Value<string>() == "following_list_notification" )
            {
                return new Notification<FollowingListNotificationData>();
            }

            if( tags.First.Value<string>() == "subscription_info" )
            {
                return new Notification<SubscriptionInfoNotificationData>();
            }
        }

        // Fallback for data with no recognized id key and no recognized first tag, including
        // absent or empty tags.
        return new Notification<NewsNotificationData>();
    }

    public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
    {
        // The whole object is loaded first so its keys can be inspected before a type is chosen.
        // Populate then rereads it from the JObject.
        JObject deserialized = JObject.Load( reader );
        Notification notification = CreateNotification( objectType, deserialized );

        // The chosen instance is filled using the caller's serializer. existingValue is ignored,
        // and a new instance is always returned.
        serializer.Populate( deserialized.CreateReader(), notification );

        return notification;
    }
}

public static class NotificationAnalytics
{
    private class PendingEvent
    {
        /// <summary>
        /// Copying the pairs means later changes to the caller's dictionary don't alter the event.
        /// MixpanelData prefixes each key with the event name and no separator, so "Internal
        /// Notification Read" plus "Type" becomes "Internal Notification ReadType", while Data
        /// keeps the keys as given. Null data throws in the loop.
        /// </summary>
        public PendingEvent( string name, string category, Dictionary<string, string> data )
        {
            Name = name;
            Category = category;
            MixpanelData = new Dictionary<string, string>();
            Data = new Dictionary<string, string>();

            foreach( var pair in data )
            {
                MixpanelData.Add( Name + pair.Key, pair.Value );
                Data.Add( pair.Key, pair.Value );
            }
        }

        public string Name { get; private set; }
        public string Category { get; private set; }
        public Dictionary<string, string> MixpanelData { get; private set; }
        public Dictionary<string, string> Data { get; private set; }

        public void Send()
        {
            // The prefixed event is sent for every name. Only the three known names also send a
            // common event, under a short name with unprefixed keys.
            MixpanelAnalytics.SendEvent( Name, Category, string.Empty, MixpanelData, false, true );

            if( Name == AccessedEvent )
            {
                MixpanelAnalytics.SendCommonEvent(  "Accessed", Data );
            }
            else if( Name == ReadEvent )
            {
                MixpanelAnalytics.SendCommonEvent(  "Read", Data );
            }
            else if( Name == ClickedEvent )
            {
                MixpanelAnalytics.SendCommonEvent(  "Clicked", Data );
            }
        }
    }

    private const string EventCategory = "Game";

    private const string AccessedEvent = "Internal Notifications Accessed";
    private const string ReadEvent = "Internal Notification Read";
    private const string ClickedEvent = "Internal Notification Clicked";
    /// <summary>
    /// Shared by all callers. Entries wait here until SendQueuedEvents sends them in queue order,
    /// or Reset discards them unsent.
    /// </summary>
    private static List<PendingEvent> queuedEvents = new List<PendingEvent>();

    public static void Reset()
    {
        queuedEvents.Clear();
    }

    public static void SendQueuedEvents()
    {
        foreach( var n in queuedEvents )
        {
            n.Send();
        }

        queuedEvents.Clear();
    }

    /// <summary>
    /// The analytics dictionary is read when the event is queued, not when it is sent, so Data must
    /// be non-null here.
    /// </summary>
    public static void QueueForOnReadEvent<T>( Notification<T> notification ) where T : NotificationData
    {
        queuedEvents.Add( new PendingEvent( ReadEvent, EventCategory, notification.Data.GetAnalyticsData() ) );
    }
    
    public static void SendOnClickedEvent<T>( Notification<T> notification ) where T : NotificationData
    {
        new PendingEvent( ClickedEvent, EventCategory, notification.Data.GetAnalyticsData() ).Send();
    }

    /// <summary>
    /// Sent directly with null data, so no key prefixing applies.
    /// </summary>
    public static void SendAccessedEvent()
    {
        MixpanelAnalytics.SendEvent( AccessedEvent, EventCategory, string.Empty, null, false, true );
        MixpanelAnalytics.SendCommonEvent( "Accessed", null );
    }
}

/// <summary>
/// CreateNotification picks this type when "data" has "assignment_id", the first key it checks.
/// </summary>
public class AssignmentNotificationData : NewsNotificationData
{
    [JsonProperty( "assignment_id" )]
    public string AssignmentId { get; set; }
    
    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Got Assignment" },
            { "Assignment Id", AssignmentId },
        };
    }
}

/// <summary>
/// Inherits ChallengeId and Instrument. CreateNotification picks this type on "beater_uid", which
/// it checks before "challenge_id".
/// </summary>
public class HighscoreBeatenNotificationData : ChallengeNotificationData
{
    [JsonProperty( "beater_uid" )]
    public string BeaterUserId { get; set; }
    
    [JsonProperty( "song_id" )]
    public string SongId { get; set; }
    
    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Highscore Beaten" },
            { "Challenge Id", ChallengeId },
            { "Song Id", SongId },
            { "Instrument Id", Instrument.ApiString() }
        };
    }
}

/// <summary>
/// Picked on "challenge_id" when no earlier key matched.
/// </summary>
public class ChallengeNotificationData : NewsNotificationData
{
    [JsonProperty( "challenge_id" )]
    public string ChallengeId { get; set; }
    
    [JsonProperty( "instrument" )]
    public Instrument Instrument { get; set; }
    
    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Weekly Challenge Accepted" },
            { "Challenge Id", ChallengeId },
            { "Instrument Id", Instrument.ApiString() }
        };
    }
}

/// <summary>
/// Picked only when the first tag is "songprocessing". It derives from NotificationData directly,
/// so it has no Headline.
/// </summary>
public class SongProcessingNotificationData : NotificationData
{
    [JsonProperty( "type" )]
    public string Type { get; set; }

    [JsonProperty( "external_id" )]
    public string ExternalId { get; set; }

    [JsonProperty( "uid" )]
    public string Uid { get; set; }

    [JsonProperty( "is_successful" )]
    public bool IsSuccessful { get; set; }

    /// <summary>
    /// bool.ToString turns IsSuccessful into "True" or "False".
    /// </summary>
    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Extracted Audio Data" },
            { "Notification data type", Type },
            { "Uid", Uid },
            { "External id", ExternalId },
            { "Is Successful", IsSuccessful.ToString() },
        };
    }
}

/// <summary>
/// Picked by a first tag of "following_list_notification".
/// </summary>
public class FollowingListNotificationData : NewsNotificationData
{
    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Following List Updated" }
        };
    }
}

/// <summary>
/// Picked on "leveler_uid". Level is reported as text, e.g. 12 gives "12".
/// </summary>
public class LevelUpNotificationData : NewsNotificationData
{
    [JsonProperty( "leveler_uid" )]
    public string LevelerUserId { get; set; }
    
    [JsonProperty( "instrument" )]
    public Instrument Instrument { get; set; }
    
    [JsonProperty( "level" )]
    public int Level { get; set; }
    
    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Friend Leveled Up" },
            { "Level", Level.ToString() },
            { "Leveled Instrument Id", Instrument.ApiString() }
        };
    }
}

/// <summary>
/// Picked on "follower_uid". Its analytics carry only the type label.
/// </summary>
public class FollowerNotificationData : NewsNotificationData
{
    [JsonProperty( "follower_uid" )]
    public string FollowerUserId { get; set; }
    
    [JsonProperty( "follower_name" )]
    public string FollowerUsername { get; set; }
    
    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Followed Back" }
        };
    }
}

/// <summary>
/// Headline binds to "headline" by case-insensitive name matching. This is also
/// CreateNotification's fallback type and the only type AnnouncementHandler accepts.
/// </summary>
public class NewsNotificationData : NotificationData
{
    public string Headline { get; set; }
    
    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "News" },
            { "Headline", Headline }
        };
    }
}

/// <summary>
/// Tags binds to the same "tags" array CreateNotification inspects, so it holds the full list, not
/// just the first tag used to choose the type.
/// </summary>
public abstract class NotificationData
{
    public List<string> Tags { get; set; }

    public abstract Dictionary<string, string> GetAnalyticsData();
}

/// <summary>
/// Picked by a first tag of "subscription_info". The constants name values of Type, but nothing
/// here compares Type with them.
/// </summary>
public class SubscriptionInfoNotificationData : NotificationData
{
    public const string TypeSubscribed = "subscribed";
    public const string TypeUnsubscribed = "unsubscribed";
    public const string TypeUpgraded = "upgraded";

    [JsonProperty( "type" )]
    public string Type { get; set; }

    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Subscription Info Data" },
            { "Notification data type", Type },
        };
    }
}

/// <summary>
/// Picked on "invite_id", which is checked right after "assignment_id". Instrument binds to
/// "instrument" by name.
/// </summary>
public class TeacherInvitationNotificationData : NewsNotificationData
{
    [JsonProperty( "invite_id" )]
    public string InviteId { get; set; }
    
    [JsonProperty( "host_id" )]
    public string TeacherId { get; set; }
    
    [JsonProperty( "host_uid" )]
    public string TeacherUserId { get; set; }
    
    [JsonProperty( "host_name" )]
    public string TeacherName { get; set; }

    public Instrument Instrument { get; set; }

    public override Dictionary<string, string> GetAnalyticsData()
    {
        return new Dictionary<string, string>
        {
            { "Type", "Teacher invitation" },
            { "Invite Id", InviteId },
            { "Teacher Id", TeacherId },
            { "Teacher user Id", TeacherUserId },
            { "Instrument Id", Instrument.ApiString() }
        };
    }
}

public class NotificationFeed
{
    public enum FetchState
    {
        CurrentlyFetching,
        Ready,
        Failed
    }

    public enum FetchResult
    {
        Failure,
        Success
    }

    public enum FeedKind
    {
        Teachers,
        Assignments
    }

    /// <summary>
    /// A new feed starts in CurrentlyFetching with an empty stack, and Timestamp stays 0 until set.
    /// </summary>
    public NotificationFeed()
    {
        CurrentState = FetchState.CurrentlyFetching;
        Stack = new List<Notification>();
    }

    public FetchState CurrentState { get; set; }
    public float Timestamp { get; set; }
    public List<Notification> Stack { get; private set; }

    /// <summary>
    /// Inserting at index 0 keeps the newest entry first: pushing A then B gives [B, A]. Each
    /// insert shifts every existing entry.
    /// </summary>
    public void Push( Notification notification )
    {
        Stack.Insert( 0, notification );
    }

    /// <summary>
    /// Only the stack is emptied; CurrentState and Timestamp keep their values.
    /// </summary>
    public void Clear()
    {
        Stack.Clear();
    }
}
