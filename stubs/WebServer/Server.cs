// Stand-in of the game's web server (it can't be had): a small HTTP server on 127.0.0.1 that answers
// the four addresses the scripts use. Users and their passwords come from its command line; sessions
// and scores live in memory.
//   POST /login.php            username, password, action=app: "Success" and a session cookie
//   POST /logout.php           with the session cookie: "success"
//   GET  /wag/api/highscores.php  the table, in the shape of the scripts' Highscores class
//   POST /wag/api/post.php     with the session: level, steps, timer, score and the SHA1 key
// Start: dotnet run --project stubs/WebServer -- PORT user:password [user:password ...] [--salt SALT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

public class Server : IDisposable
{
    class Score
    {
        public string username;
        public int level, steps, score;
        public float timer;
    }

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, string> users;
    readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
    readonly List<Score> scores = new List<Score>();
    readonly string salt;

    public Server(int port, Dictionary<string, string> users, string salt)
    {
        this.users = users;
        this.salt = salt;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(Serve);
    }

    public static int Main(string[] args)
    {
        string salt = "YOUR_SCORE_SALT";
        var users = new Dictionary<string, string>();
        for (int i = 1; i < args.Length; i++)
        {
            if (args[i] == "--salt") salt = args[++i];
            else users[args[i].Split(':')[0]] = args[i].Substring(args[i].IndexOf(':') + 1);
        }
        using var server = new Server(int.Parse(args[0]), users, salt);
        Console.WriteLine("Serving on http://127.0.0.1:" + args[0] + "/ ; Ctrl+C stops.");
        Task.Delay(-1).Wait();
        return 0;
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            string body;
            lock (sessions) body = Answer(context.Request, context.Response);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    string Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        var form = HttpUtility.ParseQueryString(request.HasEntityBody ? new StreamReader(request.InputStream).ReadToEnd() : "");
        string session = request.Headers["Cookie"]?.Split(';').Select(c => c.Trim()).FirstOrDefault(c => c.StartsWith("session="))?.Substring(8);
        sessions.TryGetValue(session ?? "", out string user);
        switch (request.HttpMethod + " " + request.Url.AbsolutePath)
        {
            case "POST /login.php":
                if (form["action"] == "app" && form["username"] != null && users.TryGetValue(form["username"], out string password) && password == form["password"])
                {
                    string id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                    sessions[id] = form["username"];
                    response.Headers.Add("Set-Cookie", "session=" + id + "; path=/");
                    return "Success";
                }
                return "Wrong username or password.";
            case "POST /logout.php":
                sessions.Remove(session ?? "");
                return "success";
            case "GET /wag/api/highscores.php":
                return Table(user);
            case "POST /wag/api/post.php":
                return Post(user, form);
            default:
                response.StatusCode = 404;
                return "Not found.";
        }
    }

    string Post(string user, System.Collections.Specialized.NameValueCollection form)
    {
        if (user == null) return "Not logged in.";
        if (!int.TryParse(form["level"], out int level) || !int.TryParse(form["steps"], out int steps) ||
            !float.TryParse(form["timer"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float timer) ||
            !int.TryParse(form["score"], out int score))
        {
            return "Missing or malformed fields.";
        }
        string expected = Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(user.ToLower() + form["level"] + form["steps"] + form["timer"] + form["score"] + salt)));
        if (!string.Equals(expected, form["key"], StringComparison.OrdinalIgnoreCase)) return "Invalid key.";
        scores.Add(new Score { username = user, level = level, steps = steps, timer = timer, score = score });
        return "SUCCESS";
    }

    /// <summary>Each level of the campaign (101 to 110) and each posted one: every user's best, ranked by score, and the session user's best.</summary>
    string Table(string user)
    {
        var levels = Enumerable.Range(101, 10).Union(scores.Select(s => s.level)).OrderBy(l => l).Select(level =>
        {
            var rows = scores.Where(s => s.level == level).GroupBy(s => s.username).Select(u => u.OrderByDescending(s => s.score).First())
                .OrderByDescending(s => s.score).Select((s, i) => Entry(s, i + 1)).ToList();
            return new Dictionary<string, object>
            {
                { "index", level },
                { "personalBest", rows.FirstOrDefault(r => (string)r["username"] == user) },
                { "highscores", rows },
            };
        });
        return JsonSerializer.Serialize(new { levels });
    }

    static Dictionary<string, object> Entry(Score s, int rank) => new Dictionary<string, object>
    {
        { "username", s.username }, { "rank", rank }, { "timer", s.timer }, { "steps", s.steps }, { "score", s.score },
    };

    public void Dispose() => listener.Close();
}
