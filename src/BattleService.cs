using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The battle as the rest of the game sees it: the battle manager of the battle now fought, its UI and camera, how
/// it was entered (a quest to resume, the tutorial's boss fight, the arena) and the way into the arena.
/// </summary>
public class BattleService : Service
{
    public GameObject battleManager;
    public BattleMenuHandler battleUI;
    public GameObject battleCamera;
    public CameraVibrationControl cameraVibrationControl;

    /// <summary>True when the quest's battle takes up where the player left it.</summary>
    public bool isResume;

    /// <summary>The arena opponent fought, and its formation.</summary>
    public string arenaOpponentId;
    public List<Unit> arenaOpponent = new List<Unit>();

    public bool isBossFight
    {
        get
        {
            BattleData battle = GameUtility.GetGamePlayer().GetBattleData();
            return battle != null && battle.qid == GameConstant.TUTORIAL_START_BOSS_TERRAIN_ID;
        }
    }

    /// <summary>Asks the server for the arena's opponents and fights the first.</summary>
    public void EnterArena()
    {
        AnalyticsManager.TrackArena(GameUtility.GetGamePlayer().GetCurrentLevel());
        StartCoroutine(EnterArenaCoroutine());
    }

    protected IEnumerator EnterArenaCoroutine()
    {
        HttpTask request = Get<GameServerService>().GetPVPMain();
        yield return request.UntilDone;
        if (!request.Response.IsSuccess())
        {
            yield break;
        }
        PVPData data = JsonReader.Deserialize<PVPData>(request.Response.GetDecodedResponse());
        GameUtility.GetGamePlayer().SetPVPData(GameConstant.KEY_PVP_MAIN_DATA, data);
        if (data.matching_list == null || data.matching_list.Count == 0)
        {
            yield break;
        }
        arenaOpponentId = data.matching_list[0].opponent_id;
        arenaOpponent = data.matching_list[0].opponent_formation.current_formation_units;
        Get<SceneService>().LoadScene(SceneService.ARENA_SCENE);
    }
}

/// <summary>The rules of damage: the attack against the defence, the elements, reductions, critical hits and shields.</summary>
public class BattleStrategy : Service
{
    public const float STRONG = 1.5f, WEAK = 0.75f, CRITICAL = 1.5f;

    /// <summary>
    /// A hit's damage before shields: the attackers' attack times the hit's power, less half the defence (none when the
    /// attacker ignores it), by the elements (with the attacker's bonus on a weakness), less the victim's
    /// reductions, and more on a critical hit. One point at least.
    /// </summary>
    public float calculateDamage(DamageInfo info, out bool critical)
    {
        BattleUnitData lead = info.m_attackerGroup.unitList[0].GetComponent<BattleUnitData>();
        BattleUnitData victim = info.m_victimGroup.unitList[0].GetComponent<BattleUnitData>();
        float attack = info.m_attackerGroup.unitList.Sum(unit => unit.GetComponent<BattleUnitData>().ATK.getValue(info)) * info.m_data.m_power;
        bool ignoreDef = lead.getStatusOverTimeGroup<IgnoreDefGroup>().isTriggered(info);
        float damage = attack - (ignoreDef ? 0f : victim.DEF.getValue(info) / 2f);
        float correlation = calculateElementCorrelation((int)info.m_data.m_elementType, (int)victim.elementType);
        if (correlation > 1f)
        {
            correlation += lead.ElementWeaknessBonus.getValue(info);
        }
        damage *= correlation;
        damage *= Mathf.Max(0f, 1f - victim.getStatusOverTimeGroup<DmgReductionGroup>().getReduction(info));
        critical = PriritraUtility.isChanceHit(lead.CritChance.getValue(info));
        if (critical)
        {
            damage *= CRITICAL + lead.CritDamage.getValue(info);
        }
        return Mathf.Max(1, Mathf.FloorToInt(damage));
    }

