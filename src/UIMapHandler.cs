using System.Linq;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>The map of the quests: a node for each quest open to the player; a node opens the quest's confirm layer.</summary>
public class UIMapHandler : MonoBehaviour
{
    private GameObject m_map;

    void Awake()
    {
        m_map = gameObject.AddChild("Map");
        int chapter = Mathf.Max(1, GameUtility.GetUnlockedChapter());
        foreach (MDungeonData dungeon in Enumerable.Range(1, chapter).SelectMany(c => GameUtility.GetDungeonNodeListNormalAndElite(c))
            .Where(GameUtility.IsDungeonUnlock).OrderBy(d => d.ID))
        {
            uint questId = dungeon.ID;
            GameObject node = m_map.AddButton("QuestNode" + questId, "Quest " + dungeon.Chapter + "-" + dungeon.Node, go => DungeonConfirmLayerHandler.Open(gameObject, questId));
            node.transform.localPosition = new Vector3(dungeon.Node * 100, dungeon.IsElite() ? 100 : 0, 0);
        }
    }

    /// <summary>The node of the first Incarnam quest.</summary>
    public GameObject GetFirstIncarnamNode
    {
        get { return m_map.transform.Find("QuestNode" + GameUtility.GetFirstNode(1).ID).gameObject; }
    }

    /// <summary>Moves the map so that the node is in the middle of the screen.</summary>
    public void ScrollToNode(GameObject node)
    {
        m_map.transform.localPosition = -node.transform.localPosition;
    }
}

/// <summary>The confirm layer of a quest: its start button enters the battle, the elite button shows the elite quest.</summary>
public class DungeonConfirmLayerHandler : MonoBehaviour
{
    private uint m_questId;

    public GameObject GetStartButton { get; private set; }
    public GameObject GetEliteDungeonButton { get; private set; }

    public static DungeonConfirmLayerHandler Open(GameObject scene, uint questId)
    {
        DungeonConfirmLayerHandler layer = scene.ReplaceChild("DungeonConfirmLayer").AddComponent<DungeonConfirmLayerHandler>();
        layer.Show(questId);
        return layer;
    }

    private void Show(uint questId)
    {
        m_questId = questId;
        MDungeonData dungeon = GameUtility.GetDungeonData(questId);
        gameObject.AddLabel("Quest", "Quest " + dungeon.Chapter + "-" + dungeon.Node + (dungeon.IsElite() ? " (elite)" : string.Empty));
        GetStartButton = gameObject.AddButton("StartBattleButton", "Start", go => StartBattle(m_questId));
        MDungeonData elite = GameUtility.GetEliteDungeonData(dungeon);
        GetEliteDungeonButton = gameObject.AddButton("EliteDungeonButton", "Elite", go =>
        {
            if (elite != null && GameUtility.IsDungeonUnlock(elite))
            {
                Open(transform.parent.gameObject, elite.ID);
            }
        });
        BattleData left = GameUtility.GetGamePlayer().GetBattleData();
        if (left != null && left.qid == questId && left.resumeData != null)
        {
            gameObject.AddButton("ResumeBattleButton", "Resume", go => Service.Get<SceneService>().EnterBattleScene(true));
        }
        gameObject.AddButton("CloseButton", "Close", go => Destroy(gameObject));
    }

    /// <summary>
    /// Enters a quest's battle for its energy, with an ally of the leader's element beside the squad; without the energy,
    /// the quest is refused and the player told.
    /// </summary>
    public static void StartBattle(uint questId)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        MLevelStats mission = (MLevelStats)GameUtility.GetMetaManager().GetMetaObject(questId, "level_stats");
        if (!player.SpendEnergy(mission.Energy))
        {
            Service.Get<PopupService>().ShowGeneralInfoPopup("NOT_ENOUGH_ENERGY_TITLE", "NOT_ENOUGH_ENERGY_TEXT", string.Empty, true, null, false);
            AnalyticsManager.trackOutOfEnergy(true, mission);
            return;
        }
        player.GetBattleForQuest(questId, false);
        SocialPlayer ally = player.SelectAlly();
        uint[] squad = player.GetSquadUnits().Select(u => u.unit_id).Concat(new uint[5]).Take(5).ToArray();
        AnalyticsManager.trackMissionEnter(questId, ally != null ? ally.leader.unit_id : 0, squad[0], squad[1], squad[2], squad[3], squad[4]);
        Service.Get<SceneService>().EnterBattleScene(false);
    }
}
