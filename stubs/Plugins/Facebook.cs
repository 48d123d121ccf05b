// Plain stand-in for the Facebook Unity SDK (5.x/6.x API), not the SDK itself: no sign-in service is reached. Init
// succeeds, Login signs in one local test account kept here, Graph requests are answered from that account's data
// (read from the request's path and query), callbacks run synchronously; MiniJSON works through System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Facebook;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);

    public delegate void InitDelegate();

    public enum HttpMethod
    {
        GET,
        POST
    }
}

public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; }

    public string Error { get; }

    public override string ToString() => Error == null ? Text : "error " + Error;
}

/// <summary>A ScriptableObject in the SDK; a static class here, as the game uses only its static members.</summary>
public static class FB
{
    private sealed class Profile
    {
        public string Id;
        public string Name;
        public long? Score;
        public string[] Friends;
    }

    private const string AppName = "Heroes of the Vortex";
    private const string TestAccountId = "100000000000001";
    private const string NoSession = "An active access token must be used to query information about the current user.";
    private static readonly string[] s_fields = { "id", "name", "picture", "scores" };

    // The local test account, and its two friends who play the game too.
    private static readonly Dictionary<string, Profile> s_profiles = new[]
    {
        new Profile { Id = TestAccountId, Name = "Test Player", Friends = new[] { "100000000000002", "100000000000003" } },
        new Profile { Id = "100000000000002", Name = "Aiko Tanaka", Score = 1200, Friends = new[] { TestAccountId } },
        new Profile { Id = "100000000000003", Name = "Ben Okafor", Score = 850, Friends = new[] { TestAccountId } },
    }.ToDictionary(p => p.Id);

    private static bool s_initialized;
    private static int s_posts;

    public static string AppId => "200000000000001";

    /// <summary>The signed-in account's id; empty when logged out.</summary>
    public static string UserId { get; private set; } = "";

    public static bool IsLoggedIn => UserId != "";

    public static void Init(InitDelegate onInitComplete)
    {
        s_initialized = true;
        Debug.Log("[Facebook] Init: app " + AppId);
        Later(() => onInitComplete?.Invoke());
    }

