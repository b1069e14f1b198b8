// What the game's server stand-in answers about a user, a song or a collection, in the JSON field
// names the client reads (Profile, Song, FriendProfile, CollectionEntry, ProfileStats, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class Views
    {
        /// <summary>The instruments as the client's Instrument enum names them.</summary>
        public static string EnumName(string instrument)
        {
            return string.IsNullOrEmpty(instrument) ? instrument : char.ToUpperInvariant(instrument[0]) + instrument.Substring(1).ToLowerInvariant();
        }

        public static string Date(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        public static JsonNode Copy(JsonNode node)
        {
            return node == null ? null : JsonNode.Parse(node.ToJsonString());
        }

        /// <summary>The signed-in user's profile, as ProfileManager parses the /profile answer.</summary>
        public static JsonObject Profile(Store store, User user)
        {
            string instrument = user.LastInstrument;
            var profile = new JsonObject
            {
                ["_id"] = user.Id,
                ["email"] = user.Email,
                ["username"] = user.Username,
                ["first_name"] = user.FirstName,
                ["last_name"] = user.LastName,
                ["group"] = user.Group,
                ["dummy"] = user.Dummy,
                ["is_admin"] = user.IsAdmin,
                ["last_used_instrument"] = instrument ?? "none",
                ["daily_lesson_status"] = Copy(user.DailyLesson),
                ["notPublic"] = user.HideInSearch,
                ["is_student"] = store.Invites.Any(i => i.Accepted && i.StudentUserId == user.Id),
                ["premium"] = Copy(user.Premium) ?? new JsonObject(),
                ["currentSyllabusData"] = instrument == null ? new JsonObject() : Copy(user.Progress(instrument)),
                ["settings"] = new JsonObject
                {
                    ["daily_reminder"] = new JsonObject
                    {
                        ["enabled"] = user.ReminderEnabled,
                        ["days"] = new JsonArray(user.ReminderDays.Select(d => (JsonNode)d).ToArray()),
                    },
                },
                ["onboarding_completed"] = new JsonObject(user.Onboarded.Select(i => new KeyValuePair<string, JsonNode>(i, true))),
                ["stats"] = Stats(store, user),
                ["config"] = Copy(store.Settings["config"]) ?? new JsonObject(),
                ["disabled_features"] = new JsonArray(user.DisabledFeatures.Select(f => (JsonNode)f).ToArray()),
            };
            if (user.NotificationTopics != null)
                profile["notification_topics"] = new JsonArray(user.NotificationTopics.Select(t => (JsonNode)t).ToArray());
            if (user.ClaimsTeacher != null)
                profile["claims_teacher"] = new JsonObject { ["answer"] = user.ClaimsTeacher };
            if (user.TeacherId != null)
            {
                profile["tid"] = user.TeacherId;
                profile["teacher_profile"] = Copy(user.TeacherProfile);
            }
            return profile;
        }

        /// <summary>
        /// The player's statistics by instrument (ProfileStats.InstrumentStats), computed from the scores
        /// and practice sessions the client sent, the saved syllabus progress and the tracked play time.
        /// Stars run 0 to 4; 4 is a gold star, the others count as silver.
        /// </summary>
        public static JsonObject Stats(Store store, User user)
        {
            var scores = store.Scores.Where(s => s.UserId == user.Id).ToList();
            var instruments = scores.Select(s => s.Instrument)
                .Concat(user.SyllabusData.Keys)
                .Concat(user.PlayTimes.Select(p => p.Instrument))
                .Where(i => i != null).Distinct();
            var stats = new JsonObject();
            foreach (string instrument in instruments)
            {
                var best = scores.Where(s => s.Instrument == instrument)
                    .GroupBy(s => s.SongId + "/" + s.Part).Select(g => g.Max(s => s.Stars)).ToList();
                var tasks = user.Progress(instrument)["tasks"] as JsonObject ?? new JsonObject();
                var taskStars = tasks.Select(t => Number(t.Value?["stars"])).ToList();
                var practice = store.Practice.Where(p => p.UserId == user.Id && store.FindSong(p.SongId)?.Instrument == instrument).ToList();
                stats[EnumName(instrument)] = new JsonObject
                {
                    ["song_stars_gained"] = new JsonObject { ["silver"] = best.Sum(b => Math.Min(b, 3)), ["gold"] = best.Count(b => b >= 4) },
                    ["syllabus_stars_gained"] = new JsonObject { ["silver"] = taskStars.Sum(b => Math.Min((int)b, 3)), ["gold"] = taskStars.Count(b => b >= 4) },
                    ["tasks_completed"] = tasks.Count(t => Number(t.Value?["completion"]) >= 1),
                    ["play_time"] = (int)user.PlayTimes.Where(p => p.Instrument == instrument).Sum(p => p.Seconds),
                    ["practice_time"] = (int)practice.Sum(p => p.Seconds),
                    ["notes_green"] = scores.Where(s => s.Instrument == instrument).Sum(s => s.Notes) + practice.Sum(p => p.CorrectEvents),
                    ["chords_green"] = 0,
                    ["chords_green_per_kind"] = new JsonObject(),
                };
            }
            return stats;
        }

        /// <summary>A number sent as a number or as text (the client sends task completion as invariant text).</summary>
        public static double Number(JsonNode node)
        {
            if (node is JsonValue v)
            {
                if (v.TryGetValue(out double d)) return d;
                if (v.TryGetValue(out string s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                if (v.TryGetValue(out bool b)) return b ? 1 : 0;
            }
            return 0;
        }

        /// <summary>The skill levels of a user on an instrument ("Knowledge", "Lead", "Rhythm"), from the saved progress.</summary>
        public static JsonObject Levels(User user, string instrument)
        {
            var levels = new JsonObject();
            var saved = user.Progress(instrument)["levels"] as JsonObject;
            foreach (string skill in new[] { "Knowledge", "Lead", "Rhythm" })
                levels[skill] = saved == null ? 0 : Number(saved[skill]);
            return levels;
        }

        /// <summary>The player's level on an instrument by the client's rule (Profile.CalculateMasterLevel).</summary>
        public static double MasterLevel(User user, string instrument)
        {
            var levels = Levels(user, instrument);
            double knowledge = (double)levels["Knowledge"], lead = (double)levels["Lead"], rhythm = (double)levels["Rhythm"];
            double level = (lead + rhythm) / 2;
            if (level == 0) return knowledge;
            return instrument == "bass" ? rhythm : level;
        }

        /// <summary>Another player as lists of friends, search results and leaderboards show them.</summary>
        public static JsonObject Friend(User viewer, User user, string instrument)
        {
            return new JsonObject
            {
                ["_id"] = user.Id,
                ["username"] = user.Username,
                ["following"] = viewer != null && viewer.Following.Contains(user.Id),
                ["levels"] = instrument == null ? new JsonObject() : Levels(user, instrument),
                ["notPublic"] = user.HideInSearch,
            };
        }

        public static JsonObject PublicUser(Store store, User viewer, string userId)
        {
            User user = store.FindUser(userId);
            if (user == null) return null;
            return new JsonObject
            {
                ["_id"] = user.Id,
                ["username"] = user.Username,
                ["is_private"] = user.HideInSearch,
                ["is_bonded"] = viewer != null && (viewer.Following.Contains(user.Id) || user.Following.Contains(viewer.Id)),
            };
        }

        /// <summary>
        /// A song as the client's Song reads it, with what the store knows of it: its ratings, how
        /// often it was played, its owner. The audio links are left to the client, which points them
        /// at /songs/audio/ogg/{id} and /songs/audio/preview/ogg/{id}.
        /// </summary>
        public static JsonObject Song(Store store, SongRecord song, User viewer)
        {
            var json = (JsonObject)Copy(song.Data);
            var ratings = store.Ratings.Where(r => r.Type == "song" && r.TargetId == song.Id).ToList();
            json["audio"] = song.Audio != null;
            json["meta"] = new JsonObject
            {
                ["avgRating"] = ratings.Count == 0 ? 0 : ratings.Average(r => r.Value),
                ["ratingsCount"] = ratings.Count,
                ["playCount"] = store.Scores.Count(s => s.SongId == song.Id),
                ["isLicensed"] = (bool?)song.Data["meta"]?["isLicensed"] ?? false,
            };
            if (song.Owner != null)
            {
                json["owner_username"] = store.FindUser(song.Owner)?.Username;
                json["owner_data"] = PublicUser(store, viewer, song.Owner);
            }
            return json;
        }

        /// <summary>Songs a user may see: the public ones and the user's own.</summary>
        public static IEnumerable<SongRecord> VisibleSongs(Store store, User viewer)
        {
            return store.Songs.Where(s => s.Public || (viewer != null && s.Owner == viewer.Id));
        }

        /// <summary>A collection as CollectionEntry reads it: its id and its details.</summary>
        public static JsonObject CollectionEntry(Store store, Collection c, User viewer)
        {
            var details = new JsonObject
            {
                ["_id"] = c.Id,
                ["title"] = c.Title,
                ["description"] = c.Description,
                ["created"] = Date(c.Created),
                ["instrument"] = c.Instrument,
                ["owner"] = c.Owner,
                ["public"] = c.Public,
                ["origin"] = c.Owner == null ? "Admin_pages" : "User",
                ["show_title"] = true,
                ["type"] = c.Type,
            };
            if (c.LinkTarget != null) details["link_target"] = c.LinkTarget;
            if (c.Owner != null)
            {
                details["owner_username"] = store.FindUser(c.Owner)?.Username;
                details["owner_data"] = PublicUser(store, viewer, c.Owner);
            }
            return new JsonObject { ["id"] = c.Id, ["details"] = details };
        }

        /// <summary>Collection items as CollectionSongWithDetailsOrTaskWithDetailsDTO reads them.</summary>
        public static JsonArray SongItems(Store store, IEnumerable<SongRecord> songs, User viewer)
        {
            return new JsonArray(songs.Select(s => (JsonNode)new JsonObject
            {
                ["id"] = s.Id,
                ["type"] = "Song",
                ["details"] = Song(store, s, viewer),
            }).ToArray());
        }

        public static JsonArray Songs(Store store, IEnumerable<SongRecord> songs, User viewer)
        {
            return new JsonArray(songs.Select(s => (JsonNode)Song(store, s, viewer)).ToArray());
        }
    }
}