    /// <summary>
    /// The factor of an element's attack on another: water beats fire, fire earth, earth air and air water; the
    /// reverse is weak. Others, and no element, are even.
    /// </summary>
    public float calculateElementCorrelation(int attackerElement, int defenderElement)
    {
        int[] beats = { 0, (int)ELEMENT_TYPE.EARTH, (int)ELEMENT_TYPE.FIRE, (int)ELEMENT_TYPE.AIR, (int)ELEMENT_TYPE.WATER };
        if (attackerElement <= 0 || attackerElement >= beats.Length || defenderElement <= 0 || defenderElement >= beats.Length)
        {
            return 1f;
        }
        if (beats[attackerElement] == defenderElement)
        {
            return STRONG;
        }
        return beats[defenderElement] == attackerElement ? WEAK : 1f;
    }

    /// <summary>
    /// A shield against the damage of a hit: its defence lessens the damage, then it takes what it can. A shield of an
    /// element only stands against that element.
    /// </summary>
    public void calculateShieldDamage(DamageInfo damageInfo, ShieldEffectData sData)
    {
        ELEMENT_TYPE element = (ELEMENT_TYPE)sData.elementType;
        if (sData.hp <= 0 || (element != ELEMENT_TYPE.NONE && element != ELEMENT_TYPE.ALL_ELEMENT && element != damageInfo.m_data.m_elementType))
        {
            return;
        }
        float damage = Mathf.Max(0f, damageInfo.m_damageSuffered - sData.def);
        float absorbed = Mathf.Min(sData.hp, damage);
        sData.hp -= absorbed;
        damageInfo.m_damageSuffered = damage - absorbed;
    }
}

/// <summary>The battle's sounds and music (there is no sound device here: what plays is logged).</summary>
public class PriritraSoundService : Service
{
    public string currentBGM { get; protected set; }

    public void playUISound(string sound, SoundOpt option)
    {
        D.Log("[Sound] " + sound);
    }

    public void playBattleSound(string sound, SoundOpt option = SoundOpt.None, bool oneShot = true, int count = 1, float volume = 1f, int priority = 128)
    {
        D.Log("[Sound] " + sound);
    }

    public void playBattleBGM(string bgm)
    {
        if (currentBGM != bgm)
        {
            currentBGM = bgm;
            D.Log("[Music] " + bgm);
        }
    }
}

/// <summary>The battle's effect prefabs (blank placeholders).</summary>
public class EffectAssetService : Service
{
    public GameObject healEffectPrefab;
    public GameObject poisonEffectPrefab;
    public GameObject reviveEffectPrefab;
    public GameObject explosionPrefab;
    public GameObject orbPrefab;
    protected Dictionary<ELEMENT_TYPE, GameObject> m_reflectEffects = new Dictionary<ELEMENT_TYPE, GameObject>();

    void Awake()
    {
        healEffectPrefab = gameObject.AddChild("FXw_Heal");
        poisonEffectPrefab = gameObject.AddChild("FXw_Poison");
        reviveEffectPrefab = gameObject.AddChild("FXw_Revive");
        explosionPrefab = gameObject.AddChild("FXw_Explosion");
        orbPrefab = gameObject.AddChild("Orb");
        orbPrefab.AddComponent<MagicOrb>();
        foreach (ELEMENT_TYPE element in System.Enum.GetValues(typeof(ELEMENT_TYPE)))
        {
            m_reflectEffects[element] = gameObject.AddChild("FXw_Reflect_" + element);
        }
    }

    public GameObject getReflectEffect(ELEMENT_TYPE element)
    {
        return m_reflectEffects[element];
    }
}

/// <summary>What a quest's battle loads: the buff (in percent) that each kind of combo gives its units.</summary>
public class PVEAssetLoadingService : Service
{
    public Dictionary<COMBO_BUFF_TYPE, int> comboBuffMap = new Dictionary<COMBO_BUFF_TYPE, int>
    {
        { COMBO_BUFF_TYPE.ATK_BUFF, 20 }, { COMBO_BUFF_TYPE.DEF_BUFF, 20 }, { COMBO_BUFF_TYPE.DEX_BUFF, 20 }, { COMBO_BUFF_TYPE.REC_BUFF, 20 },
    };