    /// <summary>Signs in the local test account, granting the permissions asked for.</summary>
    public static void Login(string scope = "", FacebookDelegate callback = null)
    {
        if (!s_initialized)
        {
            Reply("Login", Failure(1, "FB.Init() has not been called"), callback);
            return;
        }
        UserId = TestAccountId;
        string[] granted = (scope ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        Reply("Login " + scope, Success(Obj("is_logged_in", true, "user_id", UserId, "granted_permissions", granted)), callback);
    }

    public static void Logout()
    {
        Debug.Log("[Facebook] Logout " + UserId);
        UserId = "";
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
    {
        Reply(method + " " + query, Answer(query, method, formData), callback);
    }

    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
        string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
        Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
    {
        string target = string.IsNullOrEmpty(toId) ? UserId : toId;
        FBResult result = IsLoggedIn ? Success(Obj("post_id", target + "_" + ++s_posts)) : Failure(2500, NoSession);
        Reply("Feed to " + target + ": " + linkName + " " + link, result, callback);
    }

    private static void Reply(string request, FBResult result, FacebookDelegate callback)
    {
        Debug.Log("[Facebook] " + request + " -> " + result);
        Later(() => callback?.Invoke(result));
    }

    /// <summary>The SDK answers on a later frame, as its answers come from the device and the network.</summary>
    private static void Later(Action answer)
    {
        GameObject runner = GameObject.Find("FacebookAnswers") ?? new GameObject("FacebookAnswers", typeof(FacebookAnswers));
        UnityEngine.Object.DontDestroyOnLoad(runner);
        runner.GetComponent<FacebookAnswers>().Pending.Enqueue(answer);
    }


    /// <summary>GET /{me|id}, /{me|id}/friends and /{me|id}/scores, and POST /me/scores; the query and form give the parameters.</summary>
    private static FBResult Answer(string query, HttpMethod method, Dictionary<string, string> formData)
    {
        if (!IsLoggedIn)
        {
            return Failure(2500, NoSession);
        }
        string[] parts = query.Split('?', 2);
        var args = new Dictionary<string, string>(formData ?? new Dictionary<string, string>());
        foreach (string pair in (parts.Length > 1 ? parts[1] : "").Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = pair.Split('=', 2);
            args[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
        }
        string[] path = parts[0].Trim('/').Split('/');
        if (!s_profiles.TryGetValue(path[0] == "me" ? UserId : path[0], out Profile profile))
        {
            return Failure(803, "Some of the aliases you requested do not exist: " + path[0]);
        }
        string edge = string.Join("/", path.Skip(1));
        if (method == HttpMethod.POST)
        {
            return edge == "scores" && profile.Id == UserId ? PostScore(profile, args) : Failure(100, "Unsupported post request: " + parts[0]);
        }
        if (edge == "scores")
        {
            return Success(Scores(profile));
        }
        if (edge != "" && edge != "friends")
        {
            return Failure(100, "Unknown path components: /" + edge);
        }
        string[] fields = (args.TryGetValue("fields", out string list) ? list : "id,name")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string unknown = fields.FirstOrDefault(f => !s_fields.Contains(FieldName(f)));
        if (unknown != null)
        {
            return Failure(100, "Tried accessing nonexisting field (" + unknown + ")");
        }
        if (edge == "")
        {
            return Success(Select(profile, fields));
        }
        int limit = args.TryGetValue("limit", out string l) && int.TryParse(l, out int n) ? n : 25;
        List<object> data = profile.Friends.Take(limit).Select(id => (object)Select(s_profiles[id], fields)).ToList();
        return Success(Obj("data", data, "summary", Obj("total_count", (long)profile.Friends.Length)));
    }

    private static FBResult PostScore(Profile profile, Dictionary<string, string> args)
    {
        if (!args.TryGetValue("score", out string text) || !long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long score))
        {
            return Failure(100, "Param score must be an integer");
        }
        profile.Score = score;
        return Success(Obj("success", true));
    }

    /// <summary>The requested fields of a profile; "picture" takes .width(n) and .height(n), "scores" is left out when there is none.</summary>
    private static Dictionary<string, object> Select(Profile profile, string[] fields)
    {
        var answer = new Dictionary<string, object>();
        foreach (string field in fields)
        {
            long Size(string key) => long.TryParse(Regex.Match(field, @"\." + key + @"\((\d+)\)").Groups[1].Value, out long size) ? size : 50;
            object value = FieldName(field) switch
            {
                "id" => profile.Id,
                "name" => profile.Name,
                "picture" => Obj("data", Obj("height", Size("height"), "is_silhouette", false, "url", "https://cdn.example/fb/" + profile.Id + ".jpg",
                    "width", Size("width"))),
                "scores" when profile.Score.HasValue => Scores(profile),
                _ => null,
            };
            if (value != null)
            {
                answer[FieldName(field)] = value;
            }
        }
        return answer;
    }

    /// <summary>The field's name without its modifiers: "picture" of "picture.width(320)".</summary>
    private static string FieldName(string field) => Regex.Match(field, @"^\w*").Value;

    private static Dictionary<string, object> Scores(Profile profile)
    {
        var data = new List<object>();
        if (profile.Score.HasValue)
        {
            data.Add(Obj("user", Obj("id", profile.Id, "name", profile.Name), "score", profile.Score.Value, "application", Obj("name", AppName, "id", AppId)));
        }
        return Obj("data", data);
    }

    /// <summary>A JSON object from its names and values in turn.</summary>
    private static Dictionary<string, object> Obj(params object[] namesAndValues)
    {
        return Enumerable.Range(0, namesAndValues.Length / 2).ToDictionary(i => (string)namesAndValues[2 * i], i => namesAndValues[2 * i + 1]);
    }

    private static FBResult Success(object answer) => new FBResult(Json.Serialize(answer));

    /// <summary>A Graph error: the error object as text, and its message as the result's error.</summary>
    private static FBResult Failure(int code, string message)
    {
        string text = "(#" + code + ") " + message;
        return new FBResult(Json.Serialize(Obj("error", Obj("message", text, "type", "OAuthException", "code", (long)code))), text);
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>JSON text as Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null; null when the text is not JSON.</summary>
        public static object Deserialize(string json)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return ToObject(document.RootElement);
                }
            }
            catch (Exception e) when (e is JsonException || e is ArgumentNullException)
            {
                return null;
            }
        }

        /// <summary>Dictionaries as objects, lists and arrays as arrays, enums as their names (System.Text.Json's writer).</summary>
        public static string Serialize(object obj) => JsonSerializer.Serialize(obj, s_options);

        private static object ToObject(JsonElement element)
        {
            return element.ValueKind switch
            {
                JsonValueKind.Object => element.EnumerateObject().GroupBy(p => p.Name).ToDictionary(g => g.Key, g => ToObject(g.Last().Value)),
                JsonValueKind.Array => element.EnumerateArray().Select(ToObject).ToList(),
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number => element.TryGetInt64(out long integer) ? integer : (object)element.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => null,
            };
        }
    }
}

/// <summary>Gives the Facebook stand-in's answers at the next frame.</summary>
public class FacebookAnswers : MonoBehaviour
{
    public readonly Queue<Action> Pending = new Queue<Action>();

    void Update()
    {
        for (int count = Pending.Count; count > 0; count--)
        {
            Pending.Dequeue()();
        }
    }
}
