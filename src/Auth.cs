/*
 * Keeps the game's login state in static fields and runs its web requests as coroutines on a
 * lazily created Auth object. Login starts LoginRQ, which posts the credentials; on a "Success"
 * body it stores the returned Set-Cookie value in _session and forces a highscore refresh.
 * SetSession puts that cookie on later requests, such as GetRQ and PublishScore's score post.
 * Progress and results are reported as text through the responseText callback. GetRQ parses the
 * highscore JSON into the matching entries of LevelList.level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

public class Auth : MonoBehaviour {
    public static string username;
    public Action<string> responseText;
    public static string _session = string.Empty;
    private static Auth _instance;
    private WWWForm postDataEmpty;
    /// <summary>
    /// Builds a one-field form on first read and returns its encoded body; the form is kept, so
    /// later reads reuse it.
    /// </summary>
    private byte[] postEmpty {
        get {
            if (postDataEmpty == null) {
                postDataEmpty = new WWWForm();
                postDataEmpty.AddField("dq", "yes");
            }
            return postDataEmpty.data;
        }
    }
    /// <summary>
    /// Returns a new dictionary on each read: empty while logged out, otherwise a single Cookie
    /// entry holding the stored session string.
    /// </summary>
    public static Dictionary<string, string> session {
        get {
            if (_session == string.Empty) {
                Dictionary<string, string> sessionDefault= new Dictionary<string, string>();
                return sessionDefault;
            }
            else {
                var session= new Dictionary<string, string>();
                session.Add("Cookie", _session);
                return session;
            }
        }
    }

    /// <summary>
    /// Sends the stored cookie string as is; while logged out that is the empty string.
    /// </summary>
    public static void SetSession(UnityWebRequest www) {
        www.SetRequestHeader("Cookie", _session);
    }

    /// <summary>
    /// Logged in means a cookie string is stored; LoginRQ sets it, and Logout or LogoutRQ clears
    /// it.
    /// </summary>
    public static bool online {
        get {
            return _session != string.Empty;
        }
    }

    public static string salt {
        get {
            return "YOUR_SCORE_SALT";
        }
    }

    /// <summary>
    /// Gives static methods a MonoBehaviour to run coroutines on. The object isn't marked
    /// DontDestroyOnLoad, so once a scene change destroys it, the next access creates a fresh one
    /// with no responseText subscribers.
    /// </summary>
    public static Auth instance { 
        get {
            if (_instance == null) {
                var ins = new GameObject("Auth");
                _instance = ins.AddComponent<Auth>();
            }
            return _instance;
        }
    }

    public static string sha1Hash(string str) {
        return CalculateSHA1(str, System.Text.Encoding.ASCII);
    }

    /// <summary>
    /// Returns the digest as 40 uppercase hex characters: BitConverter.ToString gives
    /// dash-separated pairs, and the dashes are removed.
    /// </summary>
    static string CalculateSHA1(string text, System.Text.Encoding enc) {
        byte[] buffer = enc.GetBytes(text);
        System.Security.Cryptography.SHA1CryptoServiceProvider cryptoTransformSHA1 =
            new System.Security.Cryptography.SHA1CryptoServiceProvider();
        string hash = BitConverter.ToString(
            cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", string.Empty);
        return hash;
    }

    public static void Login(string username, string password) {
        // Ignored while a session exists, so a second login needs a Logout first.
        if (_session == string.Empty) {
            if (instance.responseText != null) {
                instance.responseText("Logging in, please wait.");
            }
            instance.StartCoroutine(LoginRQ(username, password));
        }
    }

    public static void Logout() {
        if (online) {
            // StartCoroutine runs LogoutRQ up to its first yield at once, so SetSession copies the
            // cookie into the request before the next two lines clear it locally.
            instance.StartCoroutine( LogoutRQ() );
            _session = string.Empty;
            username = string.Empty;
        }
    }

    public static IEnumerator LoginRQ(string username, string password) {
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);
        form.AddField("action", "app");
        UnityWebRequest www = 
            UnityWebRequest.Post ("https://www.game-site.example/login.php", form);
        yield return www.Send();

        if (www.isNetworkError || www.isHttpError) {
            Debug.LogError(www.error);
            if (instance.responseText != null) {
                instance.responseText("Login failed.");
            }
        } else {
            string response = www.downloadHandler.text;
            // The body must equal "Success" exactly; any other text, including a different letter
            // case, counts as a failed login.
            if (response == "Success") {
                // The whole Set-Cookie header value becomes the session string that SetSession
                // later sends back as the Cookie header.
                _session = www.GetResponseHeader("SET-COOKIE");
                Auth.username = username;
                if (instance.responseText != null) {
                    instance.responseText("Login Success!");
                }
                HighscoreManager.ForceRefresh();
            } else {
                if (instance.responseText != null) {
                    instance.responseText("Login failed.");
                }
            }
        }
        www.Dispose();
    }

    public static IEnumerator LogoutRQ() {
        WWWForm temp = new WWWForm();
        temp.AddField("action", "app");
        UnityWebRequest www = 
            UnityWebRequest.Post ("https://www.game-site.example/logout.php", temp);
        SetSession(www);
        yield return www.Send();

        if (www.isNetworkError || www.isHttpError) {
            Debug.LogError(www.error);
            if (instance.responseText != null) {
                instance.responseText("Logout failed.");
            }
        } else if (www.downloadHandler.text == "success") {
            _session = string.Empty;
            username = string.Empty;
            if (instance.responseText != null) {
                instance.responseText("Logout success.");
            }
        }
        www.Dispose();
    }

    public static IEnumerator GetRQ() {
        UnityWebRequest www = UnityWebRequest.Get ("https://game-site.example/wag/api/highscores.php");
        SetSession(www);
        yield return www.Send();
        
        if (www.isNetworkError || www.isHttpError) {
            Debug.LogError(www.error);
        } else {
            string jsonString = www.downloadHandler.text;

            // JsonUtility maps JSON keys onto the Highscores field names, so the server's keys
            // must match them.
            Highscores scores = JsonUtility.FromJson<Highscores>(jsonString);
            
            foreach(Highscores.Level serverInfo in scores.levels) {
                if (LevelList.level.ContainsKey( serverInfo.index) ) {
                    Level.LevelInfo level = null;
                    // For each known level, the personal best is replaced and the highscore list
                    // is cleared, then refilled with the server's entries in server order.
                    if (LevelList.level.TryGetValue(serverInfo.index, out level) ) {
                        level.myscore = serverInfo.personalBest;
                        level.highscores.Clear();
                        foreach(Highscores.Entry entry in serverInfo.highscores) {
                            level.highscores.Add(entry);
                        }
                    }
                }
                else {
                    Debug.LogError("Please add level to LevelList init");
                }
            }
            // Listeners are called only after every level has been updated, and not at all on a
            // request error.
            if (HighscoreManager.instance.OnReturnFromServer != null) {
                HighscoreManager.instance.OnReturnFromServer();
            }
        }
        www.Dispose();
    }
    
}
