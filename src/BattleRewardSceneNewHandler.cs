using System.Collections;
using System.Linq;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The result of a quest's battle: what it gave, and the ways home or to the next quest. Showing it lets the
/// tutorial know the battle's result; OnAnimationFinishPlayingEvent is raised when its animation has played.
/// </summary>
public class BattleRewardSceneNewHandler : MonoBehaviour
{
    public static GalnovoAction OnAnimationFinishPlayingEvent;

    public GameObject GetHomeButton { get; private set; }
    public GameObject GetNextLevelButton { get; private set; }

    void Awake()
    {
        BattleData battle = GameUtility.GetGamePlayer().GetBattleData();
        StageResult result = battle != null ? battle.result : null;
        gameObject.AddLabel("Result", result == null ? string.Empty : string.Format("{0}  Stars {1}  Gold {2}  Exp {3}",
            result.victory ? "Victory" : "Defeat", result.stars, result.gold, result.exp));
        gameObject.AddLabel("Loot", result == null ? string.Empty : string.Join(", ", result.loot.Select(row => (GameUtility.GetPlayerUnitData((uint)row.ItemId) != null
            ? new Unit((uint)row.ItemId).GetName() + " shards" : "Item " + row.ItemId) + " x" + row.Amount)));
        GetHomeButton = gameObject.AddButton("HomeButton", "Home", go => Service.Get<SceneService>().EnterMainScreen(true));
        GetNextLevelButton = gameObject.AddButton("NextLevelButton", "Next", go => NextLevel(battle));
        GetHomeButton.SetActive(false);
        GetNextLevelButton.SetActive(false);
    }

    IEnumerator Start()
    {
        // The result comes after the scene's load is announced, so that a checkpoint it starts waits for the next scene;
        // the ways on show once it is in.
        yield return null;
        BattleData battle = GameUtility.GetGamePlayer().GetBattleData();
        if (battle != null && battle.result != null && battle.result.victory)
        {
            Service.Get<TutorialService>().OnBattleResult(battle.qid);
        }
        GetHomeButton.SetActive(true);
        GetNextLevelButton.SetActive(true);
        yield return new WaitForSeconds(1f);
        OnAnimationFinishPlayingEvent.InvokeEvent();
    }

    /// <summary>Enters the battle of the quest after this one.</summary>
    private void NextLevel(BattleData battle)
    {
        DungeonConfirmLayerHandler.StartBattle(battle.GetLevelStats().UnlockLocationId);
    }
}
