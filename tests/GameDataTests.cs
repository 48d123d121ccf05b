/*
 * Checks the game's local data against the shipped tables: a fresh player and its reload from the
 * save file, the version file, merging and capping friends, evolution and promotion refusals in
 * the UI, crafting building levels, the text sheet, and meta lookups. Most tests begin with
 * BootPlayer, so each one starts from a freshly booted world and its default player. The UI tests
 * then drive popups by tapping objects by name through World and read back the player's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;
using Xunit;

public class GameDataTests
{
    /// <summary>
    /// Boots the world and returns the player that the boot set up, so every test that calls it
    /// sees the same starting player and data.
    /// </summary>
    static GamePlayer BootPlayer()
    {
        World.Boot();
        return GameUtility.GetGamePlayer();
    }

    [Fact]
    public void BootGivesTheDefaultPlayerAndASecondBootLoadsTheSavedOne()
    {
        GamePlayer player = BootPlayer();
        Assert.Equal(2, player.GetAllUnits().Count);
        Assert.Equal(5000, player.resources["resource1"]);
        Assert.Equal(-1, player.GetLastCompletedTutorialSubCheckpoint());
        // Each call below changes a different part of the player (units, items, tutorial step and
        // sub-checkpoint, trigger point, extra info), so the round trip covers all of them.
        player.AddUnit(483, true, true, true);
        player.AddItem(2101, 3);
        player.TutorialStepCompleted(5);
        player.TutorialSubCheckpointCompleted(2);
        player.SaveTriggerPoint(27);
        player.SaveExtraInfo("a", "b", new Dictionary<string, object> { { "x", 1 } });
        // The save must happen before the handler below reads the file, or the loaded player would
        // lack these edits.
        GameUtility.GetGameStateManager().SaveIfDirty();
        // Both players are turned into JSON strings, so one equality check compares every saved
        // field at once.
        string saved = JsonWriter.Serialize(player.ToDict());

        // A new handler reads the player back from the save file, as a second boot would.
        Player loaded = new GamePlayerHandler().GetPlayer();
        Assert.Equal(saved, JsonWriter.Serialize(loaded.ToDict()));
        // A zero-byte save file makes the handler return null instead of a player.
        File.WriteAllBytes(LocalPath.GameStatePath + EvbeDorUtilities.GameStateFileName(), new byte[0]);
        Assert.Null(new GamePlayerHandler().GetPlayer());
    }

    [Fact]
    public void VersionFileRoundTrips()
    {
        World.Reset();
        GameStatus.DataSheetVersion = 12;
        GameStatus.PromoAssetsVersion = 3;
        GameStatus.SaveVersionInfo();
        // Both versions are set to zero, so the values checked after LoadVersionInfo can only come
        // from the file.
        GameStatus.DataSheetVersion = GameStatus.PromoAssetsVersion = 0;
        GameStatus.LoadVersionInfo();
        Assert.Equal(12, GameStatus.DataSheetVersion);
        Assert.Equal(3, GameStatus.PromoAssetsVersion);
    }

    /// <summary>
    /// Builds a social player whose key also serves as its name, with a leader of the given unit ID
    /// at zero experience and the remaining arguments set to zero or null.
    /// </summary>
    static SocialPlayer Other(string key, uint unitId, int level = 1)
    {
        Unit leader = new Unit(unitId) { exp = 0 };
        return new SocialPlayer(key, key, level, leader, 0, null, 0);
    }

    [Fact]
    public void SocialDataMergesTheServerListAndKeepsItsLimits()
    {
        GamePlayer player = BootPlayer();
        SocialData social = new SocialData();
        Assert.True(social.AddFriend(Other("p1", 1), Friend.SYNC_STATUS.SYNCED));
        Assert.True(social.AddFriend(Other("p2", 2), Friend.SYNC_STATUS.UNSYNCED));
        // Locally p1 is synced and p2 unsynced, while the server list holds p1 and p3 but not p2.
        social.UpdateFriendsFromServer(new UpdateFriendsResponse { friend_info = new List<SocialPlayer> { Other("p1", 1), Other("p3", 3) } });
        List<string> added, deleted;
        // Traced through the merge: added gets p2, the local friend the server lacked, and deleted
        // gets p3, the one only the server listed.
        social.GetUpdatedFriendIDs(out added, out deleted);
        Assert.Equal(new[] { "p2" }, added);
        Assert.Equal(new[] { "p3" }, deleted);

        // SocialData reads the friend limit from the booted player, so a new SocialData takes
        // exactly that many friends and refuses the next one.
        int limit = (int)(uint)player.GetCurrentFriendLimit();
        SocialData full = new SocialData();
        for (int i = 0; i < limit; i++)
        {
            Assert.True(full.AddFriend(Other("f" + i, 1), Friend.SYNC_STATUS.SYNCED));
        }
        Assert.False(full.AddFriend(Other("one more", 1), Friend.SYNC_STATUS.SYNCED));

        // r1 is stamped one second before now and r2 600 seconds after; only r2 is listed, so a
        // request whose stamp has already passed is left out.
        social.AddFriendRequest(new FriendRequest(Other("r1", 1), EvbeDorUtilities.CurrentTimeStamp() - 1));
        social.AddFriendRequest(new FriendRequest(Other("r2", 1), EvbeDorUtilities.CurrentTimeStamp() + 600));
        Assert.Equal(new[] { "r2" }, social.getFriendRequests().ConvertAll(p => p.playerKey));

        // p3, whom the merge marked DELETED, is no ally; a friend again, it is.
        Assert.DoesNotContain(social.getAllies(ELEMENT_TYPE.EARTH, false), p => p.playerKey == "p3");
        Assert.True(social.AddFriend(Other("p3", 3), Friend.SYNC_STATUS.SYNCED));
        List<SocialPlayer> earth = social.getAllies(ELEMENT_TYPE.EARTH, false);
        Assert.Contains(earth, p => p.playerKey == "p3");
        // p1 is still a friend yet is missing from this list, so getAllies does not return every
        // friend.
        Assert.DoesNotContain(earth, p => p.playerKey == "p1");
    }

    [Fact]
    public void SortersReadTheLeaderThatAddFriendSets()
    {
        BootPlayer();
        SocialPlayer strong = Other("strong", 483), weak = Other("weak", 11);
        SocialPlayer noLeader = new SocialPlayer("none", "none", 1, null, 0, null, 0);
        // The player came without a leader; AddFriend fills one in, and the sorters depend on
        // reading it.
        new SocialData().AddFriend(noLeader, Friend.SYNC_STATUS.SYNCED);
        Assert.NotNull(noLeader.leader);
        var list = new List<SocialPlayer> { weak, strong };
        // The list starts with weak, so the sort has to move strong ahead of it for the assert to
        // pass.
        list.Sort(new SortSocialPlayerByHP());
        Assert.Equal(new[] { "strong", "weak" }, list.ConvertAll(p => p.playerKey));
    }

    [Fact]
    public void AnEvolutionIsRefusedWithoutItsMaterials_WithThemItTakesThem()
    {
        GamePlayer player = BootPlayer();
        Unit knight = player.AddUnit(1, true, true, false);
        // GetLevelXP at the meta unit's MaxLevel gives the experience that brings the knight to
        // its top level.
        knight.AddExp(knight.GetLevelXP(knight.getMetaUnit().MaxLevel));
        int gold = player.Gold;
        UnitEvolvePopupHandler.Open(new GameObject("Squad"), knight);
        World.Tap("YesButton");
        Assert.Equal(1u, knight.unit_id);
        Assert.Equal(gold, player.Gold);
        Assert.NotNull(GameObject.Find("InfoPopup"));
        // Two of item 4001 and one of 4002 are given; the evolution uses one of each, which leaves
        // the 1 and 0 asserted below.
        player.AddEvolutionItem(4001, 2);
        player.AddEvolutionItem(4002, 1);
        UnitEvolvePopupHandler.Open(new GameObject("Squad"), knight);
        World.Tap("YesButton");
        Assert.Equal(323u, knight.unit_id);
        Assert.Equal(1, player.GetEvolutionItemAmount(4001));
        Assert.Equal(0, player.GetEvolutionItemAmount(4002));
        // The cost is asked for a new Unit(1), the pre-evolution ID, because knight now carries ID
        // 323.
        Assert.Equal(gold - player.GetEvolutionCost(new Unit(1)), player.Gold);
    }

    [Fact]
    public void APromotionIsRefusedWithoutItsGoldOrItsMaterial_EachSaidAsSuch()
    {
        GamePlayer player = BootPlayer();
        World.Frames(1);
        Unit knight = player.AddUnit(1, true, false, false);
        Service.Get<SceneService>().EnterMainScreen(false);
        World.Frames(2);
        World.Tap("MenuButton");
        World.Tap("UnitButton");
        World.Tap("UnitListItem_1");
        int gold = player.Gold;
        // resource1 is set to zero and later refilled from player.Gold, the test treating the two
        // as one amount; at zero the first attempt is refused for gold.
        player.resources["resource1"] = 0;
        World.Tap("PromoteButton");
        World.Tap("YesButton");
        Assert.Equal("Not enough gold", GameObject.Find("InfoPopup").transform.Find("Title").GetComponent<UILabel>().text);
        World.Tap("InfoPopupButton");
        World.Frames(1);
        // Dismissing the info popup also closes the promotion details.
        Assert.Null(GameObject.Find("UnitPromotionDetailsHandler"));
        player.resources["resource1"] = gold;
        World.Tap("PromoteButton");
        World.Tap("YesButton");
        Assert.Equal("Not enough materials", GameObject.Find("InfoPopup").transform.Find("Title").GetComponent<UILabel>().text);
        // The refusal for materials leaves the promotion level at 0 and the gold where it was.
        Assert.Equal(0, knight.promotion);
        Assert.Equal(gold, player.Gold);
    }

    [Fact]
    public void CraftingBuildingUpgradesThroughItsLevelsAndOffersRecipes()
    {
        GamePlayer player = BootPlayer();
        // Building 1 of the buildings table is cast to MCraftingBuilding, and the player returns
        // its crafting building state for that meta.
        MCraftingBuilding meta = (MCraftingBuilding)GameUtility.GetMetaManager().GetMetaObject(1, "buildings");
        CraftingBuilding forge = player.GetCraftingBuilding(meta);
        Assert.Equal(1, forge.buildingLevel);
        Assert.Equal(2, forge.GetNextLevelData().level);
        Assert.True(forge.UpgradeBuilding());
        Assert.True(forge.UpgradeBuilding());
        // From level 1 two upgrades succeed and the third is refused, with no next-level data
        // left, so this building tops out at level 3.
        Assert.False(forge.UpgradeBuilding());
        Assert.Null(forge.GetNextLevelData());
        Assert.Equal(3, forge.GetCurrentLevelData().level);
        Assert.Equal(2, forge.GetRecipes().Count);
        Assert.Equal(1001u, forge.GetRecipeByID(3001).ItemId);
        Assert.Equal(NotifType.None, forge.getBuildingNotification());
        player.AddItem(2101, 1);
        // The notice goes from None with no item 2101, to Red with one, to Green with two,
        // following how many of that item the player holds.
        Assert.Equal(NotifType.Red, forge.getBuildingNotification());
        player.AddItem(2101, 1);
        Assert.Equal(NotifType.Green, forge.getBuildingNotification());
    }

    [Fact]
    public void TextSheetKeepsTheFirstTextOfAKeyAndGivesBackUnknownKeys()
    {
        // The sheet is caret-separated with a header row; T_TEST comes twice, and only its first
        // text is kept.
        Text.LoadLocalizedTextFromDisk(new TextAsset("ID^KEY^NOTE^ENGLISH\n1^T_TEST^^first\n2^T_TEST^^second\n3^T_LIST01^^a\n4^T_LIST02^^b\n"));
        Assert.Equal("first", Text.Get("T_TEST"));
        // An unknown key comes back as the key itself instead of an empty string or null.
        Assert.Equal("T_UNKNOWN", Text.Get("T_UNKNOWN"));
        Assert.Equal(3, Text.SizeByKey("T_LIST"));
    }

    [Fact]
    public void MetaLookupsFollowTheShippedData()
    {
        GamePlayer player = BootPlayer();
        Assert.Equal(15, GameUtility.GetDungeonNodeList(1).Count);
        Assert.False(GameUtility.IsDungeonUnlock(102));
        // Setting the current normal node to 102 is enough to flip IsDungeonUnlock(102) to true.
        player.m_curNormalNode = 102;
        Assert.True(GameUtility.IsDungeonUnlock(102));
        // GetUnitData returns a different meta type for a mob ID than for a player unit ID.
        Assert.IsType<MMobUnitData>(GameUtility.GetUnitData(5001));
        Assert.IsType<MPlayerUnitData>(GameUtility.GetUnitData(483));
        Assert.Equal(1000u, Convert.ToUInt32(GameUtility.GetNextZoneData()[GameConstant.KEY_CURRENT_ZONE_ID]));
        Assert.Equal(1u, GameUtility.GetComboForElements(ELEMENT_TYPE.FIRE, ELEMENT_TYPE.WATER, ELEMENT_TYPE.EARTH).ID);
        player.vip_rank = 1;
        // At vip rank 1 an enhance price of 100 drops to 95.
        Assert.Equal(95, GameUtility.GetDiscountedAmountForEnhance(100));
        Assert.Equal(2, GameUtility.GetAllPossibleCombos(new List<Unit> { new Unit(1), new Unit(2), new Unit(3), new Unit(11) }).Count);
    }
}
