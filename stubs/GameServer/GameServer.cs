// Stand-in for the game's server (not the real server): a small HTTP server of its own, listening on 127.0.0.1 only,
// started by host/ and by the tests. It answers the calls that the client makes from each request and a small state
// (accounts, players, sessions, each player's friends and requests among the other players of players.json), kept
// in state.json of its state folder so that a later run knows the same accounts: the account login gives a session
// token and salt; game calls come as zlib + Base64 JSON in GB_ZIP_DATA, signed with the salt, and are answered with
// zlib JSON whose payloads are RC4-ciphered with the token, signed in the GB_CHECKSUM header, with config_data,
// files_data and sync_data as the client needs them; an unknown session gets 403. It also serves the files of its
// folder under /files/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using EvbeDor;
using Ionic.Zlib;
using JsonFx.Json;

public sealed class GameServer : IDisposable
{
    private sealed class Account
    {
        public string UserId;
        public string Token;
        public string Salt;
    }

    private sealed class PlayerState
    {
        public string UserId;
        public string Name = "";
        public string SocialId = "";
        public int SocialType;
        public int PremiumCurrency = 50;
        public int VipRank;
        public bool GemsClaimed;
        public int ArenaPoints;
        public List<int> FreeSummons = new List<int>();
        public List<string> Friends = new List<string>();
        public List<string> Requests = new List<string>();
    }

    /// <summary>The other players (players.json in the files): the friends and requests a new player starts with, and all.</summary>
    private sealed class OtherPlayers
    {
        public List<string> friends = new List<string>();
        public List<string> requests = new List<string>();
        public List<Dictionary<string, object>> players = new List<Dictionary<string, object>>();

        public Dictionary<string, object> Get(string key)
        {
            return players.FirstOrDefault(p => (string)p["playerKey"] == key);
        }
    }

    /// <summary>What the server keeps between runs.</summary>
    private sealed class State
    {
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        public Dictionary<string, PlayerState> Players = new Dictionary<string, PlayerState>();
    }

    /// <summary>The gems a premium summon costs, and the gems the tutorial's claim gives.</summary>
    public const int PREMIUM_SUMMON_COST = 5;
    public const int CLAIMED_GEMS = 10;
    /// <summary>Seconds a friend request waits for an answer.</summary>
    public const long REQUEST_TIME = 3 * 24 * 3600;
    /// <summary>The arena points a win gives and a loss takes.</summary>
    public const int ARENA_WIN_POINTS = 20, ARENA_LOSS_POINTS = 5;

    private readonly Random m_random = new Random();

    private readonly HttpListener m_listener = new HttpListener();
    private readonly string m_files;
    private readonly string m_stateFile;
    private readonly State m_state;
    private readonly Dictionary<string, Account> m_accounts;
    private readonly Dictionary<string, PlayerState> m_players;
    private readonly object m_lock = new object();

    /// <summary>The client version the server supports; a client below it must update.</summary>
    public string LiveVersion = "1.0.0";

    /// <summary>The localization file the configuration names, under the DLC folder.</summary>
    public string LocalizationFile = "loc/localization.db.3.zip";

