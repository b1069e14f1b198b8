// Content: songs by id, their score files and audio, search and filters, counts, favourites, the
// songs users upload, collections (the seeded ones and the users' own, and the smart ones computed
// from the scores), the home rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Routes
    {
        static void Content(Server server)
        {
            Store store = server.Store;

            server.On("POST", "/songs/{id}", r =>
            {
                SongRecord song = store.FindSong(r["id"]);
                return song == null || !Views.VisibleSongs(store, r.User).Contains(song) ? Reply.Error(404, "No such song") : Reply.Json(Views.Song(store, song, r.User));
            });

            // The score file by format ("mxl" or "gp"), as SongDataCache builds the address.
            server.On("GET", "/songs/{format}/{id}", r =>
            {
                SongRecord song = store.FindSong(r["id"]);
                if (song == null || !string.Equals((string)song.Data["ef_type"], r["format"], StringComparison.OrdinalIgnoreCase))
                    return Reply.Error(404, "No such song file");
                return Reply.Bytes(song.File, r["format"] == "mxl" ? "application/vnd.recordare.musicxml" : "application/octet-stream");
            }, signedIn: false);

            // The audio is served as it is stored (16-bit PCM WAV); the preview is its first part.
            server.On("GET", "/songs/audio/ogg/{id}", r =>
            {
                SongRecord song = store.FindSong(r["id"]);
                return song?.Audio == null ? Reply.Error(404, "No audio for this song") : Reply.Bytes(song.Audio, "audio/wav");
            }, signedIn: false);
            server.On("GET", "/songs/lyrics/{id}", r =>
            {
                SongRecord song = store.FindSong(r["id"]);
                return song?.Lyrics == null ? Reply.Error(404, "No lyrics for this song") : Reply.Bytes(song.Lyrics, "text/plain; charset=utf-8");
            }, signedIn: false);
            server.On("GET", "/songs/audio/preview/ogg/{id}", r =>
            {
                SongRecord song = store.FindSong(r["id"]);
                return song?.Audio == null ? Reply.Error(404, "No audio for this song") : Reply.Bytes(Wav.Head(song.Audio, PreviewSeconds), "audio/wav");
            }, signedIn: false);

            server.On("POST", "/songs/{songId}/auxdata", r =>
            {
                SongRecord song = store.FindSong(r["songId"]);
                if (song == null)
                    return Reply.Error(404, "No such song");
                int parts = r.Int("part_count", -1);
                if (parts < 0)
                    return Reply.Error(400, "'part_count' is missing");
                song.Data["auxdata"] = new JsonObject { ["part_count"] = parts };
                return Reply.Ok();
            });

            server.On("POST", "/songs/{songId}/favorite/{action}", r =>
            {
                if (store.FindSong(r["songId"]) == null)
                    return Reply.Error(404, "No such song");
                if (r["action"] == "add") r.User.Favorites.Add(r["songId"]);
                else if (r["action"] == "remove") r.User.Favorites.Remove(r["songId"]);
                else return Reply.Error(404, "No such action");
                return Reply.Ok();
            });
            server.On("POST", "/songs/filter/favorite/ids", r => Reply.Json(new JsonObject
            {
                ["songs"] = new JsonArray(r.User.Favorites.Where(id => store.FindSong(id) != null).Select(id => (JsonNode)id).ToArray()),
            }));

            server.On("GET", "/songs/count", r => Reply.Json(new JsonObject
            {
                ["count"] = store.Songs.Count(s => s.Public && s.Instrument == InstrumentOf(r)),
            }));

            // The song closest to the asked level among the instrument's songs of the category.
            server.On("GET", "/songs/onboarding", r =>
            {
                string category = r.Str("category");
                int level = r.Int("level", 0);
                SongRecord song = store.Songs.Where(s => s.Public && s.Owner == null && s.Instrument == InstrumentOf(r)
                        && (category == null || string.Equals((string)s.Data["category"], category, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(s => Math.Abs(s.Level - level)).FirstOrDefault();
                return song == null ? Reply.Error(404, "No onboarding song") : Reply.Json(new JsonObject { ["song"] = Views.Song(store, song, r.User) });
            });

            // The songs a new player picks from, one a genre.
            server.On("GET", "/onboarding/song_selection", r =>
            {
                var genres = store.Songs.Where(s => s.Owner == null && s.Instrument == InstrumentOf(r) && s.Data["genre"] != null)
                    .GroupBy(s => (string)s.Data["genre"]).Select(g => g.OrderBy(s => s.Level).First())
                    .Select(s => (JsonNode)new JsonObject
                    {
                        ["genre"] = (string)s.Data["genre"],
                        ["title"] = s.Title,
                        ["artist"] = s.Artist,
                        ["audioUrl"] = s.Audio == null ? null : r.BaseAddress + "/songs/audio/preview/ogg/" + s.Id,
                        // The genre's picture, from the CDN's files (one blank picture: missing art).
                        ["imageUrl"] = r.BaseAddress + "/onboarding/genre.png",
                    }).ToArray();
                return Reply.Json(new JsonObject { ["genres"] = new JsonArray(genres) });
            });

            server.On("GET", "/songs/filter/search", r => Reply.Json(SearchSongs(store, r, Views.VisibleSongs(store, r.User))));
            server.On("GET", "/songs/syllabus/filter/search", r => Reply.Json(SearchSongs(store, r, SyllabusSongs(store, InstrumentOf(r)))));
            server.On("GET", "/songs/weekly_challenges/filter/search", r => Reply.Json(SearchSongs(store, r,
                store.Challenges.SelectMany(c => c.Songs).Distinct().Select(store.FindSong).Where(s => s != null))));

            // The search of the song list: "filters" narrows by song types, audio, licence and the
            // weekly challenges.
            server.On("POST", "/content/filter/search", r =>
            {
                IEnumerable<SongRecord> songs = Views.VisibleSongs(store, r.User);
                var filters = r.Value("filters") as JsonObject ?? new JsonObject();
                if (filters["types"] is JsonArray types)
                {
                    var names = types.Select(t => SongTypes[(int)Views.Number(t)]).ToList();
                    songs = songs.Where(s => names.Contains((string)s.Data["type"]));
                }
                if (filters["challenge"] != null && Views.Number(filters["challenge"]) != 0)
                    songs = songs.Where(s => store.Challenges.Any(c => c.Songs.Contains(s.Id)));
                if (filters["audio"] != null && Views.Number(filters["audio"]) != 0)
                    songs = songs.Where(s => s.Audio != null);
                return Reply.Json(SearchSongs(store, r, songs));
            });

            // Songs users make in the editor: stored with their score file, played like the others.
            server.On("POST", "/usersongs/check/availability", r =>
            {
                string title = r.Str("title") ?? string.Empty, artist = r.Str("artist") ?? string.Empty;
                bool reserved = store.Songs.Any(s => s.Owner != r.User.Id && s.Instrument == InstrumentOf(r)
                    && string.Equals(s.Title, title.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(s.Artist, artist.Trim(), StringComparison.OrdinalIgnoreCase));
                return Reply.Json(new JsonObject { ["reserved"] = reserved });
            });
            server.On("POST", "/usersongs", r => SaveUserSong(store, r, null));
            server.On("POST", "/usersongs/modify/{id}", r =>
            {
                SongRecord song = store.FindSong(r["id"]);
                return song == null || song.Owner != r.User.Id ? Reply.Error(404, "No such song of yours") : SaveUserSong(store, r, song);
            });
            server.On("POST", "/songs/user/remove/{id}", r =>
            {
                SongRecord song = store.FindSong(r["id"]);
                if (song == null || song.Owner != r.User.Id)
                    return Reply.Error(404, "No such song of yours");
                store.Songs.Remove(song);
                foreach (var c in store.Collections) c.Items.Remove(song.Id);
                foreach (var u in store.Users) u.Favorites.Remove(song.Id);
                return Reply.Ok();
            });
            // Guitar Pro files are stored as they come; converting between formats (GPX to GP5) needs
            // a converter this server does not have, so only a file already in the asked format passes.
            server.On("POST", "/songs/gp/convert", r =>
            {
                string data = r.Required("data_base64"), input = r.Required("input_format"), output = r.Required("output_format");
                if (!string.Equals(input, output, StringComparison.OrdinalIgnoreCase))
                    return Reply.Error(422, "This server cannot convert " + input + " to " + output);
                return Reply.Json(new JsonObject { ["data_base64"] = data, ["format"] = output });
            });

            Collections(server);
        }

        const double PreviewSeconds = 0.5;

        /// <summary>Song.SongType by number, as the filters send them.</summary>
        static readonly string[] SongTypes = { "PrivarenSong", "PrivarenSkilltestSong", "PrivarenUserSong", "PrivarenWeeklyChallengeSong", "PrivarenOnboardingSong" };

        /// <summary>The instrument a request names ("instrument", else the player's current one).</summary>
        static string InstrumentOf(Request r)
        {
            return (r.Str("instrument") ?? r.User?.LastInstrument ?? "guitar").ToLowerInvariant();
        }

        /// <summary>
        /// A page of songs matching the request: the instrument, the phrase (in title or artist), the
        /// level bounds, audio only, user-made only, the least average rating.
        /// </summary>
        static JsonObject SearchSongs(Store store, Request r, IEnumerable<SongRecord> songs)
        {
            string instrument = InstrumentOf(r);
            string phrase = r.Str("phrase");
            int minLevel = r.Int("min_level", 0), maxLevel = r.Int("max_level", int.MaxValue);
            double rating = r.Double("average_rating", 0);
            var list = songs.Where(s => s.Instrument == instrument && s.Level >= minLevel && s.Level <= maxLevel)
                .Where(s => string.IsNullOrEmpty(phrase) || s.Title.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0
                    || (s.Artist ?? string.Empty).IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(s => !r.Bool("only_audio") || s.Audio != null)
                .Where(s => !r.Bool("user_created") || s.Owner != null)
                .Where(s => rating <= 0 || AverageRating(store, s.Id) >= rating)
                .OrderBy(s => s.Level).ThenBy(s => s.Title).ToList();
            int skip = Math.Max(0, r.Int("skip")), count = Math.Max(0, r.Int("count", 20));
            var found = list.Skip(skip).Take(count).ToList();
            return new JsonObject
            {
                ["songs"] = Views.Songs(store, found, r.User),
                ["next_skip"] = skip + found.Count < list.Count ? skip + found.Count : -1,
                ["total_count"] = list.Count,
                ["collections"] = SearchCollections(store, r, 0, r.Int("collection_count", 0)),
            };
        }

        static double AverageRating(Store store, string songId)
        {
            var ratings = store.Ratings.Where(x => x.Type == "song" && x.TargetId == songId).ToList();
            return ratings.Count == 0 ? 0 : ratings.Average(x => x.Value);
        }

        /// <summary>The songs the tasks of an instrument's main syllabus play.</summary>
        static IEnumerable<SongRecord> SyllabusSongs(Store store, string instrument)
        {
            Dictionary<string, JsonObject> versions;
            if (!store.Syllabi.TryGetValue(instrument, out versions))
                return Enumerable.Empty<SongRecord>();
            return versions.Values.SelectMany(v => SongIdsOf(v)).Distinct().Select(store.FindSong).Where(s => s != null);
        }

        static IEnumerable<string> SongIdsOf(JsonObject syllabus)
        {
            return ((JsonObject)syllabus["missions"]).SelectMany(m => (JsonArray)m.Value["tasks"])
                .SelectMany(t => new[] { (string)t["song"] }.Concat(((t["alternative_songs"] as JsonArray) ?? new JsonArray()).Select(a => (string)a["song"])))
                .Where(id => id != null);
        }

        static Reply SaveUserSong(Store store, Request r, SongRecord song)
        {
            bool mxl = r.Has("mxl_data");
            string data = r.Str(mxl ? "mxl_data" : "gp_data");
            if (string.IsNullOrEmpty(data))
                return Reply.Error(400, "'mxl_data' or 'gp_data' is missing");
            byte[] file;
            try { file = Convert.FromBase64String(data); }
            catch (FormatException) { return Reply.Error(400, "The song file is not base64"); }
            string title = r.Required("title");
            if (song == null)
            {
                song = new SongRecord { Id = store.NewId(), Data = new JsonObject() };
                song.Data["_id"] = song.Id;
                song.Data["owner"] = r.User.Id;
                store.Songs.Add(song);
            }
            song.File = file;
            var json = song.Data;
            json["title"] = title;
            json["artist"] = r.Str("artist") ?? string.Empty;
            json["category"] = r.Str("category") ?? "UserSongs";
            json["level"] = r.Int("level", 1);
            json["instrument"] = InstrumentOf(r);
            json["type"] = "PrivarenUserSong";
            json["ef_type"] = mxl ? "MXL" : "GP";
            json["gp_track"] = r.Int("gp_track", 0);
            json["public"] = r.Bool("public", true);
            json["copy_allowed"] = r.Bool("copy_allowed", false);
            json["availability"] = "Free";
            if (r.Has("parent_song")) json["parent_song"] = r.Str("parent_song");
            if (r.Value("alignment") is JsonObject alignment) json["alignment"] = Views.Copy(alignment);
            if (r.Value("audio_link") is JsonObject link)
            {
                // The client sends the link type in lower case; Song reads the enum's name.
                var copy = (JsonObject)Views.Copy(link);
                string type = (string)copy["type"] ?? string.Empty;
                copy["type"] = type == "youtube" ? "YouTube" : type == "soundcloud" ? "SoundCloud" : type == "compressedaudiofile" ? "CompressedAudioFile" : "Unsupported";
                json["audio_link"] = copy;
            }
            return Reply.Json(Views.Song(store, song, r.User));
        }
    }

    /// <summary>The 16-bit PCM WAV files the songs' audio is stored in.</summary>
    static class Wav
    {
        /// <summary>The first seconds of a WAV file, as a WAV file of its own.</summary>
        public static byte[] Head(byte[] wav, double seconds)
        {
            using (var reader = new BinaryReader(new MemoryStream(wav)))
            {
                reader.ReadBytes(12);
                int byteRate = 0, blockAlign = 1;
                byte[] fmt = null;
                while (reader.BaseStream.Position + 8 <= wav.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        fmt = reader.ReadBytes(size);
                        byteRate = BitConverter.ToInt32(fmt, 8);
                        blockAlign = BitConverter.ToInt16(fmt, 12);
                    }
                    else if (id == "data" && fmt != null)
                    {
                        int length = Math.Min(size, (int)(byteRate * seconds) / blockAlign * blockAlign);
                        byte[] samples = reader.ReadBytes(length);
                        using (var ms = new MemoryStream())
                        using (var writer = new BinaryWriter(ms))
                        {
                            writer.Write("RIFF".ToCharArray());
                            writer.Write(4 + 8 + fmt.Length + 8 + samples.Length);
                            writer.Write("WAVE".ToCharArray());
                            writer.Write("fmt ".ToCharArray());
                            writer.Write(fmt.Length);
                            writer.Write(fmt);
                            writer.Write("data".ToCharArray());
                            writer.Write(samples.Length);
                            writer.Write(samples);
                            writer.Flush();
                            return ms.ToArray();
                        }
                    }
                    else
                        reader.ReadBytes(size + (size & 1));
                }
            }
            throw new InvalidDataException("Not a PCM WAV file");
        }
    }
}
