// Learning: the syllabus of each instrument and its versions, switching syllabus, onboarding, the
// saved progress, daily lessons (start, track, end), daily goals and the activity calendar.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Routes
    {
        const string MainVersion = "main";

        static void Learning(Server server)
        {
            Store store = server.Store;

            // A syllabus version: its missions and the songs its tasks play (and its skill tests). An unknown version is
            // answered with the main one only when the client asks for that ("default_to_main").
            server.On("POST", "/syllabus/{instrument}", r =>
            {
                Dictionary<string, JsonObject> versions;
                if (!store.Syllabi.TryGetValue(r["instrument"], out versions))
                    return Reply.Error(404, "No syllabus for " + r["instrument"]);
                string version = r.Str("version") ?? MainVersion;
                JsonObject syllabus;
                if (!versions.TryGetValue(version, out syllabus))
                {
                    if (!r.Bool("default_to_main"))
                        return Reply.Error(404, "No syllabus version " + version);
                    version = MainVersion;
                    syllabus = versions[MainVersion];
                }
                // With them the instrument's skill test songs: a skill test plays one of its category and level.
                var songs = SongIdsOf(syllabus).Distinct().Select(store.FindSong).Where(s => s != null)
                    .Concat(store.Songs.Where(s => s.Instrument == r["instrument"] && (string)s.Data["type"] == "PrivarenSkilltestSong"));
                return Reply.Json(new JsonObject
                {
                    ["version"] = version,
                    ["missions"] = Views.Copy(syllabus["missions"]),
                    ["songs"] = Views.Songs(store, songs, r.User),
                });
            });
            server.On("GET", "/syllabus/{syllabus_name}/versions", r =>
            {
                Dictionary<string, JsonObject> versions;
                if (!store.Syllabi.TryGetValue(r["syllabus_name"], out versions))
                    return Reply.Error(404, "No syllabus for " + r["syllabus_name"]);
                return Reply.Json(new JsonObject { ["versions"] = new JsonArray(versions.Keys.Where(v => v != MainVersion).Select(v => (JsonNode)v).ToArray()) });
            });

            server.On("POST", "/profile/syllabus/switch", r =>
            {
                string instrument = r.Required("syllabus").ToLowerInvariant();
                if (!store.Syllabi.ContainsKey(instrument))
                    return Reply.Error(404, "No syllabus for " + instrument);
                r.User.LastInstrument = instrument;
                return Reply.Ok();
            });
            server.On("POST", "/profile/onboarding", r =>
            {
                string instrument = r.Required("syllabus").ToLowerInvariant();
                if (!store.Syllabi.ContainsKey(instrument))
                    return Reply.Error(404, "No syllabus for " + instrument);
                r.User.Onboarded.Add(instrument);
                return Reply.Ok();
            });

            // The progress of the current syllabus: "tasks" and "songs" merge by id (a save sends the
            // changed ones), the other entries ("levels", ...) replace what was saved.
            server.On("POST", "/profile/update/progress", r =>
            {
                if (r.User.LastInstrument == null)
                    return Reply.Error(400, "No syllabus is chosen yet");
                var progress = r.User.Progress(r.User.LastInstrument);
                foreach (var entry in r.Body)
                {
                    if ((entry.Key == "tasks" || entry.Key == "songs") && entry.Value is JsonObject changed)
                    {
                        var saved = progress[entry.Key] as JsonObject ?? new JsonObject();
                        foreach (var item in changed)
                            saved[item.Key] = Views.Copy(item.Value);
                        progress[entry.Key] = saved;
                    }
                    else
                        progress[entry.Key] = Views.Copy(entry.Value);
                }
                return Reply.Ok();
            });

            // The daily lesson: its state goes back to the client with the profile ("daily_lesson_status").
            server.On("POST", "/profile/daily_lesson/start", r =>
            {
                r.User.DailyLesson = new JsonObject
                {
                    ["status"] = "started",
                    ["started"] = Views.Date(DateTime.UtcNow),
                    ["instrument"] = r.User.LastInstrument,
                    ["stages"] = Views.Copy(r.Value("stages")) ?? new JsonArray(),
                    ["runtime"] = 0,
                };
                return Reply.Ok();
            });
            server.On("POST", "/profile/daily_lesson/track", r =>
            {
                var lesson = r.User.DailyLesson;
                if (lesson == null || (string)lesson["status"] != "started")
                    return Reply.Error(409, "No daily lesson is running");
                string stage = r.Required("stage_key");
                double seconds = Math.Max(0, r.Double("time_delta"));
                lesson["runtime"] = Views.Number(lesson["runtime"]) + seconds;
                var progress = lesson["progress"] as JsonObject ?? new JsonObject();
                var stageProgress = progress[stage] as JsonObject ?? new JsonObject();
                stageProgress["runtime"] = Views.Number(stageProgress["runtime"]) + seconds;
                stageProgress["metrics"] = Views.Copy(r.Value("metrics"));
                if (r.Has("stage_path")) stageProgress["path"] = r.Int("stage_path");
                progress[stage] = stageProgress;
                lesson["progress"] = progress;
                AddPlayTime(r.User, (string)lesson["instrument"] ?? r.User.LastInstrument, seconds);
                return Reply.Ok();
            });
            server.On("POST", "/profile/daily_lesson/end", r =>
            {
                var lesson = r.User.DailyLesson;
                if (lesson == null || (string)lesson["status"] != "started")
                    return Reply.Error(409, "No daily lesson is running");
                lesson["status"] = "completed";
                lesson["ended"] = Views.Date(DateTime.UtcNow);
                return Reply.Ok();
            });

            // The daily goal of the last seven days, today first: stars gained, or the best score.
            server.On("POST", "/profile/daily_goal/{type}", r =>
            {
                string type = r["type"];
                if (type != "stars" && type != "highscore")
                    return Reply.Error(404, "No daily goal " + type);
                int goal = (int)Views.Number(store.Settings["daily_goals"]?[type] ?? 10);
                var today = DateTime.UtcNow.Date;
                var log = new JsonArray();
                int highscore = 0;
                var mine = store.Scores.Where(s => s.UserId == r.User.Id).ToList();
                foreach (var day in mine.GroupBy(s => s.Time.Date))
                    highscore = Math.Max(highscore, type == "stars" ? day.Sum(s => s.Stars) : day.Max(s => s.Points));
                for (int i = 0; i < 7; i++)
                {
                    var scores = mine.Where(s => s.Time.Date == today.AddDays(-i)).ToList();
                    int count = type == "stars" ? scores.Sum(s => s.Stars) : scores.Select(s => s.Points).DefaultIfEmpty(0).Max();
                    log.Add(new JsonObject { ["count"] = count, ["goal"] = goal });
                }
                return Reply.Json(new JsonObject
                {
                    ["start_month"] = today.Month,
                    ["start_day_month"] = today.Day,
                    ["log"] = log,
                    ["stats"] = new JsonObject { ["highscore"] = highscore },
                });
            });

            server.On("GET", "/profile/activity", r => Reply.Json(Activity(store, r.User)));
            server.On("GET", "/profile/activity/history", r =>
            {
                DateTime start, end;
                if (!DateTime.TryParseExact(r.Str("start_date"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                    || !DateTime.TryParseExact(r.Str("end_date"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
                    return Reply.Error(400, "'start_date' and 'end_date' are yyyy-MM-dd dates");
                var weeks = new JsonArray();
                for (DateTime monday = Monday(start); monday < end; monday = monday.AddDays(7))
                    weeks.Add(Week(store, r.User, monday));
                return Reply.Json(new JsonObject { ["weeks"] = weeks });
            });
            server.On("POST", "/profile/activity_goal", r =>
            {
                string type = r.Required("type");
                var goals = store.Settings["activity_goals"] as JsonObject;
                if (goals == null || !(goals[type] is JsonObject targets) || targets[r.Int("target_key").ToString(CultureInfo.InvariantCulture)] == null)
                    return Reply.Error(400, "No activity goal " + type + " " + r.Str("target_key"));
                r.User.ActivityGoalType = type;
                r.User.ActivityGoalTarget = r.Int("target_key");
                return Reply.Ok();
            });
        }

        static void AddPlayTime(User user, string instrument, double seconds)
        {
            var today = DateTime.UtcNow.Date;
            var entry = user.PlayTimes.FirstOrDefault(p => p.Day == today && p.Instrument == instrument);
            if (entry == null) user.PlayTimes.Add(entry = new PlayTime { Day = today, Instrument = instrument });
            entry.Seconds += seconds;
        }

        static DateTime Monday(DateTime day)
        {
            return day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));
        }

        /// <summary>What a player did on the days from..to (stars, seconds, notes), from the scores and play time.</summary>
        static JsonObject Hunk(Store store, User user, DateTime from, DateTime to)
        {
            var scores = store.Scores.Where(s => s.UserId == user.Id && s.Time >= from && s.Time < to).ToList();
            return new JsonObject
            {
                ["date"] = from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["stars"] = scores.Sum(s => s.Stars),
                ["time"] = (int)user.PlayTimes.Where(p => p.Day >= from && p.Day < to).Sum(p => p.Seconds),
                ["notes"] = scores.Sum(s => s.Notes),
                ["chords"] = 0,
            };
        }

        static JsonObject Week(Store store, User user, DateTime monday)
        {
            var week = Hunk(store, user, monday, monday.AddDays(7));
            week["week_number"] = ISOWeek.GetWeekOfYear(monday);
            week["active_days_target"] = (int)Views.Number(store.Settings["active_days_target"]);
            var days = new JsonObject();
            for (int i = 0; i < 7; i++)
                days[i.ToString(CultureInfo.InvariantCulture)] = Hunk(store, user, monday.AddDays(i), monday.AddDays(i + 1));
            week["days"] = days;
            return week;
        }

        /// <summary>
        /// The activity calendar (ActivityData): the weeks since the account was made (at most four),
        /// this week last, with the stored activity targets, daily goals and the player's weekly goal.
        /// </summary>
        static JsonObject Activity(Store store, User user)
        {
            var today = DateTime.UtcNow.Date;
            var thisMonday = Monday(today);
            var first = Monday(user.Created);
            var weeks = new JsonArray();
            for (var monday = first > thisMonday.AddDays(-21) ? first : thisMonday.AddDays(-21); monday <= thisMonday; monday = monday.AddDays(7))
                weeks.Add(Week(store, user, monday));
            int target = (int)Views.Number(store.Settings["active_days_target"]);
            var targets = store.Settings["activity_targets"] as JsonObject ?? new JsonObject();
            var goals = store.Settings["activity_goals"] as JsonObject ?? new JsonObject();
            var goalIndex = new JsonObject();
            foreach (var goal in goals)
                goalIndex[Views.EnumName(goal.Key)] = new JsonObject
                {
                    ["type"] = Views.EnumName(goal.Key),
                    ["targets"] = Views.Copy(goal.Value),
                    ["best"] = BestWeek(store, user, goal.Key),
                };
            int activeWeeks = 0;
            for (var monday = first; monday <= thisMonday; monday = monday.AddDays(7))
            {
                var week = Week(store, user, monday);
                int activeDays = ((JsonObject)week["days"]).Count(d => targets.Any(t => Views.Number(d.Value[HunkKey(t.Key)]) >= Views.Number(t.Value)));
                if (activeDays >= target) activeWeeks++;
            }
            return new JsonObject
            {
                ["daily_goals"] = new JsonObject(targets.Select(t => new KeyValuePair<string, JsonNode>(Views.EnumName(t.Key), new JsonObject
                {
                    ["target"] = Views.Number(t.Value),
                    ["best"] = BestDay(store, user, t.Key),
                    ["is_enabled"] = true,
                }))),
                ["activity_targets"] = new JsonObject(targets.Select(t => new KeyValuePair<string, JsonNode>(Views.EnumName(t.Key), (int)Views.Number(t.Value)))),
                ["active_days_target"] = target,
                ["current_day"] = (int)(today - thisMonday).TotalDays,
                ["current_week"] = ISOWeek.GetWeekOfYear(today),
                ["current_date"] = today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["active_weeks_total"] = activeWeeks,
                ["activity_earliest_date"] = first.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["weeks"] = weeks,
                ["activity_goal"] = new JsonObject { ["type"] = Views.EnumName(user.ActivityGoalType), ["target_key"] = user.ActivityGoalTarget },
                ["activity_goals"] = goalIndex,
            };
        }

        /// <summary>The field of an activity day that an activity type counts (ActivityData.ActivityHunk).</summary>
        static string HunkKey(string type)
        {
            return type == "time" ? "time" : type == "notes" ? "notes" : type == "chords" ? "chords" : "stars";
        }

        static int BestDay(Store store, User user, string type)
        {
            int best = 0;
            for (var day = user.Created.Date; day <= DateTime.UtcNow.Date; day = day.AddDays(1))
                best = Math.Max(best, (int)Views.Number(Hunk(store, user, day, day.AddDays(1))[HunkKey(type)]));
            return best;
        }

        static int BestWeek(Store store, User user, string type)
        {
            int best = 0;
            for (var monday = Monday(user.Created); monday <= DateTime.UtcNow.Date; monday = monday.AddDays(7))
                best = Math.Max(best, (int)Views.Number(Hunk(store, user, monday, monday.AddDays(7))[HunkKey(type)]));
            return best;
        }
    }
}
