/*
 * Checks the game against a local game server: what login brings (player key, file URL, synced
 * config and data version), a second boot reusing the kept data, error popups for a bad checksum,
 * an unknown session and a stalled server, friend screen sync and sort, and downloads of files,
 * bundles and localization. LoggedIn resets the world, starts a server, marks the tutorial done
 * and runs until the player is logged in and has friends. Each test owns the server it is handed
 * and disposes of it through using. Tests that point EvbeDorConstants.ServerUrl elsewhere set it
 * back afterwards.
 */
using System.Collections.Generic;
using System.IO;
using EvbeDor;
using UnityEngine;
using Xunit;

public class ServerTests
{
    static GameServerService LoggedIn(out GameServer server, out string files)
    {
        World.Reset();
        // files receives the folder the server serves from; the download test edits it to make a
        // file go missing.
        server = World.StartServer(out files);
        World.Start();
        // A player past the tutorial: the boot takes it to the main screen and logs in, which brings the friends.
        GameUtility.GetGamePlayer().TutorialStepCompleted((int)TutorialCPStateID.IdleCheckpoint);
        GameServerService service = Service.Get<GameServerService>();
        // Waiting on the friend count as well as IsLoggedIn means the friends have arrived before
        // any test reads them.
        World.RunUntil(() => service.IsLoggedIn && GameUtility.GetGamePlayer().getFriends().Count > 0);
        return service;
    }

    [Fact]
    public void LoginDecodesTheCallDataAndAppliesSyncConfigAndFilesData()
    {
        GameServerService service = LoggedIn(out GameServer server, out _);
        using (server)
        {
            // Each assert checks one part of the login applied on the client: the player key,
            // where files are downloaded from, a synced config value and the data sheet version.
            Assert.StartsWith("p", service.Login.player_key);
            Assert.Equal(service.Login.player_key, EvbeDorUtilities.getPlayerKey());
            Assert.Equal(server.BaseUrl + "files/dlc/", Service.Get<ResourceService>().BaseUrl);
            Assert.Equal("5", ((MCustomVariable)GameUtility.GetMetaManager().GetMetaObject(GameConstant.LOADING_SCREEN_TIP_COUNT_ID, "game_variables")).Value);
            Assert.Equal(2, GameStatus.DataSheetVersion);
            HttpTask map = service.MapSocial(new MapSocialRequest { name = "Me", social_id = "fb1", social_type = TYPE_SOCIAL.FACEBOOK });
            World.RunUntil(() => map.Response != null);
            Assert.True(map.Response.IsSuccess());
            // The decoded response mentions the social ID sent, so the request reached the server
            // and its answer was decoded.
            Assert.Contains("fb1", map.Response.GetDecodedResponse());
        }
    }

    [Fact]
    public void ASecondBootSendsTheKeptDataVersionAndKeepsTheUpdatedTables()
    {
        LoggedIn(out GameServer server, out _);
        using (server)
        {
            // Reset clears the world, so the data folder is read before and put back after,
            // letting the second start find what the first boot kept.
            string folder = Application.DataFolder;
            World.Reset();
            Application.DataFolder = folder;
            World.Start();
            bool fetched = false;
            // The handler is hooked only after Start, so just a meta update during the coming
            // login would set fetched.
            MetaManager.OnMetaUpdated += () => fetched = true;
            Assert.Equal(2, GameStatus.DataSheetVersion);
            Assert.Equal("5", ((MCustomVariable)GameUtility.GetMetaManager().GetMetaObject(GameConstant.LOADING_SCREEN_TIP_COUNT_ID, "game_variables")).Value);
            World.RunUntil(() => Service.Get<GameServerService>().IsLoggedIn);
            // Two extra frames give a late meta update time to fire before fetched is checked.
            World.Frames(2);
            Assert.False(fetched);
        }
    }

