using System;
using System.IO;
using System.Linq;
using System.Threading;
using BestHTTP;
using UniRx;
using UnityEngine;
using Xunit;

// The game's server stand-in (stubs/GameServer), started in the test on a free loopback port with the game's
// API address pointed at it; the game is started as the Player starts it and signs in through its own classes.
[Collection("Engine")]
public class GameServerTests : JobRun
{
    public GameServerTests()
    {
        Player.StartChain.Start(_ => { });
        EngineLoop.Run(30);
        Forget();
    }

    // Runs frames (the engine's loop hands the HTTP answers on) until the call answers.
    static T Answer<T>(Action<Action<T>> call) where T : class
    {
        T answer = null;
        call(a => answer = a);
        for (int i = 0; i < 3000 && answer == null; i++)
        {
            EngineLoop.Step();
            Thread.Sleep(2);
        }
        Assert.NotNull(answer);
        return answer;
    }

    static void RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 3000 && !done(); i++)
        {
            EngineLoop.Step();
            Thread.Sleep(2);
        }
        Assert.True(done());
    }

    // As the sign-up page does it: a log-in first (unknown e-mail: 404), then the sign-up, which signs in.
    static ApiResponse SignUp(string email, string username, string password)
    {
        ApiResponse login = Answer<ApiResponse>(done => ProfileManager.Instance.LogIn(email, password, done));
        Assert.Equal(404, login.Status);
        return Answer<ApiResponse>(done => ProfileManager.Instance.SignupWithUserPass(email, username, password, done));
    }

    // Job: a new player signs up (and is signed in, with the sign-in's next screen, the instrument choice), logs
    // out, fails to log in with a wrong password and logs in with the right one.
    [Fact]
    public void APlayerSignsUpLogsOutAndLogsInAgainWithAWrongThenTheRightPassword()
    {
        Assert.True(SignUp("ann@example.com", "ann", "secret").IsSuccess);
        Profile signedUp = ProfileManager.Instance.Current;
        Assert.Equal("ann", signedUp.Username);
        var opened = new System.Collections.Generic.List<string>();
        SingletonBehaviour<MenuManager>.Instance.MenuOpened += page => opened.Add(page.GetType().Name);
        AuthStartUpMenuPage.ShowNextAuthScreen();
        EngineLoop.Run(3);
        Assert.Contains("OnboardingInstrumentMenuPage", opened);

        ProfileManager.Instance.Logout(false);
        Assert.Null(ProfileManager.Instance.Current);

        ApiResponse wrong = Answer<ApiResponse>(done => ProfileManager.Instance.LogIn("ann@example.com", "wrong", done));
        Assert.Equal(401, wrong.Status);
        Assert.Null(ProfileManager.Instance.Current);

        ApiResponse right = Answer<ApiResponse>(done => ProfileManager.Instance.LogIn("ann", "secret", done));
        Assert.True(right.IsSuccess);
        Assert.Equal(signedUp.Id, ProfileManager.Instance.Current.Id);
        Assert.Equal("ann@example.com", ProfileManager.Instance.Current.Email);
    }

    // Rule: a taken e-mail or username is refused with 409 and a message that names the field the sign-up page
    // marks (it looks for "username" in the answer).
    [Fact]
    public void ATakenEmailOrUsernameIsRefusedNamingTheField()
    {
        Assert.True(SignUp("ann@example.com", "ann", "secret").IsSuccess);

        ApiResponse email = Answer<ApiResponse>(done => Networking.OAuthManager.Signup("ANN@example.com", "bob", "secret", done));
        Assert.Equal(409, email.Status);
        Assert.DoesNotContain("username", email.StringResponse);

        ApiResponse username = Answer<ApiResponse>(done => Networking.OAuthManager.Signup("bob@example.com", "Ann", "secret", done));
        Assert.Equal(409, username.Status);
        Assert.Contains("username", username.StringResponse);
    }

    // Job: after choosing an instrument the seeded syllabus loads with its songs, and a song's score file and audio
    // come from the server: the compressed MusicXML is parsed into the song's score.
    [Fact]
    public void TheSeededSyllabusAndItsSongsLoadForTheChosenInstrument()
    {
        Assert.True(SignUp("ann@example.com", "ann", "secret").IsSuccess);
        bool switched = false;
        ProfileManager.Instance.SwitchInstrument(Instrument.Guitar, () => switched = true);
        RunUntil(() => switched);

        SyllabusManager.Instance.AssertLoaded();
        RunUntil(() => SyllabusManager.Instance.Loaded);
        Assert.Equal(new[] { "lead-1", "start" }, SyllabusManager.Instance.Syllabus.Missions.Keys.OrderBy(k => k).ToArray());
        Song song = SongDataManager.Instance.GetSyllabusSong("guitar-open-a");
        Assert.NotNull(song);
        Assert.Equal(Instrument.Guitar, song.Instrument);

        SongData data = null;
        SongDataCache.Load(song).Subscribe(d => data = d);
        RunUntil(() => data != null);
        Assert.Single(data.IncompleteTimeSections);

        byte[] audio = Answer<byte[]>(done => HttpGet(song.SongAudioLink.AudioURL, done));
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(audio, 0, 4));

        // Another instrument while this syllabus is loaded: the switch completes.
        bool switchedAgain = false;
        ProfileManager.Instance.SwitchInstrument(Instrument.Bass, () => switchedAgain = true);
        RunUntil(() => switchedAgain);
    }

    static void HttpGet(string url, Action<byte[]> done)
    {
        new HTTPRequest(new Uri(url), (request, response) => done(response != null && response.IsSuccess ? response.Data : new byte[4])).Send();
    }

    // Rule: subscribing answers unpaid, so the player stays without premium; only the test's own grant on the
    // store makes the reloaded profile premium.
    [Fact]
    public void SubscribingAnswersUnpaidAndOnlyAGrantOnTheStoreMakesThePlayerPremium()
    {
        Assert.True(SignUp("ann@example.com", "ann", "secret").IsSuccess);
        var subscribe = new ApiRequest("/payment/subscribe", HTTPMethods.Post, null);
        subscribe.AddParameter("gateway", "adyen");
        subscribe.AddParameter("plan", "monthly");
        ApiResponse paid = Answer<ApiResponse>(done => subscribe.Execute(done));
        Assert.Equal(402, paid.Status);
        Answer<object>(done => ProfileManager.Instance.ReloadProfile((ok, status) => done(ok)));
        Assert.False(ProfileManager.Instance.Current.IsSubscribed());

        var user = server.Store.Users.Single(u => u.Email == "ann@example.com");
        server.Store.GrantSubscription(user, "monthly_all", "all", DateTime.UtcNow.AddDays(30));
        Answer<object>(done => ProfileManager.Instance.ReloadProfile((ok, status) => done(ok)));
        Assert.True(ProfileManager.Instance.Current.IsSubscribed());
    }
}
