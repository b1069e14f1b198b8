// The profile and what hangs on it: updates, settings, reminders, statistics, the picture,
// notifications and their topics, ratings and feedback, what's new, measurements.
using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Routes
    {
        static void Profile(Server server)
        {
            Store store = server.Store;

            server.On("POST", "/profile/update", r =>
            {
                User user = r.User;
                string email = r.Has("email") ? r.Str("email").Trim() : null;
                string username = r.Has("username") ? r.Str("username").Trim() : null;
                if (username == user.Username) username = null;
                if (email != null && string.Equals(email, user.Email, StringComparison.OrdinalIgnoreCase)) email = null;
                Reply invalid = CheckAccountFields(store, email, username, null, user);
                if (invalid != null)
                    return invalid;
                var changed = new JsonObject();
                if (email != null) { user.Email = email.ToLowerInvariant(); changed["email"] = user.Email; }
                if (username != null) { user.Username = username; changed["username"] = username; }
                if (r.Has("first_name")) user.FirstName = r.Str("first_name");
                if (r.Has("last_name")) user.LastName = r.Str("last_name");
                if (r.Has("hide_in_search")) user.HideInSearch = r.Bool("hide_in_search");
                if (changed.Count > 0)
                    store.Notify(user, "ProfileUpdated", changed);
                return Reply.Json(Views.Profile(store, user));
            });

            // An account made on a device gets its e-mail, username and password.
            server.On("POST", "/profile/updatedummy", r =>
            {
                User user = r.User;
                if (!user.Dummy)
                    return Reply.Error(400, "The account already has an email and a password");
                string email = (r.Str("email") ?? string.Empty).Trim();
                string username = (r.Str("username") ?? string.Empty).Trim();
                string password = r.Str("password") ?? string.Empty;
                Reply invalid = CheckAccountFields(store, email, username, password, user);
                if (invalid != null)
                    return invalid;
                user.Email = email;
                user.Username = username;
                user.SetPassword(password);
                user.Dummy = false;
                return Reply.Json(Views.Profile(store, user));
            });

            server.On("POST", "/profile/settings/daily_reminder", r =>
            {
                var days = r.Value("days") as JsonArray;
                if (days == null || days.Any(d => Views.Number(d) < 0 || Views.Number(d) > 6))
                    return Reply.Error(400, "'days' must list week days 0 to 6");
                r.User.ReminderDays = days.Select(d => (int)Views.Number(d)).Distinct().OrderBy(d => d).ToList();
                r.User.ReminderEnabled = r.Bool("enabled");
                return Reply.Ok();
            });

            server.On("POST", "/profile/claims-teacher", r =>
            {
                string answer = r.Required("answer");
                if (answer != "yes" && answer != "no" && answer != "ignored")
                    return Reply.Error(400, "The answer is yes, no or ignored");
                r.User.ClaimsTeacher = answer;
                return Reply.Ok();
            });

            server.On("GET", "/profile/stats", r => Reply.Json(new JsonObject { ["stats"] = Views.Stats(store, r.User) }));

            // A certificate goes out by mail, and this server sends none.
            server.On("POST", "/profile/certificate", r =>
            {
                if (r.Has("first_name")) r.User.FirstName = r.Str("first_name");
                if (r.Has("last_name")) r.User.LastName = r.Str("last_name");
                return Reply.Error(503, "No mail can be sent from this server");
            });

            server.On("POST", "/users/form/profile/picture", r =>
            {
                var picture = r.Files.Values.FirstOrDefault();
                if (picture == null || picture.Length == 0)
                    return Reply.Error(400, "No picture in the upload");
                r.User.Picture = picture;
                store.Notify(r.User, "ProfileUpdated", new JsonObject { ["image_updated"] = true });
                return Reply.Ok();
            });

            server.On("GET", "/profile/images/{id}", r =>
            {
                User user = store.FindUser(r["id"]);
                return user?.Picture == null ? Reply.Error(404, "No picture") : Reply.Bytes(user.Picture, "image/png");
            }, signedIn: false);

            // Notifications, newest first; "nt" (unix seconds) asks only for those made since.
            server.On("GET", "/notifications", r =>
            {
                DateTime since = r.Has("nt") ? DateTimeOffset.FromUnixTimeSeconds(r.Int("nt")).UtcDateTime : DateTime.MinValue;
                var list = store.Notifications.Where(n => n.UserId == r.User.Id && n.Created > since)
                    .OrderByDescending(n => n.Created).Take(50)
                    .Select(n => (JsonNode)new JsonObject
                    {
                        ["_id"] = n.Id,
                        ["uid"] = n.UserId,
                        ["type"] = n.Type,
                        ["created"] = Views.Date(n.Created),
                        ["read"] = n.Read.HasValue ? Views.Date(n.Read.Value) : null,
                        ["data"] = Views.Copy(n.Data),
                    }).ToArray();
                return Reply.Json(new JsonObject { ["notifications"] = new JsonArray(list) });
            });
            server.On("POST", "/notifications/mark_as_read", r =>
            {
                var ids = r.Strings("ids") ?? throw new BadRequest("'ids' is missing");
                foreach (var n in store.Notifications.Where(n => n.UserId == r.User.Id && ids.Contains(n.Id) && n.Read == null))
                    n.Read = DateTime.UtcNow;
                return Reply.Ok();
            });
            server.On("POST", "/notifications/mark_news_as_read", r =>
            {
                foreach (var n in store.Notifications.Where(n => n.UserId == r.User.Id && n.Type == "News" && n.Read == null))
                    n.Read = DateTime.UtcNow;
                return Reply.Ok();
            });
            server.On("PUT", "/notifications/topics", r =>
            {
                r.User.NotificationTopics = r.Strings("notification_topics") ?? throw new BadRequest("'notification_topics' is missing");
                return Reply.Ok();
            });
            server.On("POST", "/notifications/test", r =>
            {
                var data = new JsonObject { ["headline"] = r.Str("headline") ?? "Test notification" };
                string tags = r.Str("tags");
                if (!string.IsNullOrEmpty(tags))
                    data["tags"] = new JsonArray(tags.Split(',').Select(t => (JsonNode)t.Trim()).ToArray());
                store.Notify(r.User, "News", data);
                return Reply.Ok();
            });

            // Ratings of songs, missions, tasks and the daily lesson; the answer is the new average.
            Func<Request, string, Reply> rate = (r, id) =>
            {
                string type = r["type"];
                if (type != "song" && type != "mission" && type != "task" && type != "daily_lesson")
                    return Reply.Error(404, "Nothing of type " + type + " is rated");
                int value = r.Int("rating");
                if (value < 1 || value > 5)
                    return Reply.Error(400, "A rating is 1 to 5");
                store.Ratings.RemoveAll(x => x.UserId == r.User.Id && x.Type == type && x.TargetId == id);
                store.Ratings.Add(new Rating
                {
                    UserId = r.User.Id, Type = type, TargetId = id, Value = value,
                    Options = r.Value("options") is JsonArray o ? o.Select(x => (int)Views.Number(x)).ToList() : null,
                    Comment = r.Str("comment"),
                });
                var all = store.Ratings.Where(x => x.Type == type && x.TargetId == id).ToList();
                return Reply.Json(new JsonObject { ["avgRating"] = all.Average(x => x.Value), ["ratingsCount"] = all.Count });
            };
            server.On("POST", "/ratings/{type}/{id}", r => rate(r, r["id"]));
            server.On("POST", "/ratings/{type}", r => rate(r, null));
            server.On("GET", "/ratings", r =>
            {
                var byType = new JsonObject();
                foreach (var group in store.Ratings.Where(x => x.UserId == r.User.Id).GroupBy(x => x.Type))
                    byType[group.Key] = new JsonArray(group.Select(x => (JsonNode)new JsonObject { ["tid"] = x.TargetId, ["rating"] = x.Value }).ToArray());
                return Reply.Json(new JsonObject { ["ratings"] = byType });
            });
            server.On("POST", "/rating/feedback", r =>
            {
                r.User.Feedback.Add((JsonObject)Views.Copy(r.Body));
                return Reply.Ok();
            });

            server.On("POST", "/session/measurement/dsp", r =>
            {
                if (!r.Has("type"))
                    return Reply.Error(400, "'type' is missing");
                r.User.Measurements.Add((JsonObject)Views.Copy(r.Body));
                return Reply.Ok();
            });

            // No YouTube service is reachable from this server.
            server.On("GET", "/third_party_service_status", r => Reply.Json(new JsonObject
            {
                ["youtube_content_available"] = false,
                ["personal_youtube_content_available"] = false,
            }), signedIn: false);
            server.On("GET", "/youtube/data/search", r => Reply.Error(503, "No YouTube service is reachable from this server"));
            server.On("POST", "/audio-analysis", r => Reply.Error(503, "No audio analysis service is reachable from this server"));
            server.On("POST", "/transcriptions", r => Reply.Error(503, "No transcription service is reachable from this server"));

            server.On("POST", "/app/whatsnew", r => Reply.Json(new JsonObject
            {
                ["status"] = 200,
                ["messages"] = new JsonArray(store.WhatsNew.OrderByDescending(m => (string)m["time"]).Select(m => Views.Copy(m)).ToArray()),
            }), signedIn: false);

            server.On("GET", "/health", r => Reply.Json(new JsonObject { ["status"] = "ok", ["songs"] = store.Songs.Count, ["users"] = store.Users.Count }), signedIn: false);

            // The public sites the diagnostic page checks the Internet against (its ping_urls setting points here): no run
            // calls outside hosts, so this machine answers for them.
            server.On("GET", "/sites/{site}", r => Reply.Bytes(Encoding.UTF8.GetBytes(r["site"]), "text/plain; charset=utf-8"), signedIn: false);
        }
    }
}