    [Fact]
    public void BadChecksumShowsTheRetryPopupAndAnUnknownSessionRestartsTheGameAndLogsInAgain()
    {
        GameServerService service = LoggedIn(out GameServer server, out string files);
        string salt = HttpTask.security_salt;
        // A wrong salt makes the request fail its checksum and brings up the error popup; the real
        // salt is put back before the tap, so the retry succeeds.
        HttpTask.security_salt = "wrong";
        HttpTask map = service.MapSocial(new MapSocialRequest { name = "Me" });
        World.RunUntil(() => GameObject.Find("ErrorPopupButton") != null);
        HttpTask.security_salt = salt;
        World.Tap("ErrorPopupButton");
        World.RunUntil(() => map.Response != null && map.Response.IsSuccess());

        server.Dispose();
        // The first server is stopped, and a new one serves the same files from its own state
        // folder, so it does not know the current session.
        using (GameServer other = new GameServer(files, Path.Combine(Application.DataFolder, "other-state")))
        {
            other.Start();
            EvbeDorConstants.ServerUrl = other.BaseUrl;
            map = service.MapSocial(new MapSocialRequest { name = "Me" });
            World.RunUntil(() => GameObject.Find("ErrorPopupButton") != null);
            Assert.Equal(StatusCode.Forbidden, map.Response.Status);
            // The login is kept so the test can show that the restart replaces it with a new one.
            LoginResponse login = service.Login;
            World.Tap("ErrorPopupButton");
            Assert.False(service.IsLoggedIn);
            // The game comes back up as at boot: the player's place, and a new login.
            Assert.True(Service.Get<SceneService>().IsMainScene());
            World.RunUntil(() => service.IsLoggedIn);
            Assert.NotSame(login, service.Login);
        }
    }

    [Fact]
    public void AServerThatTakesTheRequestButNeverAnswersTimesOutToTheRetryPopup()
    {
        GameServerService service = LoggedIn(out GameServer server, out _);
        using (server)
        {
            // Port 0 lets the system pick a free loopback port; the listener takes connections but
            // never answers, so the request waits until the client times out.
            var stalled = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            stalled.Start();
            try
            {
                EvbeDorConstants.ServerUrl = "http://127.0.0.1:" + ((System.Net.IPEndPoint)stalled.LocalEndpoint).Port + "/";
                HttpTask map = service.MapSocial(new MapSocialRequest { name = "Me" });
                World.RunUntil(() => GameObject.Find("ErrorPopupButton") != null);
                // A timed-out request carries this JSON status as its message.
                Assert.Equal("{\"status\":\"Time out\"}", map.Response.Message);
            }
            finally
            {
                // The listener is stopped and the URL set back whether the asserts pass or fail.
                stalled.Stop();
                EvbeDorConstants.ServerUrl = server.BaseUrl;
            }
        }
    }