    /// <summary>A server of the files of filesFolder, whose state is kept in stateFolder.</summary>
    public GameServer(string filesFolder, string stateFolder, int port = 0)
    {
        m_files = filesFolder;
        m_stateFile = Path.Combine(Directory.CreateDirectory(stateFolder).FullName, "state.json");
        m_state = File.Exists(m_stateFile) ? JsonReader.Deserialize<State>(File.ReadAllText(m_stateFile)) : new State();
        m_accounts = m_state.Accounts;
        m_players = m_state.Players;
        if (port == 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseUrl = "http://127.0.0.1:" + port + "/";
        m_listener.Prefixes.Add(BaseUrl);
    }

    public string BaseUrl { get; private set; }

    public void Start()
    {
        m_listener.Start();
        new Thread(() =>
        {
            while (m_listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = m_listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
                catch (HttpListenerException)
                {
                    return;
                }
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        m_listener.Close();
    }

    private void Serve(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        try
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            if (path.StartsWith("files/"))
            {
                string file = Path.Combine(m_files, path.Substring("files/".Length));
                if (File.Exists(file)) Write(response, 200, File.ReadAllBytes(file));
                else Fail(response, 404, "Not Found");
                return;
            }
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            Dictionary<string, object> wrapper = JsonReader.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(body));
            DictionaryExtended fields = new DictionaryExtended(JsonReader.Deserialize<Dictionary<string, object>>(
                ZlibStream.UncompressString(Convert.FromBase64String((string)wrapper["GB_ZIP_DATA"]))));
            lock (m_lock)
            {
                Account account = path == "base/player/login" ? AccountOf(fields.Get<string>("game_user_id")) : AccountOf(PlayerOf(fields)?.UserId);
                if (path == "account/login")
                {
                    AccountLogin(response, fields);
                }
                else if (account == null)
                {
                    Fail(response, 403, "Forbidden");
                }
                else if (context.Request.QueryString["GB_CHECKSUM"] != EvbeDorUtilities.calculateServerChecksum(body, account.Salt))
                {
                    Fail(response, 400, "Bad Checksum");
                }
                else
                {
                    GameCall(response, path, fields, account);
                }
                File.WriteAllText(m_stateFile, JsonWriter.Serialize(m_state));
            }
        }
        catch (Exception e) when (m_listener.IsListening && !(e is HttpListenerException))
        {
            Console.Error.WriteLine("[GameServer] " + e);
            try
            {
                Fail(response, 500, e.GetType().Name);
            }
            catch (Exception)
            {
                // The client hung up before the answer.
            }
        }
        catch (Exception)
        {
            // The server was stopped, or the client hung up, while it answered.
        }
    }

    private Account AccountOf(string userId)
    {
        return m_accounts.Values.FirstOrDefault(a => a.UserId == userId);
    }

    /// <summary>The player of a known session: its key logged in here, with the session token of that key.</summary>
    private PlayerState PlayerOf(DictionaryExtended fields)
    {
        string key = fields.Get<string>("player_key");
        PlayerState player;
        return key != null && m_players.TryGetValue(key, out player) && fields.Get<string>("session_token") == UtilityBinding.getSessionToken(key) ? player : null;
    }

    private static string NewSecret()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    }

    /// <summary>The account of a device, with a new session token and salt at each login.</summary>
    private void AccountLogin(HttpListenerResponse response, DictionaryExtended fields)
    {
        string device = fields.Get<string>("device_token");
        Account account;
        if (!m_accounts.TryGetValue(device, out account))
        {
            m_accounts[device] = account = new Account { UserId = "u" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(device))).Substring(0, 12).ToLowerInvariant() };
        }
        account.Token = NewSecret();
        account.Salt = NewSecret();
        Dictionary<string, object> answer = new Dictionary<string, object>
        {
            { "status", "ok" }, { "info", account.Salt }, { "status_no", (int)StatusCode.SUCCESS }, { "token", account.Token }, { "game_user_id", account.UserId },
        };
        Write(response, 200, Encoding.UTF8.GetBytes(JsonWriter.Serialize(answer)));
    }

    private void GameCall(HttpListenerResponse response, string path, DictionaryExtended fields, Account account)
    {
        Dictionary<string, object> payload;
        int status = (int)StatusCode.SUCCESS;
        string playerKey = "p" + account.UserId;
        Dictionary<string, object> answer = new Dictionary<string, object>();
        switch (path)
        {
            case "base/player/login":
                if (!m_players.ContainsKey(playerKey))
                {
                    OtherPlayers others = Others();
                    m_players[playerKey] = new PlayerState { UserId = account.UserId, Friends = others.friends, Requests = others.requests };
                }
                PlayerState state = m_players[playerKey];
                payload = new Dictionary<string, object>
                {
                    { "player_key", playerKey }, { "session_token", UtilityBinding.getSessionToken(playerKey) }, { "server_identifier", "local" },
                    { "name", state.Name }, { "social_id", state.SocialId }, { "social_type", state.SocialType }, { "vip_rank", state.VipRank },
                    { "primary_currency", state.PremiumCurrency }, { "last_login", (int)EvbeDorUtilities.CurrentTimeStamp() },
                };
                if (fields.Get<string>("game_configs") == "1")
                {
                    AddConfig(answer, fields.Get<int>("data_version"));
                }
                break;
            case "base/social/map":
                m_players[playerKey].Name = fields.Get<string>("name");
                m_players[playerKey].SocialId = fields.Get<string>("social_id");
                m_players[playerKey].SocialType = fields.Get<int>("social_type");
                payload = new Dictionary<string, object> { { "social_id", m_players[playerKey].SocialId } };
                break;
            case "base/gacha/claim_gem":
                payload = new Dictionary<string, object>();
                if (m_players[playerKey].GemsClaimed)
                {
                    status = 409;
                    break;
                }
                m_players[playerKey].GemsClaimed = true;
                m_players[playerKey].PremiumCurrency += CLAIMED_GEMS;
                payload["gems"] = CLAIMED_GEMS;
                break;
            case "base/player/daily_login":
                payload = new Dictionary<string, object>();
                m_players[playerKey].PremiumCurrency += fields.Get<int>("gems");
                break;
            case "base/player/convert_gem":
                payload = new Dictionary<string, object>();
                if (m_players[playerKey].PremiumCurrency < 1)
                {
                    status = 402;
                    break;
                }
                m_players[playerKey].PremiumCurrency--;
                break;
            case "base/gacha/summon":
                payload = Summon(m_players[playerKey], fields.Get<int>("gacha_id"), fields.Get<int>("free") == 1, ref status);
                break;
            case "base/social/friends":
                PlayerState me = m_players[playerKey];
                OtherPlayers all = Others();
                me.Friends = me.Friends.Union(fields.Get<object[]>("added").Cast<string>().Where(key => all.Get(key) != null))
                    .Except(fields.Get<object[]>("deleted").Cast<string>()).ToList();
                me.Requests.RemoveAll(me.Friends.Contains);
                payload = new Dictionary<string, object>
                {
                    { "friend_info", me.Friends.Select(all.Get).ToList() },
                    { "friend_request", me.Requests.Select(key => new Dictionary<string, object> { { "friend_info", all.Get(key) }, { "expire_time", EvbeDorUtilities.CurrentTimeStamp() + REQUEST_TIME } }).ToList() },
                };
                break;
            case "base/social/reject":
                m_players[playerKey].Requests.Remove(fields.Get<string>("friend_key"));
                payload = new Dictionary<string, object>();
                break;
            case "base/social/strangers":
                me = m_players[playerKey];
                payload = new Dictionary<string, object>
                {
                    { "stranger", Others().players.Where(p => !me.Friends.Concat(me.Requests).Contains((string)p["playerKey"])).ToList() },
                };
                break;
            case "base/pvp/main":
                payload = new Dictionary<string, object> { { "matching_list", JsonReader.Deserialize<object[]>(File.ReadAllText(Path.Combine(m_files, "arena.json"))) } };
                break;
            case "base/pvp/end_battle":
                bool win = fields.Get<bool>("win");
                int points = win ? ARENA_WIN_POINTS : -Math.Min(ARENA_LOSS_POINTS, m_players[playerKey].ArenaPoints);
                m_players[playerKey].ArenaPoints += points;
                payload = new Dictionary<string, object> { { "win", win }, { "points_gained", points }, { "arena_points", m_players[playerKey].ArenaPoints } };
                break;
            default:
                Fail(response, 404, "Not Found");
                return;
        }
        PlayerState player = m_players[playerKey];
        answer["status_data"] = new Dictionary<string, object> { { "status_no", status }, { "status_message", status == (int)StatusCode.SUCCESS ? "OK" : "Refused" }, { "time", EvbeDorUtilities.CurrentTimeStamp() } };
        answer["call_data"] = Cipher(account, payload);
        answer["sync_data"] = Cipher(account, new Dictionary<string, object> { { "premium_currency", player.PremiumCurrency }, { "vip_rank", player.VipRank } });
        byte[] bytes = ZlibStream.CompressString(JsonWriter.Serialize(answer));
        response.Headers["GB_CHECKSUM"] = EvbeDorUtilities.calculateServerChecksum(bytes, account.Salt);
        Write(response, 200, bytes);
    }

    private OtherPlayers Others()
    {
        return JsonReader.Deserialize<OtherPlayers>(File.ReadAllText(Path.Combine(m_files, "players.json")));
    }

    /// <summary>A unit of the gacha's pool (gacha.json in the files); a premium summon costs gems but the player's first of each gacha.</summary>
    private Dictionary<string, object> Summon(PlayerState player, int gachaId, bool free, ref int status)
    {
        DictionaryExtended pools = new DictionaryExtended(JsonReader.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(m_files, "gacha.json"))));
        object[] pool = pools.Get<object[]>(gachaId.ToString());
        bool premium = gachaId == 2;
        free = free && !player.FreeSummons.Contains(gachaId);
        if (free)
        {
            player.FreeSummons.Add(gachaId);
        }
        if (pool == null || (premium && !free && player.PremiumCurrency < PREMIUM_SUMMON_COST))
        {
            status = 402;
            return new Dictionary<string, object>();
        }
        if (premium && !free)
        {
            player.PremiumCurrency -= PREMIUM_SUMMON_COST;
        }
        object unit = pool[m_random.Next(pool.Length)];
        return new Dictionary<string, object>
        {
            { "units", new[] { unit } },
            { "gacha_items", new[] { new Dictionary<string, object> { { "Type", 1 }, { "ID", unit }, { "Quantity", 1 } } } },
        };
    }

    /// <summary>The configuration, and the meta tables of the server's data update when the client's data is older.</summary>
    private void AddConfig(Dictionary<string, object> answer, int clientDataVersion)
    {
        DictionaryExtended update = new DictionaryExtended(JsonReader.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(m_files, "meta_update.json"))));
        answer["config_data"] = new Dictionary<string, object>
        {
            { "_id", update.Get<int>("version") }, { "live_version", LiveVersion }, { "dlc_base_url", BaseUrl + "files/dlc/" },
            { "localization_file_name", LocalizationFile }, { "languages", "ENGLISH" },
        };
        if (clientDataVersion < update.Get<int>("version"))
        {
            answer["files_data"] = update.Get<Dictionary<string, object>>("tables");
        }
    }

    private static string Cipher(Account account, Dictionary<string, object> payload)
    {
        return Convert.ToBase64String(new RC4(account.Token).Decrypt(Encoding.UTF8.GetBytes(JsonWriter.Serialize(payload))));
    }

    private static void Write(HttpListenerResponse response, int status, byte[] bytes)
    {
        response.StatusCode = status;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
    }

    private static void Fail(HttpListenerResponse response, int status, string message)
    {
        response.Headers["HTTP_CODE"] = status.ToString();
        response.Headers["STATUS"] = message;
        Write(response, status, Encoding.UTF8.GetBytes(message));
    }
}
