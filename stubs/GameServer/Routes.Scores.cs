// Scores: what the client sends after a song, the player's own scores and best score,
// leaderboards kept from the scores, weekly challenges and their ranks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Routes
    {
        static void Scores(Server server)
        {
            Store store = server.Store;

            // Each entry: songId, songPartId, score, finished, stars, the correct events by timing,
            // the instrument. A new best on a song's leaderboard tells the player who held it.
            server.On("POST", "/scores/new", r =>
            {
                var entries = r.Value("scores") as JsonArray ?? throw new BadRequest("'scores' is missing");
                foreach (JsonObject entry in entries.OfType<JsonObject>())
                {
                    SongRecord song = store.FindSong((string)entry["songId"]);
                    if (song == null)
                        return Reply.Error(404, "No such song: " + (string)entry["songId"]);
                    var score = new Score
                    {
                        UserId = r.User.Id,
                        SongId = song.Id,
                        Part = (int)Views.Number(entry["songPartId"]),
                        Points = (int)Views.Number(entry["score"]),
                        Stars = Math.Max(0, Math.Min(4, (int)Views.Number(entry["stars"]))),
                        Finished = Views.Number(entry["finished"]) != 0,
                        Notes = (entry["timing"] as JsonArray ?? new JsonArray()).Sum(t => (int)Views.Number(t)),
                        Instrument = ((string)entry["instrument"] ?? song.Instrument).ToLowerInvariant(),
                        Time = DateTime.UtcNow,
                        Sent = (JsonObject)Views.Copy(entry),
                    };
                    var leader = Leaderboard(store, song.Id, score.Part, null).FirstOrDefault();
                    store.Scores.Add(score);
                    if (leader != null && leader.UserId != r.User.Id && score.Points > leader.Points)
                        store.Notify(store.FindUser(leader.UserId), "News", new JsonObject
                        {
                            ["beater_uid"] = r.User.Id,
                            ["song_id"] = song.Id,
                            ["instrument"] = Views.EnumName(song.Instrument),
                            ["headline"] = r.User.Username + " beat your highscore in " + song.Title,
                        });
                }
                return Reply.Ok();
            });

            server.On("POST", "/scores/practicemode_statistics", r =>
            {
                var entries = r.Value("practicemode_statistics") as JsonArray ?? throw new BadRequest("'practicemode_statistics' is missing");
                foreach (JsonObject entry in entries.OfType<JsonObject>())
                {
                    double speed = Views.Number(entry["speed"]);
                    store.Practice.Add(new PracticeStatistic
                    {
                        UserId = r.User.Id,
                        SongId = (string)entry["songId"],
                        Seconds = Math.Max(0, Views.Number(entry["loopEnd"]) - Views.Number(entry["loopStart"])) / (speed > 0 ? speed : 1),
                        CorrectEvents = (int)Views.Number(entry["correctEvents"]),
                        Time = DateTime.UtcNow,
                    });
                }
                return Reply.Ok();
            });

            Func<Request, List<int>> parts = r => (r.Value("songPartIds") as JsonArray)?.Select(p => (int)Views.Number(p)).ToList();
            server.On("POST", "/scores/high/me", r =>
            {
                string songId = r.Required("songId");
                var wanted = parts(r);
                var mine = store.Scores.Where(s => s.UserId == r.User.Id && s.SongId == songId && (wanted == null || wanted.Contains(s.Part))).ToList();
                var list = new JsonArray();
                if (mine.Count > 0)
                    list.Add(new JsonObject { ["highscore"] = mine.Max(s => s.Points) });
                return Reply.Json(list);
            });
            server.On("POST", "/scores", r =>
            {
                string songId = r.Required("songId");
                var wanted = parts(r);
                var mine = store.Scores.Where(s => s.UserId == r.User.Id && s.SongId == songId && (wanted == null || wanted.Contains(s.Part)))
                    .OrderByDescending(s => s.Time).Take(r.Int("limit", 100));
                return Reply.Json(new JsonArray(mine.Select(s => Views.Copy(s.Sent)).ToArray()));
            });

            // "global", "friends" (the player and those followed) or "mylevel" (players within a level
            // of the player); "wc" keeps only this week's scores (the weekly challenge's).
            server.On("GET", "/scores/{songID}/{type}", r =>
            {
                SongRecord song = store.FindSong(r["songID"]);
                if (song == null)
                    return Reply.Error(404, "No such song");
                Func<Score, bool> who;
                switch (r["type"])
                {
                    case "global": who = s => true; break;
                    case "friends": who = s => s.UserId == r.User.Id || r.User.Following.Contains(s.UserId); break;
                    case "mylevel":
                        double mine = Views.MasterLevel(r.User, song.Instrument);
                        who = s => Math.Abs(Views.MasterLevel(store.FindUser(s.UserId), song.Instrument) - mine) <= 1;
                        break;
                    default: return Reply.Error(404, "No such leaderboard");
                }
                DateTime? since = r.Bool("wc") ? ChallengeStart() : (DateTime?)null;
                var board = Leaderboard(store, song.Id, r.Has("part") ? r.Int("part") : (int?)null, since).Where(who).Take(Math.Max(1, r.Int("limit", 10)));
                int rank = 0;
                return Reply.Json(new JsonObject
                {
                    ["highscores"] = new JsonArray(board.Select(s => (JsonNode)new JsonObject
                    {
                        ["rank"] = ++rank,
                        ["score"] = s.Points,
                        ["user"] = Views.Friend(r.User, store.FindUser(s.UserId), song.Instrument),
                    }).ToArray()),
                });
            });

            // Weekly challenges run from Monday to Monday; "current" is the instrument's challenge now.
            Func<Challenge, JsonObject> challenge = c => new JsonObject
            {
                ["_id"] = c.Id,
                ["name"] = c.Name,
                ["end"] = Views.Date(ChallengeStart().AddDays(7)),
                ["instrument"] = c.Instrument,
                ["background_color"] = c.Colors[0],
                ["accent_color"] = c.Colors[1],
                ["songs"] = new JsonArray(),
            };
            server.On("GET", "/weeklyChallenge/{id}", r =>
            {
                Challenge c = r["id"] == "current"
                    ? store.Challenges.FirstOrDefault(x => x.Instrument == InstrumentOf(r))
                    : store.Challenges.FirstOrDefault(x => x.Id == r["id"]);
                if (c == null)
                    return Reply.Error(404, "No weekly challenge");
                // The challenge's songs go next to it, as the song lists send them.
                var songs = c.Songs.Select(store.FindSong).Where(s => s != null);
                return Reply.Json(new JsonObject { ["challenge"] = challenge(c), ["songs"] = Views.Songs(store, songs, r.User) });
            });
            server.On("GET", "/weeklyChallenge", r =>
            {
                var list = store.Challenges.Where(c => c.Instrument == InstrumentOf(r)).Skip(Math.Max(0, r.Int("skip"))).Take(Math.Max(0, r.Int("count", 10)));
                return Reply.Json(new JsonObject { ["challenges"] = new JsonArray(list.Select(c => (JsonNode)challenge(c)).ToArray()) });
            });
            server.On("POST", "/weeklyChallenge/{id}/ranks", r =>
            {
                Challenge c = store.Challenges.FirstOrDefault(x => x.Id == r["id"]);
                if (c == null)
                    return Reply.Error(404, "No such weekly challenge");
                var ranks = new JsonArray();
                foreach (string songId in c.Songs)
                {
                    var board = Leaderboard(store, songId, null, ChallengeStart()).ToList();
                    int index = board.FindIndex(s => s.UserId == r.User.Id);
                    if (index >= 0)
                        ranks.Add(new JsonObject { ["song_id"] = songId, ["rank"] = index + 1, ["players_count"] = board.Count });
                }
                return Reply.Json(new JsonObject { ["rank"] = ranks });
            });
        }

        static DateTime ChallengeStart()
        {
            return Monday(DateTime.UtcNow);
        }

        /// <summary>Each player's best score of a song (of one part, or any), best first.</summary>
        static IEnumerable<Score> Leaderboard(Store store, string songId, int? part, DateTime? since)
        {
            return store.Scores.Where(s => s.SongId == songId && (part == null || s.Part == part) && (since == null || s.Time >= since))
                .GroupBy(s => s.UserId).Select(g => g.OrderByDescending(s => s.Points).First())
                .OrderByDescending(s => s.Points).ThenBy(s => s.Time);
        }
    }
}