    [Fact]
    public void TheFriendsScreensSyncMergesIntoTheLocalList_ADeletedFriendStaysGoneAnAcceptedRequestStaysAndAFavouriteIsKept()
    {
        LoggedIn(out GameServer server, out _);
        using (server)
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            ((Friend)player.getFriends().Find(f => f.playerKey == "pseed02")).isFavourite = true;
            World.Tap("MenuButton");
            World.Tap("FriendsButton");
            // Delete and accept buttons are named by player key and show only once the friends
            // screen has its lists, hence the waits.
            World.RunUntil(() => GameObject.Find("DeleteFriend_pseed01") != null);
            World.Tap("DeleteFriend_pseed01");
            World.RunUntil(() => GameObject.Find("AcceptRequest_pseed04") != null);
            World.Tap("AcceptRequest_pseed04");
            // Synced: the server's answer has the friend.
            World.RunUntil(() => player.getFriends().Exists(f => f.playerKey == "pseed04" && ((Friend)f).status == Friend.SYNC_STATUS.SYNCED));
            Assert.False(player.GetSocialData().IsFriend("pseed01"));
            Assert.True(((Friend)player.getFriends().Find(f => f.playerKey == "pseed02")).isFavourite);
            // Exactly one friend request remains after the accept.
            Assert.Single(player.getFriendRequests());
        }
    }

    [Fact]
    public void TheFriendsScreensElementSortListsTheLeadersGroupedByElementInTheirOrder()
    {
        LoggedIn(out GameServer server, out _);
        using (server)
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            World.Tap("MenuButton");
            World.Tap("FriendsButton");
            World.RunUntil(() => GameObject.Find("SortButton") != null);
            // Two taps of the sort button bring the list to the element order checked below.
            World.Tap("SortButton");
            World.Tap("SortButton");
            List<int> elements = new List<int>();
            foreach (Transform row in GameObject.Find("FriendList").transform)
            {
                // Rows are matched to friends by the name Player_ plus key; rows without a
                // matching friend are skipped, and each match adds its leader's element in row
                // order.
                SocialPlayer friend = player.getFriends().Find(f => "Player_" + f.playerKey == row.name);
                if (friend != null)
                {
                    elements.Add(friend.leader.getMetaUnit().UnitElement);
                }
            }
            // Aria's earth, Bram's fire and Cora's water leaders, in the elements' order.
            Assert.Equal(new List<int> { (int)ELEMENT_TYPE.FIRE, (int)ELEMENT_TYPE.WATER, (int)ELEMENT_TYPE.EARTH }, elements);
        }
    }

    /// <summary>
    /// Counts whole-batch completions and keeps the last fail count; the per-file callbacks do
    /// nothing.
    /// </summary>
    class Listener : IMultiDownloader
    {
        public int Completions, LastFailCount = -1;
        public void SingleDownloadSuccess(Downloader downloader, WWW www, string path) { }
        public void SingleDownloadFailed(Downloader downloader, WWW www) { }
        public void AllDownloadComplete(int failCount) { Completions++; LastFailCount = failCount; }
        public void DownloadProgress(int completeCount, int failedCount, int totalTasks) { }
    }

    [Fact]
    public void MultiDownloaderCountsAMissingFileAndRetriesItOnceItIsBack()
    {
        World.Boot();
        using (GameServer server = World.StartServer(out string files))
        {
            string bundle = Path.Combine(files, "dlc/sd/du/k12.assetbundle");
            // With the bundle moved aside the server lacks it, so k12 fails while k11 downloads.
            File.Move(bundle, bundle + ".away");
            var listener = new Listener();
            var downloader = new MultiDownloader(new List<Downloader>
            {
                new Downloader(server.BaseUrl + "files/dlc/sd/du/k11.assetbundle", LocalPath.DLCPath, "k11", 1, null),
                new Downloader(server.BaseUrl + "files/dlc/sd/du/k12.assetbundle", LocalPath.DLCPath, "k12", 1, null),
            }, listener);
            downloader.StartDownloading();
            World.RunUntil(() => listener.Completions == 1);
            Assert.Equal(1, listener.LastFailCount);
            Assert.True(File.Exists(LocalPath.DLCPath + "k11"));
            File.Move(bundle + ".away", bundle);
            // Once the file is back, the retry ends in a second completion with zero failures and
            // k12 on disk.
            downloader.retryFailedRequest();
            World.RunUntil(() => listener.Completions == 2);
            Assert.Equal(0, listener.LastFailCount);
            Assert.True(File.Exists(LocalPath.DLCPath + "k12"));
        }
    }

    /// <summary>
    /// Keeps the path that a successful localization download reports; failures are ignored.
    /// </summary>
    class MtfListener : IMTFDownloader
    {
        public string Path;
        public void MTFDownloadSuccess(string path) { Path = path; }
        public void MTFDownloadFailed(string error) { }
    }

    [Fact]
    public void LocalizationDownloadsOnlyANewerVersion()
    {
        World.Boot();
        using (GameServer server = World.StartServer(out _))
        {
            Service.Get<ResourceService>().SaveAssetVersionLocally("localization.db", 3);
            var listener = new MtfListener();
            var mtf = new MTFDownloader();
            mtf.SetDelegate(listener);
            Task.Create(mtf.CheckAndDownloadLocalization(server.BaseUrl + "files/dlc/", "loc/localization.db.3.zip"));
            World.RunUntil(() => listener.Path != null);
            // With version 3 already kept, the check still reports success, but the lookup returns
            // the key, so no new database was loaded.
            Assert.Equal("ARENA_WIN_TEXT", Service.Get<SqlText>().LoadSqlText("ARENA_WIN_TEXT", null));

            // Lowering the kept version to 2 makes the same call download, raise the kept version
            // to 3 and give the real text.
            Service.Get<ResourceService>().SaveAssetVersionLocally("localization.db", 2);
            listener.Path = null;
            Task.Create(mtf.CheckAndDownloadLocalization(server.BaseUrl + "files/dlc/", "loc/localization.db.3.zip"));
            World.RunUntil(() => listener.Path != null);
            Assert.Equal(3, Service.Get<ResourceService>().GetLocalAssetVersion("localization.db"));
            Assert.Equal("Victory!", Service.Get<SqlText>().LoadSqlText("ARENA_WIN_TEXT", null));
        }
    }

    /// <summary>
    /// Bundle file contents written to disk by the asset tests: a main asset name and named assets
    /// with their types.
    /// </summary>
    const string Bundle = "{\"main\":\"p11\",\"assets\":{\"p11\":{\"type\":\"GameObject\"},\"t11\":{\"type\":\"Texture\"},\"o11\":{\"type\":\"Texture\"}}}";

    [Fact]
    public void AssetLoadsTheMainAssetOrTheNamedAssetsOfABundleFile()
    {
        World.Boot();
        Directory.CreateDirectory(LocalPath.TempPath + "units");
        File.WriteAllText(LocalPath.TempPath + "units/k11.assetbundle", Bundle);
        Asset main = new Asset(new AssetKey("units", "k11"), false, null);
        Asset some = new Asset(new AssetKey("units", "k11"), false, new List<string> { "t11", "x" });
        // Without names the asset loads the bundle's main asset; with a list it keeps only the
        // named assets that exist, so x is dropped and t11 kept.
        World.RunUntil(() => main.Value != null && some.Values != null);
        Assert.Equal("p11", main.Value.name);
        Assert.Equal(new[] { "t11" }, some.Values.Keys);
    }

    [Fact]
    public void UnitBundleLoaderLoadsThePartsItsOptionBitsName()
    {
        World.Boot();
        Directory.CreateDirectory(LocalPath.DLCPath + "sd/du");
        File.WriteAllText(LocalPath.DLCPath + "sd/du/k11.assetbundle", Bundle);
        MUnit unit = (MUnit)GameUtility.GetMetaManager().GetMetaObject(11, "unit_stats");
        var assets = new UnitAssetCollection();
        var loader = new UnitBundleLoader(assets);
        Task thumbOnly = Task.Create(loader.loadUnitResourceFlow(unit, (int)UNIT_RESOURCE_OPTION.THUMNAIL));
        // One flow asks for the thumbnail alone and one for prefab and thumbnail; neither option
        // names the portrait, so none is loaded.
        Task prefabAndThumb = Task.Create(loader.loadUnitResourceFlow(unit, (int)(UNIT_RESOURCE_OPTION.PREFAB | UNIT_RESOURCE_OPTION.THUMNAIL)));
        World.RunUntil(() => assets.getAssetCnt(11) == 2);
        // Extra frames let both flows finish after the asset count reaches two.
        World.Frames(5);
        Assert.Equal("p11", loader.getUnitResource(UNIT_ASSET_TYPE.PREFAB).name);
        Assert.Equal("t11", loader.getUnitResource(UNIT_ASSET_TYPE.THUMB).name);
        Assert.Null(loader.getUnitResource(UNIT_ASSET_TYPE.PORTRAIT));
    }
}
