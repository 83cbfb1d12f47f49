/*
 * Tests login, logout, highscore refresh and score publishing against a local Server started on a
 * free loopback port, with UnityWebRequest.server pointed at it. Answers take wall-clock time, so
 * Wait runs engine frames with short sleeps until a condition holds or five seconds pass. Login
 * and PublishScore components are built in code, with their UI fields set by name, and driven
 * through their click and publish methods. Each test then checks status texts, Auth state,
 * PlayerPrefs and LevelList entries. Dispose stops the server and clears the address so no test
 * inherits either.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

/// <summary>J22 login, J23 highscores, J24 publishing, against the web server stand-in on a free loopback port.</summary>
public class OnlineTests : SceneTest
{
    /// <summary>
    /// Stays null in tests that never call StartServer, which Dispose allows for.
    /// </summary>
    Server server;

    void StartServer(string salt = "YOUR_SCORE_SALT")
    {
        // Binding port 0 lets the OS pick a free port. The probe is stopped at once so the server
        // can bind the same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The server knows two accounts and a salt. The refused-post theory passes a different
        // salt to get an Invalid key answer.
        server = new Server(port, new Dictionary<string, string> { { "alice", "secret" }, { "bob", "hunter2" } }, salt);
        UnityWebRequest.server = "http://127.0.0.1:" + port;
    }

    public override void Dispose()
    {
        server?.Dispose();
        UnityWebRequest.server = null;
        base.Dispose();
    }

    /// <summary>Runs frames until the condition holds, giving the server real time to answer.</summary>
    static void Wait(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        // The loop gives up after 5000 ms. The final assert then fails the test instead of letting
        // it hang.
        while (!done() && clock.ElapsedMilliseconds < 5000)
        {
            EngineHost.Frame();
            // The 2 ms sleep gives the server real time between engine frames.
            System.Threading.Thread.Sleep(2);
        }
        Assert.True(done());
    }

    /// <summary>Logs out and waits for the server's answer, which clears the session again when it comes.</summary>
    static void LogOut()
    {
        string said = null;
        // The handler is attached before Logout so the reply is caught. Auth.online is already
        // false right away, before the server answers.
        Auth.instance.responseText += text => said = text;
        Auth.Logout();
        Assert.False(Auth.online);
        Wait(() => said == "Logout success.");
    }

    static Login MakeLogin(string user, string password, bool remember, out Text status)
    {
        // A camera is made only when no main camera exists, so several logins in one test share
        // one.
        if (UnityEngine.Camera.main == null) Scene.Activate(Scene.Make("Camera", null, Vector3.zero).AddComponent<UnityEngine.Camera>().gameObject);
        GameObject go = Scene.Make("Login");
        var login = go.AddComponent<Login>();
        Scene.Set(login, "usernameField", Scene.Make("User", go.transform).AddComponent<InputField>());
        Scene.Set(login, "passwordField", Scene.Make("Password", go.transform).AddComponent<InputField>());
        Scene.Set(login, "statusText", status = Scene.Text("Status", go.transform));
        Scene.Set(login, "rememberToggle", Scene.Make("Remember", go.transform).AddComponent<Toggle>());
        go.SetActive(true);
        // One frame runs the component's start-up before the fields are filled. Anything it loads
        // into them is then overwritten by the test's values.
        EngineHost.Frame();
        ((InputField)Scene.Get(login, "usernameField")).text = user;
        ((InputField)Scene.Get(login, "passwordField")).text = password;
        ((Toggle)Scene.Get(login, "rememberToggle")).isOn = remember;
        return login;
    }

    static void SignIn(string user, string password)
    {
        Login login = MakeLogin(user, password, false, out Text status);
        login.OnLoginClick();
        Wait(() => status.text == "Login Success!");
    }

    static PublishScore Poster(out Text status)
    {
        GameObject go = Scene.Make("Poster");
        var poster = go.AddComponent<PublishScore>();
        Scene.Set(poster, "statusText", status = Scene.Text("Status", go.transform));
        go.SetActive(true);
        return poster;
    }

    static Text Status(PublishScore poster) => (Text)Scene.Get(poster, "statusText");

    [Fact]
    public void LoginFromTheFinishScreenThenPublish()
    {
        StartServer();
        FinishScreenManager finish = Finish();
        finish.LoginShow();

        Login login = MakeLogin("alice", "secret", true, out Text status);
        login.OnLoginClick();
        // The status changes as soon as the click is handled; the success text arrives only with
        // the server's answer.
        Assert.Equal("Logging in, please wait.", status.text);
        Wait(() => status.text == "Login Success!");

        Assert.True(Auth.online);
        Assert.StartsWith("session=", Auth._session);
        Assert.Equal("alice", PlayerPrefs.GetString("username"));
        // Remembering a login stores the username and the remember flag but leaves the password
        // key empty. After success, the finish screen's login box is hidden (alpha 0).
        Assert.Equal("", PlayerPrefs.GetString("password"));
        Assert.Equal(1, PlayerPrefs.GetInt("rememberLogin"));
        Assert.Equal(0f, ((CanvasGroup)Scene.Get(finish, "loginbox")).alpha);
        // Login also fetches highscores. Entry 101 getting a personal score shows that answer came
        // in before the publish starts.
        Wait(() => LevelList.level[101].myscore != null);

        var poster = finish.GetComponent<PublishScore>();
        finish.SubmitScore();
        Assert.Equal("Connecting.", Status(poster).text);
        Wait(() => Status(poster).text != "Connecting.");

        // The expected score is taken from the level manager after the publish, then compared with
        // both the personal entry and the single table row.
        int score = LevelManager.instance.CalculateScore();
        Assert.Equal("Success!", Status(poster).text);
        Assert.Equal(PublishScore.State.success, poster.state);
        Assert.Equal(score, LevelList.level[101].myscore.score);
        Wait(() => LevelList.level[101].highscores.Count == 1);
        Assert.Equal("alice", LevelList.level[101].highscores[0].username);
        Assert.Equal(score, LevelList.level[101].highscores[0].score);
    }

    [Fact]
    public void APublishForALevelWithNoPersonalEntryYetRefreshesTheTable()
    {
        StartServer();
        FinishScreenManager finish = Finish();
        SignIn("alice", "secret");
        Wait(() => LevelList.level[101].myscore != null);
        // Clearing the personal entry forces the publish path for a level with no entry yet. That
        // path must fetch the table again to fill it.
        LevelList.level[101].myscore = null;

        finish.SubmitScore();

        Wait(() => LevelList.level[101].myscore != null);
        Assert.Equal(LevelManager.instance.CalculateScore(), LevelList.level[101].myscore.score);
        Assert.Equal("Success!", Status(finish.GetComponent<PublishScore>()).text);
    }

    [Fact]
    public void AnUnrememberedLoginClearsTheStoredOne()
    {
        StartServer();
        PlayerPrefs.SetString("username", "old");
        PlayerPrefs.SetInt("rememberLogin", 1);
        // A login without remember clears a username and flag left from an earlier remembered
        // login.
        Login login = MakeLogin("bob", "hunter2", false, out Text status);
        login.OnLoginClick();
        Wait(() => status.text == "Login Success!");

        Assert.Equal("", PlayerPrefs.GetString("username"));
        Assert.Equal(0, PlayerPrefs.GetInt("rememberLogin"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AWrongPasswordOrNoServerFailsTheLogin(bool serverThere)
    {
        // Either the server refuses the wrong password, or the request goes to a loopback port
        // where no server was started. Both must end in the same failed status, with rememberLogin
        // at 0 even though remember was ticked.
        if (serverThere) StartServer();
        else UnityWebRequest.server = "http://127.0.0.1:9";
        Login login = MakeLogin("alice", "wrong", true, out Text status);

        login.OnLoginClick();
        Wait(() => status.text == "Login failed.");

        Assert.False(Auth.online);
        Assert.Equal(0, PlayerPrefs.GetInt("rememberLogin"));
    }

    [Fact]
    public void LogoutEndsTheSession()
    {
        StartServer();
        SignIn("alice", "secret");
        string session = Auth._session;

        LogOut();

        // The old session and username are put back so the client looks logged in. The post must
        // still be answered with Not logged in, because that session was ended by the logout.
        Auth._session = session;
        Auth.username = "alice";
        var poster = Poster(out Text status);
        // The post is started directly for level 101, with no finish screen involved.
        poster.StartCoroutine(poster.PostRQ(101, 3, 1f, 9960));
        Wait(() => status.text == "Not logged in.");
    }

    [Fact]
    public void ForceRefreshFillsTheTableAndRefreshWaitsThirtySeconds()
    {
        StartServer();
        int tables = 0;
        // Counts every highscore table answer, so the test can tell when each fetch has arrived.
        HighscoreManager.instance.OnReturnFromServer += () => tables++;
        SignIn("bob", "hunter2");
        var poster = Poster(out Text status);
        // Bob posts 9850 and later Alice posts 9900, so Alice ranks first and Bob second.
        poster.StartCoroutine(poster.PostRQ(101, 10, 5f, 9850));
        Wait(() => status.text == "Success!");
        LogOut();
        SignIn("alice", "secret");
        // The status is cleared so the next wait can only pass on the second post's own success.
        status.text = "";
        poster.StartCoroutine(poster.PostRQ(101, 8, 2f, 9900));
        Wait(() => status.text == "Success!");
        // Each login and each publish asked for the table: those answers are in before the forced one.
        Wait(() => tables == 4);

        // The forced refresh must bring exactly one more answer, making five.
        HighscoreManager.ForceRefresh();
        Wait(() => tables == 5);

        Level.LevelInfo level = LevelList.level[101];
        Assert.Equal(new[] { "alice", "bob" }, level.highscores.ConvertAll(e => e.username));
        Assert.Equal(2, level.highscores[1].rank);
        Assert.Equal(9900, level.myscore.score);
        // Level 102 got no posts, and its personal entry still exists with score 0.
        Assert.Equal(0, LevelList.level[102].myscore.score);

        // A Refresh right after a fetch sends nothing, so the count stays at 5 through 30 frames.
        // After 30 s of game time, the next Refresh fetches again and the count reaches 6.
        HighscoreManager.Refresh();
        Frames(30);
        Assert.Equal(5, tables);
        Seconds(30f);
        HighscoreManager.Refresh();
        Wait(() => tables == 6);
    }

    [Theory]
    [InlineData(true, "Invalid key.")]
    [InlineData(false, "Error connecting to server... Try again.")]
    public void ARefusedOrUnsentPostShowsWhyAndAllowsAnotherTry(bool serverThere, string message)
    {
        // The mismatched salt makes the live server refuse the post. For the unsent case, the
        // address is moved to a port with no server only after signing in, so login still
        // succeeds.
        StartServer("another salt");
        SignIn("alice", "secret");
        if (!serverThere) UnityWebRequest.server = "http://127.0.0.1:9";
        // A level manager for JellyLand level 1 gives Publish a level to post a score for.
        GameObject go = Scene.Make("Game");
        var manager = go.AddComponent<LevelManager>();
        manager.levelIndex = Level.Levelindex.Level1;
        manager.campaign = Level.Campaign.JellyLand;
        go.SetActive(true);
        var poster = Poster(out Text status);

        poster.Publish();
        Wait(() => status.text == message);

        // After either failure, the poster's state is ready again, so another Publish is allowed.
        Assert.Equal(PublishScore.State.ready, poster.state);
    }
}
