/*
 * Models server notifications and turns their JSON into typed objects. The abstract Notification
 * carries the shared fields, and DataNotification<T> adds a typed payload. NotificationConverter
 * loads each JSON object and picks the payload type, first from the top-level type and then from
 * which keys appear under data. It then creates an empty instance and lets the serializer fill it.
 * Each payload type builds its own property dictionary for analytics through GetAnalyticsData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

/// <summary>
/// Any deserialization to Notification, including list items, goes through this converter, since
/// the serializer cannot create the abstract class itself.
/// </summary>
[JsonConverter(typeof(NotificationConverter))]
public abstract class Notification {
    public enum NotificationType {
        News,
        ProfileUpdated,
        Silent,
        Announcement
    }

    [JsonProperty("_id")]
    public string Id { get; set; }

    [JsonProperty("uid")]
    public string UserId { get; set; }

    public NotificationType Type { get; set; }

    public DateTime Created { get; set; }

    public DateTime? Read { get; set; }
}

public class DataNotification<T> : Notification where T : NotificationData {
    public T Data { get; set; }
}

public class NotificationConverter : CustomCreationConverter<Notification> {
    public override Notification Create(Type objectType)
    {
        // Not used by this converter: ReadJson is overridden and chooses the instance from the
        // JSON content instead.
        throw new NotSupportedException("Notifications are created from their JSON content in ReadJson.");
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins; keys under data are tested only for
    /// presence, so a payload holding both assignment_id and invite_id becomes AssignmentData.
    /// </summary>
    public Notification CreateNotification(Type objectType, JObject item)
    {
        JToken type;

        type = item["type"];

        // Compared case-insensitively with the enum name, so "profileupdated" selects
        // ProfileUpdatedData whatever the data holds.
        if (type.ToString().ToLower() == Notification.NotificationType.ProfileUpdated.ToString().ToLower()) {
            return new DataNotification<ProfileUpdatedData>();
        }

        JToken data = item["data"];

        if (data == null)
        {
            // With no data key the payload type is the abstract base, and Data keeps its default
            // null.
            return new DataNotification<NotificationData>();
        }

        JToken assignmentId = data["assignment_id"];

        if (assignmentId != null) {
            return new DataNotification<AssignmentData>();
        }

        JToken inviteId = data["invite_id"];

        if (inviteId != null) {
            return new DataNotification<TeacherInvitationData>();
        }

        JToken followerId = data["follower_uid"];

        if (followerId != null) {
            return new DataNotification<FollowedBackData>();
        }

        JToken levelerId = data["leveler_uid"];

        if (levelerId != null) {
            return new DataNotification<FriendLevelUpData>();
        }

        // HighscoreBeatenData derives from ChallengeData, so beater_uid is tested before
        // challenge_id; in the other order a payload carrying both would be read as a plain
        // challenge.
        JToken beaterId = data["beater_uid"];

        if (beaterId != null) {
            return new DataNotification<HighscoreBeatenData>();
        }

        JToken cid = data["challenge_id"];

        if (cid != null) {
            return new DataNotification<ChallengeData>();
        }

        JToken tags = data["tags"];

        // Only the first tag decides: ["songprocessing","x"] gives SongProcessingData, while
        // ["x","songprocessing"] falls through to the checks below. HasValues skips empty arrays.
        if (tags != null && tags.HasValues)
        {
            if (tags.First.Value<string>() == "songprocessing")
            {
                return new DataNotification<SongProcessingData>();
            }
            else if (tags.First.Value<string>() == "following_list_notification")
            {
                return new DataNotification<FollowingListData>();
            }
            else if (tags.First.Value<string>() == "subscription_info")
            {
                return new DataNotification<SubscriptionInfoData>();
            }
        }
        
        // Tested after the tags, so a subscription_info payload that also has severity stays
        // SubscriptionInfoData.
        JToken payment = data["severity"];

        if (payment != null) {
            return new DataNotification<PaymentErrorData>();
        }

        // Only this fallback yields DataNotification<NewsData>; payloads of NewsData subclasses
        // are other closed generic types, which the cast in AnnouncementHandler does not match.
        return new DataNotification<NewsData>();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Loads the whole object first so that its keys can be inspected before the type is
        // chosen.
        JObject item = JObject.Load(reader);

        Notification target = CreateNotification(objectType, item);

        // Fills the chosen instance, including its typed Data, from a new reader over the same
        // loaded object.
        serializer.Populate(item.CreateReader(), target);
        return target;
    }
}

public abstract class NotificationData {
    public abstract Dictionary<string, object> GetAnalyticsData();

    /// <summary>
    /// The converter reads only the first entry of the JSON tags, while AnnouncementHandler looks
    /// for "tos" anywhere in it.
    /// </summary>
    public List<string> Tags { get; set; }
}

public class AssignmentData : NewsData
{
    [JsonProperty("assignment_id")]
    public string AssignmentId { get; set; }

    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            { "Type", "Got Assignment" },
            { "Assignment Id", AssignmentId }
        };
    }
}

/// <summary>
/// Inherits ChallengeId and Instrument from ChallengeData; its analytics give a highscore type and
/// add the song.
/// </summary>
public class HighscoreBeatenData : ChallengeData {
    [JsonProperty("beater_uid")]
    public string BeaterUserId { get; set; }

    [JsonProperty("song_id")]
    public string SongId { get; set; }

    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            { "Type", "Highscore Beaten" },
            { "Challenge Id", ChallengeId },
            { "Song Id", SongId },
            { "Instrument Id", Instrument.ApiString() }
        };
    }
}

public class ChallengeData : NewsData {
    [JsonProperty("challenge_id")]
    public string ChallengeId { get; set; }

    [JsonProperty("instrument")]
    public Instrument Instrument { get; set; }

    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            { "Type", "Weekly Challenge Accepted" },
            { "Challenge Id", ChallengeId },
            { "Instrument Id", Instrument.ApiString() }
        };
    }
}

/// <summary>
/// Derives from NotificationData directly, not NewsData, so it has no Headline.
/// </summary>
public class SongProcessingData : NotificationData {
    /// <summary>
    /// Read from type inside data, not from the notification's own top-level type.
    /// </summary>
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("external_id")]
    public string ExternalId { get; set; }

    /// <summary>
    /// The uid inside data, separate from Notification.UserId, which comes from the top-level uid.
    /// </summary>
    [JsonProperty("uid")]
    public string Uid { get; set; }

    [JsonProperty("is_successful")]
    public bool IsSuccessful { get; set; }

    /// <summary>
    /// IsSuccessful is sent in its string form, True or False.
    /// </summary>
    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            {"Type", "Extracted Audio Data"},
            {"Notification data type", Type},
            {"Uid", Uid},
            {"External id", ExternalId},
            {"Is Successful", IsSuccessful.ToString()}
        };
    }
}

public class FollowingListData : NewsData
{
    public FollowingListData() {}

    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            {"Type", "Following List Updated"}
        };
    }
}

public class FriendLevelUpData : NewsData {
    [JsonProperty("leveler_uid")]
    public string LevelerUserId { get; set; }

    [JsonProperty("instrument")]
    public Instrument Instrument { get; set; }

    [JsonProperty("level")]
    public int Level { get; set; }

    /// <summary>
    /// Level goes in as a boxed int, unlike the string values the other payloads send.
    /// </summary>
    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            {"Type", "Friend Leveled Up"},
            {"Level", Level},
            {"Leveled Instrument Id", Instrument.ApiString()}
        };
    }
}

public class FollowedBackData : NewsData {
    [JsonProperty("follower_uid")]
    public string FollowerUserId { get; set; }

    [JsonProperty("follower_name")]
    public string FollowerUsername { get; set; }

    /// <summary>
    /// Sends no follower fields, only the type.
    /// </summary>
    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            {"Type", "Followed Back"}
        };
    }
}

/// <summary>
/// Base of most payload types here; Headline has no JsonProperty and is matched by its property
/// name.
/// </summary>
public class NewsData : NotificationData {
    public string Headline { get; set; }

    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            {"Type", "News"},
            {"Headline", Headline}
        };
    }
}

/// <summary>
/// The converter picks this whenever severity is present and no earlier check matched.
/// </summary>
public class PaymentErrorData : NewsData {
    [JsonProperty("severity")]
    public string Severity { get; set; }

    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            {"Type", "Payment Error Clicked"},
            {"Severity", Severity}
        };
    }
}

/// <summary>
/// Username and Email have no JsonProperty, so they are matched by property name.
/// </summary>
public class ProfileUpdatedData : NotificationData
{
    [JsonProperty("image_updated")]
    public bool ImageUpdated { get; set; }

    public string Username { get; set; }

    public string Email { get; set; }

    public override Dictionary<string, object> GetAnalyticsData()
    {
        // Empty: profile updates add no properties to analytics events.
        return new Dictionary<string, object>();
    }
}

public class SubscriptionInfoData : NotificationData {
    /// <summary>
    /// Known values of Type.
    /// </summary>
    public const string TypeSubscribed = "subscribed";
    public const string TypeUnsubscribed = "unsubscribed";
    public const string TypeUpgraded = "upgraded";
    public const string TypePaymentIncidentCleared = "incident_cleared";

    [JsonProperty("type")]
    public string Type { get; set; }

    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            {"Type", "Subscription Info Data"},
            {"Notification data type", Type},
        };
    }
}

public class TeacherInvitationData : NewsData {
    [JsonProperty("invite_id")]
    public string InviteId { get; set; }

    [JsonProperty("host_id")]
    public string TeacherId { get; set; }
    
    [JsonProperty("host_uid")]
    public string TeacherUserId { get; set; }

    [JsonProperty("host_name")]
    public string TeacherName { get; set; }

    /// <summary>
    /// Has no JsonProperty, unlike the host_ fields, so it is matched by its property name.
    /// </summary>
    public Instrument Instrument { get; set; }

    public override Dictionary<string, object> GetAnalyticsData()
    {
        return new Dictionary<string, object>
        {
            { "Type", "Teacher invitation" },
            { "Invite Id", InviteId },
            { "Teacher Id", TeacherId },
            { "Teacher user Id", TeacherUserId},
            { "Instrument Id", Instrument.ApiString() }
        };
    }
}
