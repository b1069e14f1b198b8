// Teachers and students: enrolling as a teacher, inviting students (who accept or refuse), the
// teacher's students and their assignments, the student's teachers and assignments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Routes
    {
        static void Teachers(Server server)
        {
            Store store = server.Store;

            server.On("POST", "/teacher", r =>
            {
                string email = r.Str("email");
                if (email != null && !EmailShape.IsMatch(email.Trim()))
                    return Reply.Json(new JsonObject { ["email"] = "unacceptable" }, 400);
                var teaches = r.Strings("teaches") ?? new List<string>();
                if (teaches.Count == 0)
                    return Reply.Error(400, "'teaches' names no instrument");
                User user = r.User;
                if (r.Has("first_name")) user.FirstName = r.Str("first_name");
                if (r.Has("last_name")) user.LastName = r.Str("last_name");
                user.TeacherId = user.TeacherId ?? store.NewId();
                user.ClaimsTeacher = "yes";
                user.TeacherProfile = new JsonObject
                {
                    // The enrolled teacher may invite students: the one entitlement the client reads (IsTeacher).
                    ["entitlements"] = "invite_students",
                    ["supportedInstruments"] = new JsonArray(teaches.Where(store.Syllabi.ContainsKey).Select(t => (JsonNode)Views.EnumName(t)).ToArray()),
                    ["teaches"] = new JsonArray(teaches.Select(t => (JsonNode)t).ToArray()),
                    ["worksAs"] = Views.Copy(r.Value("works_as")) ?? new JsonArray(),
                    ["school"] = r.Str("school") ?? string.Empty,
                    ["wantsStudents"] = r.Bool("wants_students"),
                };
                return Reply.Json(new JsonObject { ["tid"] = user.TeacherId });
            });

            Func<Request, string, User> teacherOf = (r, tid) => r.User.TeacherId != null && r.User.TeacherId == tid ? r.User : null;
            // A student of the signed-in teacher (an accepted invitation: the first, where he accepted one for each of several
            // instruments).
            Func<Request, Invite> studentOf = r => store.Invites.FirstOrDefault(i => i.Accepted && i.TeacherUserId == r.User.Id && i.StudentUserId == r["uid"]);

            server.On("GET", "/teacher/{tid}/students", r =>
            {
                if (teacherOf(r, r["tid"]) == null)
                    return Reply.Error(404, "No such teacher");
                var students = store.Invites.Where(i => i.Accepted && i.TeacherUserId == r.User.Id).GroupBy(i => i.StudentUserId)
                    .Select(g => (JsonNode)Student(store, g.First())).ToArray();
                return Reply.Json(new JsonObject { ["students"] = new JsonArray(students) });
            });
            // A student's page asks with his progression through the syllabus ("progression=prelinked").
            server.On("GET", "/student/{uid}", r =>
            {
                Invite student = studentOf(r);
                return student == null ? Reply.Error(404, "No such student") : Reply.Json(Student(store, student, r.Has("progression")));
            });
            server.On("POST", "/student/{uid}/instrument", r =>
            {
                Invite student = studentOf(r);
                if (student == null)
                    return Reply.Error(404, "No such student");
                string instrument = r.Required("instrument").ToLowerInvariant();
                if (!store.Syllabi.ContainsKey(instrument))
                    return Reply.Error(400, "No syllabus for " + instrument);
                student.Instrument = instrument;
                return Reply.Json(Student(store, student, r.Has("progression")));
            });
            server.On("POST", "/student/{uid}/name", r =>
            {
                Invite student = studentOf(r);
                if (student == null)
                    return Reply.Error(404, "No such student");
                student.StudentName = r.Required("name");
                return Reply.Ok();
            });
            server.On("DELETE", "/student/{uid}", r =>
            {
                Invite student = studentOf(r);
                if (student == null)
                    return Reply.Error(404, "No such student");
                store.Invites.RemoveAll(i => i.TeacherUserId == student.TeacherUserId && i.StudentUserId == student.StudentUserId);
                return Reply.Ok();
            });
            server.On("GET", "/student/{uid}/songs", r =>
            {
                if (studentOf(r) == null)
                    return Reply.Error(404, "No such student");
                string q = r.Str("q") ?? string.Empty, instrument = (r.Str("i") ?? "guitar").ToLowerInvariant();
                var songs = store.Songs.Where(s => s.Public && s.Instrument == instrument
                    && (s.Title.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 || (s.Artist ?? string.Empty).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Where(s => !r.Bool("a") || s.Audio != null).Take(20);
                return Reply.Json(new JsonObject { ["songs"] = Views.Songs(store, songs, r.User) });
            });

            // An assignment: collect stars, master a mission or play a song a number of times.
            server.On("POST", "/student/{uid}/assignment", r =>
            {
                Invite student = studentOf(r);
                if (student == null)
                    return Reply.Error(404, "No such student");
                var a = new Assignment
                {
                    Id = store.NewId(),
                    TeacherUserId = r.User.Id,
                    StudentUserId = student.StudentUserId,
                    Kind = r.Required("kind"),
                    Instrument = (r.Str("instrument") ?? student.Instrument).ToLowerInvariant(),
                    Notes = r.Str("notes"),
                    Created = DateTime.UtcNow,
                };
                switch (a.Kind)
                {
                    case "collect_stars": a.Stars = r.Int("stars"); if (a.Stars <= 0) return Reply.Error(400, "'stars' must be above 0"); break;
                    case "master_mission": a.MissionId = r.Required("mission_id"); a.MissionCategory = r.Str("mission_category"); break;
                    case "play_song":
                        a.SongId = r.Required("song_id"); a.Times = Math.Max(1, r.Int("times", 1));
                        if (store.FindSong(a.SongId) == null) return Reply.Error(404, "No such song");
                        break;
                    default: return Reply.Error(400, "No assignment kind " + a.Kind);
                }
                store.Assignments.Add(a);
                store.Notify(store.FindUser(a.StudentUserId), "News", new JsonObject
                {
                    ["assignment_id"] = a.Id,
                    ["headline"] = r.User.Username + " gave you an assignment: " + AssignmentTitle(store, a),
                });
                return Reply.Json(AssignmentJson(store, a));
            });
            server.On("POST", "/student/{uid}/assignments/{assignment_id}", r =>
            {
                Assignment a = store.Assignments.FirstOrDefault(x => x.Id == r["assignment_id"] && x.StudentUserId == r["uid"] && x.TeacherUserId == r.User.Id);
                if (a == null)
                    return Reply.Error(404, "No such assignment");
                if (!r.Bool("remove"))
                    return Reply.Error(400, "Only removing an assignment is asked here");
                store.Assignments.Remove(a);
                return Reply.Ok();
            });

            // Invitations: by e-mail or username, one an instrument; the invitee is told and accepts or refuses by code.
            server.On("POST", "/teacher/{tid}/student", r =>
            {
                if (teacherOf(r, r["tid"]) == null)
                    return Reply.Error(404, "No such teacher");
                User invitee = store.FindByEmailOrUsername(r.Required("invitee"));
                if (invitee == null || invitee == r.User)
                    return Reply.Error(404, "No such user");
                string instrument = (r.Str("instrument") ?? "guitar").ToLowerInvariant();
                if (store.Invites.Any(i => i.TeacherUserId == r.User.Id && i.StudentUserId == invitee.Id && i.Instrument == instrument))
                    return Reply.Error(409, "Already invited");
                var invite = new Invite { Code = store.NewId(), TeacherUserId = r.User.Id, StudentUserId = invitee.Id, Instrument = instrument };
                store.Invites.Add(invite);
                store.Notify(invitee, "News", new JsonObject
                {
                    ["invite_id"] = invite.Code,
                    ["host_id"] = r.User.TeacherId,
                    ["host_uid"] = r.User.Id,
                    ["host_name"] = r.User.Username,
                    ["instrument"] = Views.EnumName(instrument),
                    ["headline"] = r.User.Username + " invited you to be their student",
                });
                return Reply.Ok();
            });
            Func<Request, Invite> invitation = r => store.Invites.FirstOrDefault(i => i.Code == r["code"] && i.StudentUserId == r.User.Id && !i.Accepted);
            server.On("GET", "/invite/{code}", r =>
            {
                Invite invite = invitation(r);
                if (invite == null) return Reply.Error(404, "No such invitation");
                invite.Accepted = true;
                return Reply.Ok();
            });
            server.On("DELETE", "/invite/{code}", r =>
            {
                Invite invite = invitation(r);
                if (invite == null) return Reply.Error(404, "No such invitation");
                store.Invites.Remove(invite);
                return Reply.Ok();
            });
            server.On("DELETE", "/teacher/{tid}", r =>
            {
                User teacher = store.Users.FirstOrDefault(u => u.TeacherId == r["tid"]);
                int removed = teacher == null ? 0 : store.Invites.RemoveAll(i => i.TeacherUserId == teacher.Id && i.StudentUserId == r.User.Id);
                return removed == 0 ? Reply.Error(404, "No such teacher of yours") : Reply.Ok();
            });

            // The student's teachers: accepted ones with their instruments, invitations pending by instrument (none: null,
            // as the client reads a teacher with pending invitations by it being there).
            server.On("GET", "/teachers", r =>
            {
                var teachers = store.Invites.Where(i => i.StudentUserId == r.User.Id).GroupBy(i => i.TeacherUserId).Select(g =>
                {
                    User teacher = store.FindUser(g.Key);
                    var pending = g.Where(i => !i.Accepted).Select(i => new KeyValuePair<string, JsonNode>(Views.EnumName(i.Instrument), i.Code)).ToList();
                    return (JsonNode)new JsonObject
                    {
                        ["tid"] = teacher.TeacherId,
                        ["name"] = teacher.FirstName != null ? (teacher.FirstName + " " + teacher.LastName).Trim() : teacher.Username,
                        ["instruments"] = new JsonArray(g.Where(i => i.Accepted).Select(i => (JsonNode)Views.EnumName(i.Instrument)).ToArray()),
                        ["pending"] = pending.Count == 0 ? null : new JsonObject(pending),
                        ["avatar"] = teacher.Picture == null ? null : r.BaseAddress + "/profile/images/" + teacher.Id,
                    };
                }).ToArray();
                return Reply.Json(new JsonObject { ["teachers"] = new JsonArray(teachers) });
            });

            server.On("POST", "/assignments", r => Reply.Json(new JsonObject
            {
                ["assignments"] = new JsonArray(store.Assignments.Where(a => a.StudentUserId == r.User.Id)
                    .Where(a => store.Invites.Any(i => i.Accepted && i.TeacherUserId == a.TeacherUserId && i.StudentUserId == a.StudentUserId))
                    .OrderByDescending(a => a.Created).Select(a => (JsonNode)AssignmentJson(store, a)).ToArray()),
            }));
        }

        static JsonObject Student(Store store, Invite invite, bool withProgression = false)
        {
            User user = store.FindUser(invite.StudentUserId);
            var instruments = user.SyllabusData.Keys.Append(invite.Instrument).Concat(store.Invites
                .Where(i => i.Accepted && i.TeacherUserId == invite.TeacherUserId && i.StudentUserId == invite.StudentUserId).Select(i => i.Instrument)).Distinct().ToList();
            var student = new JsonObject
            {
                ["uid"] = user.Id,
                ["username"] = user.Username,
                ["name"] = invite.StudentName ?? user.Username,
                ["instrument"] = Views.EnumName(invite.Instrument),
                ["instruments"] = new JsonArray(instruments.Select(i => (JsonNode)Views.EnumName(i)).ToArray()),
                ["level"] = Views.MasterLevel(user, invite.Instrument),
                ["avatar"] = null,
                ["active_time"] = new JsonArray(user.PlayTimes.GroupBy(p => p.Instrument)
                    .Select(g => (JsonNode)new JsonObject { [g.Key] = (int)g.Sum(p => p.Seconds) }).ToArray()),
                ["assignments"] = new JsonArray(store.Assignments.Where(a => a.StudentUserId == user.Id && a.TeacherUserId == invite.TeacherUserId)
                    .Select(a => (JsonNode)AssignmentJson(store, a)).ToArray()),
            };
            if (withProgression) student["progression"] = Progression(store, user, invite.Instrument);
            return student;
        }

        /// <summary>
        /// A student's progression through the instrument's syllabus, as the teacher's pages read it
        /// (GuitarFreaksMissionCollection): [tree], a tree being [mission, [tree, ...]]: a mission, then the trees of the
        /// missions it unlocks (missions that nothing unlocks hang under the first). Each mission with its tasks' saved
        /// completion and stars, locked as the client's chain has it (Syllabus.LoadMissionProgress): a task with saved
        /// progress or an onboarding task opens the next one, a mission set "Unlocked" opens its first.
        /// </summary>
        static JsonArray Progression(Store store, User user, string instrument)
        {
            Dictionary<string, JsonObject> versions;
            if (!store.Syllabi.TryGetValue(instrument, out versions) || !(versions[MainVersion]["missions"] is JsonObject missions) || missions.Count == 0)
                return new JsonArray(new JsonArray());
            JsonObject syllabusData = user.Progress(instrument);
            var saved = syllabusData["tasks"] as JsonObject ?? new JsonObject();
            var songs = syllabusData["songs"] as JsonObject ?? new JsonObject();
            var unlockedByOthers = missions.SelectMany(m => (m.Value["unlocks"] as JsonArray ?? new JsonArray()).Select(u => (string)u)).ToHashSet();
            var roots = missions.Where(m => !unlockedByOthers.Contains(m.Key)).Select(m => m.Key).ToList();
            if (roots.Count == 0) roots.Add(missions.First().Key);
            bool open = true;
            Func<string, List<string>, JsonArray> tree = null;
            tree = (id, path) =>
            {
                var mission = (JsonObject)missions[id];
                if ((string)mission["startState"] == "Unlocked") open = true;
                var tasks = new JsonArray();
                bool? firstOpen = null;
                foreach (JsonObject task in (mission["tasks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    string taskId = (string)task["id"], song = (string)task["song"];
                    JsonNode progress = saved[taskId];
                    bool onboarding = (string)task["type"] == "onboarding", taskOpen = onboarding || progress != null || open;
                    open = onboarding || progress != null;
                    firstOpen = firstOpen ?? taskOpen;
                    int stars = (int)Views.Number(progress?["stars"]);
                    var row = new JsonObject
                    {
                        ["sid"] = song,
                        ["title"] = (string)task["title"],
                        ["max_stars"] = song == null ? 0 : 3,
                        ["no_data"] = progress == null && !onboarding,
                        ["completion"] = onboarding ? (user.Onboarded.Contains(instrument) ? 1 : 0) : Math.Min(1, Views.Number(progress?["completion"])),
                        ["stars"] = Math.Min(3, stars),
                        ["gold"] = stars > 3,
                    };
                    // The song's parts, as its saved stars by segment.
                    int part = 1;
                    foreach (var segment in (song == null ? null : songs[song] as JsonObject) ?? new JsonObject())
                    {
                        int partStars = (int)Views.Number(segment.Value?["stars"]);
                        row["part_" + part++] = new JsonObject { ["stars"] = Math.Min(3, partStars), ["gold"] = partStars > 3 };
                    }
                    tasks.Add(row);
                }
                var rows = tasks.OfType<JsonObject>().ToList();
                var node = new JsonArray(new JsonObject
                {
                    ["id"] = id,
                    ["category"] = (string)mission["category"],
                    ["title"] = (string)mission["title"],
                    ["completion"] = rows.Count == 0 ? 0 : rows.Average(t => (double)t["completion"]),
                    ["locked"] = firstOpen.HasValue ? !firstOpen.Value : (string)mission["startState"] == "Locked",
                    ["max_stars"] = rows.Sum(t => (int)t["max_stars"]),
                    ["stars"] = rows.Sum(t => (int)t["stars"]),
                    ["gold"] = rows.Count(t => (bool)t["gold"]),
                    ["has_songs"] = rows.Any(t => t["sid"] != null),
                    ["details"] = tasks,
                });
                bool after = open;
                var children = (mission["unlocks"] as JsonArray ?? new JsonArray()).Select(u => (string)u)
                    .Where(c => missions.ContainsKey(c) && !path.Contains(c)).ToList();
                if (path.Count == 0) children.AddRange(roots.Skip(1));
                var subtrees = new JsonArray();
                foreach (string child in children)
                {
                    // Each child goes on from the state this mission's last task left.
                    open = after;
                    subtrees.Add(tree(child, path.Append(id).ToList()));
                }
                if (subtrees.Count > 0) node.Add(subtrees);
                return node;
            };
            return new JsonArray(tree(roots[0], new List<string>()));
        }

        static string AssignmentTitle(Store store, Assignment a)
        {
            switch (a.Kind)
            {
                case "collect_stars": return "Collect " + a.Stars + " stars";
                case "master_mission": return "Master the mission " + a.MissionId;
                default: return "Play " + store.FindSong(a.SongId)?.Title + " " + a.Times + (a.Times == 1 ? " time" : " times");
            }
        }

        /// <summary>An assignment with its completion, computed from what the student did since it was given.</summary>
        static JsonObject AssignmentJson(Store store, Assignment a)
        {
            User student = store.FindUser(a.StudentUserId);
            var since = store.Scores.Where(s => s.UserId == a.StudentUserId && s.Time >= a.Created).ToList();
            double completion;
            string[] link = null;
            switch (a.Kind)
            {
                case "collect_stars":
                    completion = (double)since.Where(s => s.Instrument == a.Instrument).Sum(s => s.Stars) / a.Stars;
                    break;
                case "master_mission":
                    var tasks = (student.Progress(a.Instrument)["tasks"] as JsonObject) ?? new JsonObject();
                    var missionTasks = MissionTaskIds(store, a.Instrument, a.MissionId);
                    completion = missionTasks.Count == 0 ? 0 : missionTasks.Average(t => Math.Min(1, Views.Number(tasks[t]?["completion"])));
                    link = new[] { "Mission", a.MissionId };
                    break;
                default:
                    completion = (double)since.Count(s => s.SongId == a.SongId && s.Finished) / a.Times;
                    link = new[] { "Song", a.SongId };
                    break;
            }
            completion = Math.Min(1, completion);
            return new JsonObject
            {
                ["_id"] = a.Id,
                ["assignor_name"] = store.FindUser(a.TeacherUserId)?.Username,
                ["title"] = AssignmentTitle(store, a),
                ["completion"] = completion,
                ["created"] = Views.Date(a.Created),
                ["completed"] = completion >= 1 ? Views.Date(since.Select(s => s.Time).DefaultIfEmpty(DateTime.UtcNow).Max()) : null,
                ["instrument"] = Views.EnumName(a.Instrument),
                ["notes"] = a.Notes,
                ["needs_attention"] = completion < 1,
                ["link"] = link == null ? null : new JsonArray(link.Select(x => (JsonNode)x).ToArray()),
            };
        }

        static List<string> MissionTaskIds(Store store, string instrument, string missionId)
        {
            Dictionary<string, JsonObject> versions;
            if (!store.Syllabi.TryGetValue(instrument, out versions))
                return new List<string>();
            var mission = versions[MainVersion]["missions"]?[missionId];
            return mission == null ? new List<string>() : ((JsonArray)mission["tasks"]).Select(t => (string)t["id"]).ToList();
        }
    }
}
