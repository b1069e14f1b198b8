// Accounts: sign-up, sign-in (the profile load with e-mail or username and password), the session
// token, log-out, password reset, the device and Facebook providers and the web-page tokens.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    public static partial class Routes
    {
        /// <summary>The e-mail shape the client checks too (ProfileManager.IsEmailValid).</summary>
        static readonly Regex EmailShape = new Regex(@"^[^ ]*@[^ ]*\.[^ ]*$");

        public static void Register(Server server)
        {
            Accounts(server);
            Profile(server);
            Social(server);
            Content(server);
            Learning(server);
            Scores(server);
            Teachers(server);
            Payments(server);
            Cdn(server);
        }

        static void Accounts(Server server)
        {
            Store store = server.Store;

            server.On("POST", "/signup", r =>
            {
                if (r.Has("fb_token"))
                    return Reply.Error(401, "Facebook sign-in is not available on this server");
                if (r.Has("device_token"))
                {
                    string device = r.Required("device_token");
                    if (store.Users.Any(u => u.DeviceId == device))
                        return Reply.Error(409, "This device already has an account");
                    User dummy = store.AddUser(null, string.Empty, null);
                    dummy.Email = "NA_" + dummy.Id;
                    dummy.Dummy = true;
                    dummy.DeviceId = device;
                    return SignedIn(store, Announced(store, dummy));
                }
                string email = (r.Str("email") ?? string.Empty).Trim();
                string username = (r.Str("username") ?? string.Empty).Trim();
                string password = r.Str("password") ?? string.Empty;
                Reply invalid = CheckAccountFields(store, email, username, password, null);
                if (invalid != null)
                    return invalid;
                return SignedIn(store, Announced(store, store.AddUser(email, username, password)));
            }, signedIn: false);

            // The sign-in: Basic credentials make a new session (Server.Authenticate); the cookie
            // or token of an existing one reloads the profile.
            server.On("POST", "/profile", r =>
            {
                if (r.Has("utc_offset"))
                    r.User.UtcOffset = r.Str("utc_offset");
                // The account's first log-in (the one right after its sign-up) marks it new.
                bool newAccount = r.Bool("track_login") && r.User.LastLogin == default(DateTime);
                if (r.Bool("track_login"))
                    r.User.LastLogin = DateTime.UtcNow;
                JsonObject profile = Views.Profile(store, r.User);
                profile["new_account"] = newAccount;
                return Reply.Json(profile).WithSession(r.Token);
            });

            server.On("POST", "/authenticated", r => Reply.Json(new JsonObject { ["authenticated"] = true, ["_id"] = r.User.Id }));

            server.On("POST", "/logout", r =>
            {
                store.EndSession(r.Token);
                return Reply.Ok();
            }, signedIn: false);

            // The device provider: this device's id is the account's key (Play now without signing up).
            server.On("POST", "/device/login", r =>
            {
                string device = r.Required("access_token");
                User user = store.Users.FirstOrDefault(u => u.DeviceId == device);
                return user == null ? Reply.Error(404, "No account for this device") : SignedIn(store, user);
            }, signedIn: false);
            server.On("POST", "/device/link", r =>
            {
                string device = r.Required("access_token");
                if (store.Users.Any(u => u.DeviceId == device && u != r.User))
                    return Reply.Error(409, "This device is linked to another account");
                r.User.DeviceId = device;
                return Reply.Ok();
            });
            server.On("POST", "/device/unlink", r =>
            {
                if (r.User.DeviceId == null)
                    return Reply.Error(404, "No device is linked");
                if (r.User.Dummy)
                    return Reply.Error(400, "An account without e-mail keeps its device");
                r.User.DeviceId = null;
                return Reply.Ok();
            });

            // Facebook: this server has no Facebook provider to check a token with.
            foreach (string route in new[] { "/facebook/login", "/facebook/link", "/facebook/unlink" })
                server.On("POST", route, r => Reply.Error(401, "Facebook sign-in is not available on this server"), signedIn: false);

            server.On("POST", "/login/admin/as_user", r =>
            {
                if (!r.User.IsAdmin)
                    return Reply.Error(401, "Only an admin may sign in as another user");
                User target = store.FindByEmailOrUsername(r.Required("usernameOrEmail"));
                return target == null ? Reply.Error(404, "No such user") : SignedIn(store, target);
            });

            // A known address's reset is taken; this server sends no mail, it logs the request.
            server.On("POST", "/profile/password/reset/init", r =>
            {
                User user = store.FindByEmailOrUsername(r.Required("email"));
                if (user == null || user.Dummy || !string.Equals(user.Email, r.Str("email").Trim(), StringComparison.OrdinalIgnoreCase))
                    return Reply.Error(404, "Email not found");
                server.Log("GameServer: password reset asked for " + user.Email + " (no mail is sent)");
                return Reply.Ok();
            }, signedIn: false);

            server.On("POST", "/profile/available", r =>
            {
                bool available = r.Has("username") ? !store.UsernameTaken(r.Str("username").Trim(), r.User)
                    : r.Has("email") ? !store.EmailTaken(r.Str("email").Trim(), r.User)
                    : throw new BadRequest("'username' or 'email' is missing");
                return Reply.Json(new JsonObject { ["available"] = available });
            }, signedIn: false);

            server.On("POST", "/token/new", r =>
            {
                string token = Guid.NewGuid().ToString("N");
                store.WebTokens[token] = r.User.Id;
                return Reply.Json(new JsonObject { ["token"] = token });
            });
        }

        /// <summary>The announcements the server has published (settings "announcements", e.g. changed terms of service)
        /// reach the account signed up.</summary>
        static User Announced(Store store, User user)
        {
            foreach (JsonObject announcement in (JsonArray)store.Settings["announcements"] ?? new JsonArray())
                store.Notify(user, "Announcement", (JsonObject)Views.Copy(announcement));
            return user;
        }

        /// <summary>A new session for the user: its token in the answer and in the session cookie.</summary>
        static Reply SignedIn(Store store, User user)
        {
            string token = store.NewSession(user);
            return Reply.Json(new JsonObject { ["access_token"] = token, ["_id"] = user.Id }).WithSession(token);
        }

        /// <summary>
        /// The checks of a sign-up or an account update: 400 for a malformed e-mail, username or
        /// password, 409 for a taken e-mail or username (the message names which, as the client reads it).
        /// </summary>
        static Reply CheckAccountFields(Store store, string email, string username, string password, User except)
        {
            if (email != null && !EmailShape.IsMatch(email))
                return Reply.Error(400, "Invalid email address");
            if (username != null && (username.Length == 0 || username.Length > 32 || username.Contains("@")))
                return Reply.Error(400, "Invalid username");
            if (password != null && password.Length < 4)
                return Reply.Error(400, "Invalid password: at least 4 characters");
            if (email != null && store.EmailTaken(email, except))
                return Reply.Error(409, "Email already in use");
            if (username != null && store.UsernameTaken(username, except))
                return Reply.Error(409, "The username is already in use");
            return null;
        }
    }
}