    /// <summary>The battle is left, won or not: its music stops.</summary>
    public void onPlayerQuitBattle(bool isCleared)
    {
        Get<PriritraSoundService>().playBattleBGM(isCleared ? "BGM_VICTORY" : string.Empty);
    }
}

/// <summary>What the boss fight loads: the buff of each kind of combo, stronger than in quests.</summary>
public class BossFightAssetLoadingService : Service
{
    public Dictionary<COMBO_BUFF_TYPE, int> comboBuffMap = new Dictionary<COMBO_BUFF_TYPE, int>
    {
        { COMBO_BUFF_TYPE.ATK_BUFF, 50 }, { COMBO_BUFF_TYPE.DEF_BUFF, 50 }, { COMBO_BUFF_TYPE.DEX_BUFF, 50 }, { COMBO_BUFF_TYPE.REC_BUFF, 50 },
    };
}

/// <summary>
/// The units' looks in a battle: the prefabs of their downloaded bundles, loaded before the units are placed, else
/// blank placeholders; released when the battle no longer needs them.
/// </summary>
public class UnitAssetService : Service
{
    protected Dictionary<uint, GameObject> m_battleAssets = new Dictionary<uint, GameObject>();
    private readonly UnitAssetCollection m_unitAssets = new UnitAssetCollection();
    private readonly Dictionary<uint, UnitBundleLoader> m_loaders = new Dictionary<uint, UnitBundleLoader>();

    /// <summary>Loads the parts of a unit's bundle that the options name (UNIT_RESOURCE_OPTION bits).</summary>
    public IEnumerator loadSingleUnitFlow(uint unitId, int options)
    {
        MUnit metaUnit = GameUtility.GetMetaManager().GetMetaObject(unitId, "unit_stats") as MUnit;
        if (metaUnit != null)
        {
            UnitBundleLoader loader = m_loaders[unitId] = new UnitBundleLoader(m_unitAssets);
            yield return Task.Create(loader.loadUnitResourceFlow(metaUnit, options)).UntilDone;
        }
    }

    public GameObject getBattleAsset(uint unitId)
    {
        UnitBundleLoader loader;
        GameObject asset = m_loaders.TryGetValue(unitId, out loader) ? loader.getUnitResource(UNIT_ASSET_TYPE.PREFAB) as GameObject : null;
        if (asset == null && !m_battleAssets.TryGetValue(unitId, out asset))
        {
            asset = m_battleAssets[unitId] = gameObject.AddChild("UnitAsset_" + unitId);
        }
        return asset;
    }

    public void releaseBattleAssets()
    {
        foreach (GameObject asset in m_battleAssets.Values)
        {
            Destroy(asset);
        }
        m_battleAssets.Clear();
        m_loaders.Clear();
        m_unitAssets.clear();
    }
}

/// <summary>Moves between the game's places after a battle.</summary>
public class UpdateService : Service
{
    /// <summary>
    /// Back from an arena battle to the main screen, where the arena is. The battle's manager stays, out of sight, to
    /// finish the battle's end there; it goes when the battle has ended.
    /// </summary>
    public IEnumerator EnterMainArenaCoroutine()
    {
        Time.timeScale = 1;
        GameObject battleManager = Get<BattleService>().battleManager;
        DontDestroyOnLoad(battleManager);
        foreach (Transform child in battleManager.transform)
        {
            child.gameObject.SetActive(false);
        }
        GalnovoAction onBattleEnd = null;
        onBattleEnd = param =>
        {
            PVPCombatFlowStateTask.OnBattleEnd -= onBattleEnd;
            Destroy(battleManager);
        };
        PVPCombatFlowStateTask.OnBattleEnd += onBattleEnd;
        Get<SceneService>().EnterMainScreen(true);
        yield return null;
    }
}
