// Collections and the home screen: the seeded collection groups of each page (their items songs, or syllabus tasks
// such as a workout's exercises), the users' own collections, the smart collections computed from the scores and
// favourites, and the home rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Routes
    {
        static void Collections(Server server)
        {
            Store store = server.Store;

            server.On("GET", "/content/{instrument}/collection/groups", r =>
            {
                string instrument = r["instrument"];
                var pages = (r.Str("page_ids") ?? "home").Split(',').Select(p => p.Trim().ToLowerInvariant()).ToList();
                bool noItems = r.Bool("no_items");
                var groups = store.Groups.Where(g => (g.Instrument == null || g.Instrument == instrument) && g.Pages.Any(pages.Contains))
                    .Select(g => (JsonNode)new JsonObject
                    {
                        ["_id"] = g.Id,
                        ["title"] = g.Title,
                        ["page_ids"] = new JsonArray(g.Pages.Select(p => (JsonNode)PageName(p)).ToArray()),
                        ["display_type"] = g.DisplayType,
                        ["collections"] = new JsonArray(g.CollectionIds.Select(store.FindCollection).Where(c => c != null).Select(c =>
                        {
                            var entry = Views.CollectionEntry(store, c, r.User);
                            if (!noItems) entry["items"] = WithTaskItems(store, c, Views.SongItems(store, ItemsOf(store, c, r.User), r.User));
                            return (JsonNode)entry;
                        }).ToArray()),
                    }).ToArray();
                return Reply.Json(new JsonObject { ["groups"] = new JsonArray(groups) });
            });

            server.On("GET", "/content/collections/{collection_id}/items", r =>
            {
                Collection c = store.FindCollection(r["collection_id"]);
                if (c == null || (!c.Public && c.Owner != r.User.Id))
                    return Reply.Error(404, "No such collection");
                int minLevel = r.Int("min_level", 0), maxLevel = r.Int("max_level", int.MaxValue);
                var songs = (c.Algorithm != null ? SmartSongs(store, r.User, c.Algorithm, c.Instrument, null) : ItemsOf(store, c, r.User)).Where(s => s.Level >= minLevel && s.Level <= maxLevel)
                    .Skip(Math.Max(0, r.Int("skip"))).Take(Math.Max(0, r.Int("count", 20)));
                var items = Views.SongItems(store, songs, r.User);
                return Reply.Json(new JsonObject { ["items"] = r.Int("skip") > 0 ? items : WithTaskItems(store, c, items) });
            });

            server.On("POST", "/content/collections/smart/items", r =>
            {
                string algorithm = r.Required("algorithm_id");
                var songs = SmartSongs(store, r.User, algorithm, InstrumentOf(r), r.Value("algorithm_params") as JsonObject);
                if (songs == null)
                    return Reply.Error(404, "No such algorithm: " + algorithm);
                return Reply.Json(new JsonObject
                {
                    ["items"] = Views.SongItems(store, songs.Skip(Math.Max(0, r.Int("skip"))).Take(Math.Max(0, r.Int("count", 20))), r.User),
                });
            });

            server.On("GET", "/content/{instrument}/collections/my", r => Reply.Json(new JsonObject
            {
                ["collections"] = new JsonArray(store.Collections.Where(c => c.Owner == r.User.Id && c.Instrument == r["instrument"])
                    .OrderByDescending(c => c.Created).Select(c => (JsonNode)Views.CollectionEntry(store, c, r.User)).ToArray()),
            }));

            server.On("POST", "/content/{instrument}/collections", r =>
            {
                var c = new Collection
                {
                    Id = store.NewId(),
                    Title = r.Required("title"),
                    Description = r.Str("description") ?? string.Empty,
                    Instrument = r["instrument"],
                    Owner = r.User.Id,
                    Public = r.Bool("public"),
                    Created = DateTime.UtcNow,
                };
                store.Collections.Add(c);
                return Reply.Json(new JsonObject { ["id"] = c.Id });
            });

            Func<Request, Collection> own = r =>
            {
                Collection c = store.FindCollection(r["collection_id"]);
                return c != null && c.Owner == r.User.Id ? c : null;
            };
            server.On("PUT", "/content/collections/{collection_id}", r =>
            {
                Collection c = own(r);
                if (c == null) return Reply.Error(404, "No such collection of yours");
                c.Title = r.Required("title");
                c.Description = r.Str("description") ?? c.Description;
                c.Public = r.Bool("public", c.Public);
                return Reply.Ok();
            });
            server.On("DELETE", "/content/collections/{collection_id}", r =>
            {
                Collection c = own(r);
                if (c == null) return Reply.Error(404, "No such collection of yours");
                store.Collections.Remove(c);
                return Reply.Ok();
            });
            server.On("PUT", "/content/collections/{collection_id}/items", r =>
            {
                Collection c = own(r);
                if (c == null) return Reply.Error(404, "No such collection of yours");
                var items = r.Value("items") as JsonArray ?? throw new BadRequest("'items' is missing");
                foreach (var item in items)
                {
                    string id = (string)item?["id"];
                    if ((string)item?["type"] != "song" || store.FindSong(id) == null)
                        return Reply.Error(404, "No such song: " + id);
                    if (!c.Items.Contains(id)) c.Items.Add(id);
                }
                return Reply.Ok();
            });
            server.On("DELETE", "/content/collections/{collection_id}/items", r =>
            {
                Collection c = own(r);
                if (c == null) return Reply.Error(404, "No such collection of yours");
                foreach (string id in r.Strings("items") ?? throw new BadRequest("'items' is missing"))
                    c.Items.Remove(id);
                return Reply.Ok();
            });

            server.On("GET", "/content/{instrument}/collections/search", r =>
                Reply.Json(SearchCollections(store, r, Math.Max(0, r.Int("skip")), Math.Max(0, r.Int("count", 20)), r["instrument"])));

            // The home rows: the collections of the home page's groups, then the player's favourites
            // and recently played songs. "row_order" (an A/B setting) starts the rows at that index.
            server.On("GET", "/home", r =>
            {
                string instrument = r.User.LastInstrument ?? "guitar";
                var rows = new List<JsonObject>();
                foreach (var g in store.Groups.Where(g => (g.Instrument == null || g.Instrument == instrument) && g.Pages.Contains("home")))
                    foreach (var c in g.CollectionIds.Select(store.FindCollection).Where(c => c != null))
                        rows.Add(HomeRow(store, r.User, c.Title, "regular_row", ItemsOf(store, c, r.User), null));
                int order = rows.Count == 0 ? 0 : ((r.Int("row_order", 0) % rows.Count) + rows.Count) % rows.Count;
                rows = rows.Skip(order).Concat(rows.Take(order)).ToList();
                rows.Add(HomeRow(store, r.User, "Favorites", "favorites",
                    r.User.Favorites.Select(store.FindSong).Where(s => s != null && s.Instrument == instrument), "songs_favorites"));
                rows.Add(HomeRow(store, r.User, "Recently played", "regular_row", SmartSongs(store, r.User, "songs_history", instrument, null), "songs_history"));
                return Reply.Json(new JsonObject { ["rows"] = new JsonArray(rows.Select(x => (JsonNode)x).ToArray()) });
            });
        }

        static JsonObject HomeRow(Store store, User user, string title, string identifier, IEnumerable<SongRecord> songs, string algorithm)
        {
            return new JsonObject
            {
                ["title"] = title,
                ["identifier"] = identifier,
                ["algorithm_id"] = algorithm,
                ["items"] = new JsonArray(songs.Select(s => (JsonNode)new JsonObject
                {
                    ["type"] = "Song",
                    ["id"] = s.Id,
                    ["songDetails"] = Views.Song(store, s, user),
                }).ToArray()),
            };
        }

        /// <summary>SongPageType by the name the client sends in lower case.</summary>
        static string PageName(string page)
        {
            return page == "mysongs" ? "MySongs" : page == "workouts" ? "Workouts" : "Home";
        }

        /// <summary>The syllabus tasks that a collection names among its items (a workout's exercises) follow its songs, as
        /// the Task items the client reads: the task's details as the syllabus holds them.</summary>
        static JsonArray WithTaskItems(Store store, Collection c, JsonArray items)
        {
            var tasks = store.Syllabi.Values.SelectMany(versions => versions.Values)
                .SelectMany(s => (s["missions"] as JsonObject ?? new JsonObject()).Select(m => m.Value?["tasks"] as JsonArray ?? new JsonArray()))
                .SelectMany(list => list).OfType<JsonObject>().ToList();
            foreach (string id in c.Items)
            {
                JsonObject task = tasks.FirstOrDefault(t => (string)t["id"] == id);
                if (task != null)
                    items.Add(new JsonObject { ["id"] = id, ["type"] = "Task", ["task_details"] = Views.Copy(task) });
            }
            return items;
        }

        static IEnumerable<SongRecord> ItemsOf(Store store, Collection c, User viewer)
        {
            return c.Items.Select(store.FindSong).Where(s => s != null && (s.Public || (viewer != null && s.Owner == viewer.Id)));
        }

        /// <summary>The public collections of an instrument whose title or description holds the phrase.</summary>
        static JsonObject SearchCollections(Store store, Request r, int skip, int count, string instrument = null)
        {
            instrument = instrument ?? InstrumentOf(r);
            string phrase = r.Str("phrase") ?? string.Empty;
            var list = store.Collections.Where(c => c.Instrument == instrument && (c.Public || c.Owner == r.User?.Id)
                && (c.Title.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0 || (c.Description ?? string.Empty).IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            var found = list.Skip(skip).Take(count).ToList();
            return new JsonObject
            {
                ["total_count"] = list.Count,
                ["next_skip"] = skip + found.Count < list.Count ? skip + found.Count : -1,
                ["items"] = new JsonArray(found.Select(c => (JsonNode)Views.CollectionEntry(store, c, r.User)).ToArray()),
            };
        }

        /// <summary>
        /// The smart collections, computed from the scores: hot and trending (most played in the last
        /// week and day), top (best rated, then most played), the player's history, finished and
        /// unfinished songs, own uploads and favourites. "sort": "missing_stars" puts the songs with
        /// the fewest best stars first; "can_be_improved" keeps those under "min_stars".
        /// </summary>
        static List<SongRecord> SmartSongs(Store store, User user, string algorithm, string instrument, JsonObject parameters)
        {
            var mine = store.Scores.Where(s => s.UserId == user.Id).ToList();
            Func<TimeSpan, IEnumerable<SongRecord>> mostPlayed = span => store.Scores.Where(s => s.Time > DateTime.UtcNow - span)
                .GroupBy(s => s.SongId).OrderByDescending(g => g.Count()).Select(g => store.FindSong(g.Key));
            IEnumerable<SongRecord> songs;
            switch (algorithm)
            {
                case "hot_songs": songs = mostPlayed(TimeSpan.FromDays(7)); break;
                case "trending_songs": songs = mostPlayed(TimeSpan.FromDays(1)); break;
                case "top_songs":
                    songs = store.Songs.Where(s => s.Public).OrderByDescending(s => AverageRating(store, s.Id))
                        .ThenByDescending(s => store.Scores.Count(x => x.SongId == s.Id)); break;
                case "songs_history":
                    songs = mine.OrderByDescending(s => s.Time).Select(s => s.SongId).Distinct().Select(store.FindSong); break;
                case "songs_completed":
                    songs = mine.Where(s => s.Finished).OrderByDescending(s => s.Time).Select(s => s.SongId).Distinct().Select(store.FindSong); break;
                case "songs_uncompleted":
                    songs = mine.GroupBy(s => s.SongId).Where(g => !g.Any(s => s.Finished)).OrderByDescending(g => g.Max(s => s.Time)).Select(g => store.FindSong(g.Key)); break;
                case "my_songs": songs = store.Songs.Where(s => s.Owner == user.Id); break;
                case "songs_favorites": songs = user.Favorites.Select(store.FindSong); break;
                default: return null;
            }
            var list = songs.Where(s => s != null && s.Instrument == instrument && (s.Public || s.Owner == user.Id)).ToList();
            if (parameters != null)
            {
                Func<SongRecord, int> bestStars = s => mine.Where(x => x.SongId == s.Id).Select(x => x.Stars).DefaultIfEmpty(0).Max();
                if (parameters["can_be_improved"] != null && Views.Number(parameters["can_be_improved"]) != 0)
                {
                    int min = parameters["min_stars"] == null ? 4 : (int)Views.Number(parameters["min_stars"]);
                    list = list.Where(s => bestStars(s) < min).ToList();
                }
                if ((string)parameters["sort"] == "missing_stars")
                    list = list.OrderBy(bestStars).ToList();
                else if ((string)parameters["sort"] == "last_played")
                    list = list.OrderByDescending(s => mine.Where(x => x.SongId == s.Id).Select(x => x.Time).DefaultIfEmpty(DateTime.MinValue).Max()).ToList();
            }
            return list;
        }
    }
}
