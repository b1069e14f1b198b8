// The game's server stand-in keeps everything in memory: the accounts and their sessions, the
// songs (seeded from data/songs.json with their score files and WAV audio, plus the songs users
// upload), collections, syllabi, plans, scores, notifications, ratings, teachers and assignments.
// Nothing is written to disk; a restart starts again from the seed data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed class Store
    {
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        int nextId;

        public readonly List<User> Users = new List<User>();
        public readonly List<SongRecord> Songs = new List<SongRecord>();
        public readonly List<Collection> Collections = new List<Collection>();
        public readonly List<CollectionGroup> Groups = new List<CollectionGroup>();
        public readonly List<JsonObject> Plans = new List<JsonObject>();
        public readonly List<JsonObject> WhatsNew = new List<JsonObject>();
        public readonly List<Challenge> Challenges = new List<Challenge>();
        public readonly List<Score> Scores = new List<Score>();
        public readonly List<PracticeStatistic> Practice = new List<PracticeStatistic>();
        public readonly List<Notification> Notifications = new List<Notification>();
        public readonly List<Rating> Ratings = new List<Rating>();
        public readonly List<Invite> Invites = new List<Invite>();
        public readonly List<Assignment> Assignments = new List<Assignment>();
        /// <summary>The syllabus of each instrument by version ("main" first): the missions as the client reads them.</summary>
        public readonly Dictionary<string, Dictionary<string, JsonObject>> Syllabi = new Dictionary<string, Dictionary<string, JsonObject>>();
        /// <summary>One-time tokens for the account web pages (/token/new).</summary>
        public readonly Dictionary<string, string> WebTokens = new Dictionary<string, string>();
        /// <summary>The content CDN's files made for the run (data/cdn), by path ("onboarding/tuningTutorials.json").</summary>
        public readonly Dictionary<string, byte[]> CdnFiles = new Dictionary<string, byte[]>();
        /// <summary>Stored settings: the A/B groups handed out in turn, features off for every account, the profile's "config", activity targets.</summary>
        public JsonObject Settings = new JsonObject();

        public static Store Load(string dataFolder)
        {
            var store = new Store();
            store.Seed(dataFolder);
            return store;
        }

        public string NewId()
        {
            nextId++;
            return DateTime.UtcNow.Ticks.ToString("x12").Substring(0, 12) + nextId.ToString("x12");
        }

        void Seed(string folder)
        {
            Settings = (JsonObject)ReadJson(folder, "settings.json");
            foreach (JsonObject song in (JsonArray)ReadJson(folder, "songs.json"))
            {
                var record = new SongRecord
                {
                    Id = (string)song["_id"],
                    Data = song,
                    File = File.ReadAllBytes(Path.Combine(folder, (string)song["file"])),
                    Audio = song["audio_file"] == null ? null : File.ReadAllBytes(Path.Combine(folder, (string)song["audio_file"])),
                    Lyrics = song["lyrics_file"] == null ? null : File.ReadAllBytes(Path.Combine(folder, (string)song["lyrics_file"])),
                };
                song.Remove("file");
                song.Remove("audio_file");
                song.Remove("lyrics_file");
                Songs.Add(record);
            }
            var collections = (JsonObject)ReadJson(folder, "collections.json");
            foreach (JsonObject group in (JsonArray)collections["groups"])
            {
                var g = new CollectionGroup
                {
                    Id = (string)group["_id"],
                    Title = (string)group["title"],
                    Instrument = (string)group["instrument"],
                    Pages = ((JsonArray)group["page_ids"]).Select(p => (string)p).ToList(),
                    DisplayType = (string)group["display_type"],
                };
                foreach (JsonObject c in (JsonArray)group["collections"])
                {
                    var collection = new Collection
                    {
                        Id = (string)c["_id"],
                        Title = (string)c["title"],
                        Description = (string)c["description"],
                        Instrument = g.Instrument,
                        Public = true,
                        Created = DateTime.UtcNow,
                        Items = ((JsonArray)c["items"] ?? new JsonArray()).Select(i => (string)i).ToList(),
                        Type = (string)c["type"] ?? "Regular",
                        LinkTarget = (string)c["link_target"],
                        Algorithm = (string)c["algorithm_id"],
                    };
                    Collections.Add(collection);
                    g.CollectionIds.Add(collection.Id);
                }
                Groups.Add(g);
            }
            Plans.AddRange(((JsonArray)ReadJson(folder, "plans.json")).Cast<JsonObject>());
            WhatsNew.AddRange(((JsonArray)ReadJson(folder, "whatsnew.json")).Cast<JsonObject>());
            foreach (var pair in (JsonObject)ReadJson(folder, "syllabus.json"))
            {
                var versions = new Dictionary<string, JsonObject>();
                foreach (var version in (JsonObject)pair.Value)
                    versions[version.Key] = (JsonObject)version.Value;
                Syllabi[pair.Key] = versions;
            }
            foreach (JsonObject c in (JsonArray)ReadJson(folder, "challenges.json"))
            {
                Challenges.Add(new Challenge
                {
                    Id = (string)c["_id"],
                    Name = (string)c["name"],
                    Instrument = (string)c["instrument"],
                    Songs = ((JsonArray)c["songs"]).Select(s => (string)s).ToList(),
                    Colors = new[] { (string)c["background_color"], (string)c["accent_color"] },
                });
            }
            string cdn = Path.Combine(folder, "cdn");
            if (Directory.Exists(cdn))
                foreach (string file in Directory.GetFiles(cdn, "*", SearchOption.AllDirectories))
                    CdnFiles[Path.GetRelativePath(cdn, file).Replace('\\', '/')] = File.ReadAllBytes(file);
        }

        /// <summary>
        /// The accounts made for a run (data/users.json), as each one's earlier use left it: its instrument and
        /// onboarding, its age and the time it played, its subscription as the payment provider last reported it, its
        /// syllabus progress, its notifications, its enrolment as a teacher, its teacher. The server's start adds them; a
        /// test's store has only the accounts the test makes.
        /// </summary>
        public void AddSeedAccounts(string folder)
        {
            foreach (JsonObject u in (JsonArray)ReadJson(folder, "users.json"))
            {
                var user = AddUser((string)u["email"], (string)u["username"], (string)u["password"]);
                // The id its profile link names, where one is given.
                user.Id = (string)u["id"] ?? user.Id;
                user.LastInstrument = (string)u["instrument"];
                // An admin of the game's content (the profile's is_admin: the developer menu's creator and sign-in as a user).
                user.IsAdmin = (bool?)u["admin"] ?? false;
                foreach (var instrument in (JsonArray)u["onboarded"] ?? new JsonArray())
                    user.Onboarded.Add((string)instrument);
                user.Premium = (JsonObject)Views.Copy(u["premium"]);
                // The syllabus progress its last save left, by instrument (what the game keeps there, e.g. when its
                // free lesson time is up: NextLessonAvailableUTC).
                foreach (var progress in (JsonObject)u["progress"] ?? new JsonObject())
                    user.SyllabusData[progress.Key] = (JsonObject)Views.Copy(progress.Value);
                // A teacher enrolled earlier (POST /teacher): the teacher id and profile the enrolment made.
                user.TeacherProfile = (JsonObject)Views.Copy(u["teacher_profile"]);
                if (user.TeacherProfile != null) { user.TeacherId = NewId(); user.ClaimsTeacher = "yes"; }
                // A student who accepted a teacher's invitations earlier (the teacher: an account above, by username):
                // one an instrument he is taught, the first his current (his own instrument where none are named).
                if (u["teacher"] != null)
                    foreach (var taught in (JsonArray)u["taught"] ?? new JsonArray(user.LastInstrument))
                        Invites.Add(new Invite { Code = NewId(), TeacherUserId = FindByEmailOrUsername((string)u["teacher"]).Id, StudentUserId = user.Id, Instrument = (string)taught, Accepted = true });
                // An older account: made that many days before the server's start, with the seconds it played on its
                // instrument on days of its own since (days_ago), which its activity calendar counts.
                user.Created = DateTime.UtcNow.AddDays(-((int?)u["created_days_ago"] ?? 0));
                foreach (JsonObject p in (JsonArray)u["played"] ?? new JsonArray())
                    user.PlayTimes.Add(new PlayTime { Day = DateTime.UtcNow.Date.AddDays(-(int)p["days_ago"]), Instrument = user.LastInstrument, Seconds = (int)p["seconds"] });
                foreach (JsonObject n in (JsonArray)u["notifications"] ?? new JsonArray())
                    Notify(user, (string)n["type"], (JsonObject)Views.Copy(n["data"]));
            }
        }

        static JsonNode ReadJson(string folder, string name)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, name)));
        }

        // Accounts and sessions

        public User FindByEmailOrUsername(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return Users.FirstOrDefault(u => string.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase))
                ?? Users.FirstOrDefault(u => string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase));
        }

        public User FindUser(string id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public bool EmailTaken(string email, User except = null)
        {
            return Users.Any(u => u != except && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public bool UsernameTaken(string username, User except = null)
        {
            return Users.Any(u => u != except && string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new account; its A/B group is the next of the stored groups in turn.</summary>
        public User AddUser(string email, string username, string password)
        {
            var groups = (JsonArray)Settings["groups"];
            var user = new User
            {
                Id = NewId(),
                Email = email,
                Username = username,
                Group = groups == null || groups.Count == 0 ? null : (string)groups[Users.Count % groups.Count],
                Created = DateTime.UtcNow,
            };
            foreach (var feature in (JsonArray)Settings["disabled_features"] ?? new JsonArray())
                user.DisabledFeatures.Add((string)feature);
            if (password != null)
                user.SetPassword(password);
            Users.Add(user);
            return user;
        }

        public string NewSession(User user)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            sessions[token] = user.Id;
            return token;
        }

        public void EndSession(string token)
        {
            if (token != null) sessions.Remove(token);
        }

        public User UserForToken(string token)
        {
            string id;
            return sessions.TryGetValue(token, out id) ? FindUser(id) : null;
        }

        /// <summary>
        /// Grants a subscription. Nothing the client sends reaches this: subscribing and verifying a
        /// purchase answer unpaid; only a test's own call grants one.
        /// </summary>
        public void GrantSubscription(User user, string planId, string instrument, DateTime until)
        {
            lock (this)
            {
                user.Premium = new JsonObject
                {
                    ["subscribed-until"] = until.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                    ["subscription-plan"] = planId,
                    ["subscribed_instrument"] = instrument,
                    ["subscription_type"] = "stripe",
                };
            }
        }

        // Content

        public SongRecord FindSong(string id)
        {
            return Songs.FirstOrDefault(s => s.Id == id);
        }

        public Collection FindCollection(string id)
        {
            return Collections.FirstOrDefault(c => c.Id == id);
        }

        public void Notify(User user, string type, JsonObject data)
        {
            Notifications.Add(new Notification { Id = NewId(), UserId = user.Id, Type = type, Created = DateTime.UtcNow, Data = data });
        }
    }

    public sealed class User
    {
        byte[] salt;
        byte[] hash;

        public string Id;
        public string Email;
        public string Username;
        public string FirstName;
        public string LastName;
        public bool Dummy;
        public string DeviceId;
        public bool IsAdmin;
        public string Group;
        public DateTime Created;
        public DateTime LastLogin;
        public string UtcOffset;
        public bool HideInSearch;
        public string LastInstrument;
        public readonly HashSet<string> Onboarded = new HashSet<string>();
        public readonly List<string> DisabledFeatures = new List<string>();
        /// <summary>The progress of each instrument's syllabus (tasks, songs, levels) as the client saves it.</summary>
        public readonly Dictionary<string, JsonObject> SyllabusData = new Dictionary<string, JsonObject>();
        public bool ReminderEnabled;
        public List<int> ReminderDays = new List<int>();
        public List<string> NotificationTopics;
        public string ClaimsTeacher;
        public string TeacherId;
        public JsonObject TeacherProfile;
        public readonly HashSet<string> Following = new HashSet<string>();
        public readonly HashSet<string> Favorites = new HashSet<string>();
        public JsonObject Premium;
        public byte[] Picture;
        public JsonObject DailyLesson;
        public string ActivityGoalType = "stars";
        public int ActivityGoalTarget = 1;
        /// <summary>Seconds played by day and instrument, as the daily lesson tracking reports them.</summary>
        public readonly List<PlayTime> PlayTimes = new List<PlayTime>();
        public readonly List<JsonObject> Measurements = new List<JsonObject>();
        public readonly List<JsonObject> Feedback = new List<JsonObject>();

        public bool HasPassword { get { return hash != null; } }

        public void SetPassword(string password)
        {
            salt = RandomNumberGenerator.GetBytes(16);
            hash = Hash(password);
        }

        public bool CheckPassword(string password)
        {
            return hash != null && CryptographicOperations.FixedTimeEquals(hash, Hash(password));
        }

        byte[] Hash(string password)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        public JsonObject Progress(string instrument)
        {
            JsonObject data;
            if (!SyllabusData.TryGetValue(instrument, out data))
                SyllabusData[instrument] = data = new JsonObject();
            return data;
        }
    }

    public sealed class SongRecord
    {
        public string Id;
        /// <summary>The song as the client reads it (Song's JSON fields).</summary>
        public JsonObject Data;
        /// <summary>The score file: compressed MusicXML for "MXL" songs, Guitar Pro for "GP" ones.</summary>
        public byte[] File;
        /// <summary>16-bit PCM WAV audio, or null for a song without audio.</summary>
        public byte[] Audio;
        /// <summary>The lyrics as the client reads them (numbered SubRip blocks: times and text), or null.</summary>
        public byte[] Lyrics;
        public string Owner { get { return (string)Data["owner"]; } }
        public string Instrument { get { return (string)Data["instrument"]; } }
        public int Level { get { return (int?)Data["level"] ?? 0; } }
        public string Title { get { return (string)Data["title"]; } }
        public string Artist { get { return (string)Data["artist"]; } }
        public bool Public { get { return (bool?)Data["public"] ?? true; } }
    }

    public sealed class CollectionGroup
    {
        public string Id;
        public string Title;
        public string Instrument;
        public List<string> Pages;
        public string DisplayType;
        public readonly List<string> CollectionIds = new List<string>();
    }

    public sealed class Collection
    {
        public string Id;
        public string Title;
        public string Description;
        public string Instrument;
        /// <summary>Null for the seeded (admin) collections.</summary>
        public string Owner;
        public bool Public;
        public DateTime Created;
        public List<string> Items = new List<string>();
        /// <summary>"Regular", or "Link" for a seeded entry that opens the client's deep link LinkTarget (e.g. the favourites).</summary>
        public string Type = "Regular";
        public string LinkTarget;
        /// <summary>The rule of a "Smart" seeded entry (its algorithm_id, e.g. the favourites): its items, for each viewer.</summary>
        public string Algorithm;
    }

    public sealed class Challenge
    {
        public string Id;
        public string Name;
        public string Instrument;
        public List<string> Songs;
        public string[] Colors;
    }

    public sealed class Score
    {
        public string UserId;
        public string SongId;
        public int Part;
        public int Points;
        public int Stars;
        public bool Finished;
        public int Notes;
        public string Instrument;
        public DateTime Time;
        /// <summary>The entry as the client sent it, handed back by /scores.</summary>
        public JsonObject Sent;
    }

    public sealed class PlayTime
    {
        public DateTime Day;
        public string Instrument;
        public double Seconds;
    }

    public sealed class PracticeStatistic
    {
        public string UserId;
        public string SongId;
        public double Seconds;
        public int CorrectEvents;
        public DateTime Time;
    }

    public sealed class Notification
    {
        public string Id;
        public string UserId;
        public string Type;
        public DateTime Created;
        public DateTime? Read;
        public JsonObject Data;
    }

    public sealed class Rating
    {
        public string UserId;
        public string Type;
        public string TargetId;
        public int Value;
        public List<int> Options;
        public string Comment;
    }

    public sealed class Invite
    {
        public string Code;
        public string TeacherUserId;
        public string StudentUserId;
        public string Instrument;
        /// <summary>Set once the invitee accepted: the pair is teacher and student from then on.</summary>
        public bool Accepted;
        /// <summary>The name the teacher gave the student.</summary>
        public string StudentName;
    }

    public sealed class Assignment
    {
        public string Id;
        public string TeacherUserId;
        public string StudentUserId;
        public string Kind;
        public string Instrument;
        public int Stars;
        public string MissionId;
        public string MissionCategory;
        public string SongId;
        public int Times;
        public string Notes;
        public DateTime Created;
    }
}
