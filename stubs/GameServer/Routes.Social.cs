// Players among themselves: followers and followed, search, following and unfollowing, public
// profiles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Routes
    {
        static void Social(Server server)
        {
            Store store = server.Store;

            Func<Request, IEnumerable<User>, Reply> page = (r, users) =>
            {
                int skip = Math.Max(0, r.Int("skip")), limit = Math.Max(1, r.Int("limit", 20));
                var all = users.OrderBy(u => u.Username, StringComparer.OrdinalIgnoreCase).ToList();
                var list = all.Skip(skip).Take(limit).ToList();
                string instrument = r.Str("syllabus");
                return Reply.Json(new JsonObject
                {
                    ["profiles"] = new JsonArray(list.Select(u => (JsonNode)Views.Friend(r.User, u, instrument)).ToArray()),
                    // Where the next page starts, or -1 when this page is the last (the lists stop asking).
                    ["next_skip"] = skip + list.Count < all.Count ? skip + list.Count : -1,
                });
            };

            // "followers" and "following"; any other name here is no list.
            server.On("POST", "/profile/{type}", r =>
            {
                switch (r["type"])
                {
                    case "followers":
                        return page(r, store.Users.Where(u => u.Following.Contains(r.User.Id)));
                    case "following":
                        return page(r, store.Users.Where(u => r.User.Following.Contains(u.Id)));
                    default:
                        return Reply.Error(404, "No such list");
                }
            });
            server.On("POST", "/profile/search", r =>
            {
                string phrase = r.Str("search") ?? string.Empty;
                return page(r, store.Users.Where(u => u != r.User && !u.Dummy && !u.HideInSearch
                    && u.Username.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0));
            });
            // Friends from Facebook: this server has no Facebook provider, so it knows none.
            server.On("POST", "/profile/unfollowed_fb_friends", r => page(r, Enumerable.Empty<User>()));

            server.On("POST", "/profile/{type}/{friendId}", r =>
            {
                User friend = store.FindUser(r["friendId"]);
                if (friend == null || friend == r.User)
                    return Reply.Error(404, "No such user");
                switch (r["type"])
                {
                    case "follow":
                        if (r.User.Following.Add(friend.Id))
                            store.Notify(friend, "News", new JsonObject
                            {
                                ["follower_uid"] = r.User.Id,
                                ["follower_name"] = r.User.Username,
                                ["headline"] = r.User.Username + " started following you",
                            });
                        return Reply.Ok();
                    case "unfollow":
                        r.User.Following.Remove(friend.Id);
                        return Reply.Ok();
                    default:
                        return Reply.Error(404, "No such action");
                }
            });

            // Another player's public profile: levels and statistics by instrument, recent and
            // favourite songs, public uploads. A private profile is shown only to its followers.
            server.On("GET", "/profile/{userId}", r =>
            {
                User user = store.FindUser(r["userId"]);
                bool following = user != null && r.User.Following.Contains(user.Id);
                if (user == null || (user.HideInSearch && !following && user != r.User))
                    return Reply.Error(404, "This profile is private or does not exist");
                var levels = new JsonObject();
                foreach (string instrument in user.SyllabusData.Keys)
                    levels[Views.EnumName(instrument)] = Views.Levels(user, instrument);
                bool noYouTube = r.Str("exclude_link_type") == "youtube";
                Func<IEnumerable<SongRecord>, JsonArray> songs = list => Views.Songs(store,
                    list.Where(s => s != null && (s.Public || s.Owner == r.User.Id)
                        && !(noYouTube && (string)s.Data["audio_link"]?["type"] == "YouTube")), r.User);
                var played = store.Scores.Where(s => s.UserId == user.Id).OrderByDescending(s => s.Time)
                    .Select(s => s.SongId).Distinct().Take(10).Select(store.FindSong);
                return Reply.Json(new JsonObject
                {
                    ["username"] = user.Username,
                    ["id"] = user.Id,
                    ["following"] = following,
                    ["is_private"] = user.HideInSearch,
                    ["levels"] = levels,
                    ["stats"] = Views.Stats(store, user),
                    ["history"] = songs(played),
                    ["favorites"] = songs(user.Favorites.Select(store.FindSong)),
                    ["public_uploads"] = songs(store.Songs.Where(s => s.Owner == user.Id)),
                });
            });

            server.On("GET", "/usernames", r =>
            {
                string q = r.Str("q") ?? string.Empty;
                var names = store.Users.Where(u => !u.Dummy && u != r.User && q.Length > 0
                        && (u.Username.StartsWith(q, StringComparison.OrdinalIgnoreCase) || (u.Email ?? string.Empty).StartsWith(q, StringComparison.OrdinalIgnoreCase)))
                    .Select(u => (JsonNode)u.Username).Take(20).ToArray();
                return Reply.Json(new JsonObject { ["usernames"] = new JsonArray(names) });
            });
        }
    }
}
