/*
 * Defines the view pieces for each unit on the battle field: a text bar with HP, MP and statuses,
 * a timer-driven animation player, one looping effect object per status, a pool of running tasks,
 * a heroic-rush cut-in label, and skill builders that chain a cast animation with a skill's tasks.
 * BattleUnitView redraws its bar from BattleUnitData and then asks the battle UI to redraw the
 * unit's avatar, so both show the same state. The flows here wait on AnimationPlayer's isRunning,
 * which counts down every frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;

/// <summary>How a unit shows on the battle field: a bar with its name, HP, MP and status icons.</summary>
public class BattleUnitView : MonoBehaviour
{
    public GameObject hpBar;
    protected UILabel m_label;
    /// <summary>
    /// Holds the stat-debuff icons added by updateIcons. Each icon stays only while hasIcon finds
    /// its debuff still on the unit.
    /// </summary>
    protected HashSet<Icon_Type> m_icons = new HashSet<Icon_Type>();

    void Awake()
    {
        hpBar = gameObject.AddChild("HPBar");
        m_label = hpBar.AddLabel("Label", string.Empty);
    }

    public void enableHPBar(bool enable)
    {
        hpBar.SetActive(enable);
    }

    public Vector3 getSize()
    {
        return new Vector3(1f, 2f, 1f);
    }

    public void updateIcons(Icon_Type iconType)
    {
        m_icons.Add(iconType);
        updateIconsAvatarStatus();
    }

    /// <summary>Shows the unit's state anew, on its bar and its avatar; icons go with the debuffs they stood for.</summary>
    public void updateIconsAvatarStatus()
    {
        BattleUnitData data = GetComponent<BattleUnitData>();
        // Skips a unit whose data is missing or whose MaxHP is not yet set.
        if (data == null || data.MaxHP == null)
        {
            return;
        }
        // Drops the icons whose debuff has ended before the bar is rebuilt.
        m_icons.RemoveWhere(icon => !hasIcon(data, icon));
        List<string> statuses = new List<string>();
        if (data.isStunned) statuses.Add("stun");
        if (data.isSilenced) statuses.Add("silence");
        if (data.isPoisoned) statuses.Add("poison");
        if (data.isBurn) statuses.Add("burn");
        if (data.isConfused) statuses.Add("confusion");
        if (data.isTaunting) statuses.Add("taunt");
        if (!data.getStatusOverTimeGroup<ShieldGroup>().isEmpty) statuses.Add("shield");
        // Icon names come after the status words, in the set's enumeration order.
        statuses.AddRange(m_icons.Select(icon => icon.ToString()));
        // Max MP is floored for display. Example: 35 MP out of 80.5 shows "MP 35/80".
        m_label.text = string.Format("{0} HP {1}/{2} MP {3}/{4}{5}", name, data.currentHP, data.maxHp, data.currentMP, Mathf.FloorToInt(data.maxMP),
            statuses.Count > 0 ? " [" + string.Join(", ", statuses) + "]" : string.Empty);
        BattleMenuHandler battleUI = Service.Get<BattleService>().battleUI;
        // The avatar redraw is skipped while no battle UI is registered with the service.
        if (battleUI != null)
        {
            battleUI.updateAvatar(gameObject);
        }
    }

    protected static bool hasIcon(BattleUnitData data, Icon_Type icon)
    {
        switch (icon)
        {
            case Icon_Type.ATK_DOWN: return data.ATK.hasDebuff;
            case Icon_Type.DEF_DOWN: return data.DEF.hasDebuff;
            case Icon_Type.DEX_DOWN: return data.DEX.hasDebuff;
            case Icon_Type.REC_DOWN: return data.REC.hasDebuff;
            case Icon_Type.ACC_DOWN: return data.HitAccuracy.hasDebuff;
            case Icon_Type.DODGE_DOWN: return data.Dodge.hasDebuff;
            // Any other icon type is kept only while the unit burns.
            default: return data.isBurn;
        }
    }
}

/// <summary>Plays a unit's animations: one at a time, for its length, or looping.</summary>
public class AnimationPlayer : MonoBehaviour
{
    /// <summary>
    /// Animation lengths, in seconds of scaled time.
    /// </summary>
    public const float ATTACK_TIME = 0.3f, SPECIAL_TIME = 0.5f, DEATH_TIME = 0.4f;

    protected UnitAnimName m_current = UnitAnimName.IDLE;
    protected float m_remaining;
    protected bool m_stunned;
    protected bool m_poisoned;

    public bool isRunning
    {
        // A looping play sets m_remaining to zero, so it never counts as running. A timed play
        // counts as running until Update has subtracted its whole length.
        get { return m_remaining > 0; }
    }

    public UnitAnimName current
    {
        get { return m_current; }
    }

    void Update()
    {
        m_remaining -= Time.deltaTime;
    }

    public void play(UnitAnimName animName, bool loop)
    {
        m_current = animName;
        // Example: play(ATTACK, false) sets 0.3 s, so isRunning holds for about 0.3 s. A name with
        // no length, such as IDLE, ends at once.
        m_remaining = loop ? 0f : duration(animName);
    }

    protected static float duration(UnitAnimName animName)
    {
        switch (animName)
        {
            case UnitAnimName.ATTACK: return ATTACK_TIME;
            case UnitAnimName.SPECIAL: return SPECIAL_TIME;
            case UnitAnimName.DEATH: return DEATH_TIME;
            default: return 0f;
        }
    }

    public float playComboAnimation()
    {
        play(UnitAnimName.SPECIAL, false);
        // The length is returned so the caller can wait for it; castFlow in SkillBuilder does
        // this.
        return SPECIAL_TIME;
    }

    public float playHeroicAnimation()
    {
        play(UnitAnimName.SPECIAL, false);
        return SPECIAL_TIME;
    }

    public IEnumerator playAttackAnimationFlow(bool backToIdle)
    {
        play(UnitAnimName.ATTACK, false);
        // Waits until Update has used up the attack's length.
        while (isRunning)
        {
            yield return null;
        }
        if (backToIdle)
        {
            play(UnitAnimName.IDLE, true);
        }
    }

    public IEnumerator startLoopSpecialAnimationFlow()
    {
        play(UnitAnimName.SPECIAL, true);
        yield return null;
    }

    public Task generateDeathTask()
    {
        // Wraps the death flow in a Task so the caller can run it or add it to a pool. At the end
        // the unit lies as fallen.
        return new Task(this, deathFlow(), false);
    }

    protected IEnumerator deathFlow()
    {
        play(UnitAnimName.DEATH, false);
        while (isRunning)
        {
            yield return null;
        }
        initWithKO();
    }

    /// <summary>Lies as fallen.</summary>
    public void initWithKO()
    {
        m_current = UnitAnimName.DEATH;
        // Zero remaining time means isRunning is false, so nothing waits on this pose.
        m_remaining = 0f;
    }

    public void stunned()
    {
        m_stunned = true;
    }

    public void clearEffect()
    {
        // Clears only the stun pose; the poison colour is set separately.
        m_stunned = false;
    }

    public bool isStunnedPose
    {
        get { return m_stunned; }
    }

    public void updateUnitPoisonColor(bool poisoned)
    {
        m_poisoned = poisoned;
    }

    public bool isPoisonColor
    {
        get { return m_poisoned; }
    }
}

/// <summary>The looping effects of a unit's statuses, one object each, by name.</summary>
public class LoopStatusEffectPool : MonoBehaviour
{
    public IEnumerator addFlow(GameObject target, string effectName, Unit_Relate_Pos_Type posType)
    {
        addLoopSkillEffect(target, effectName, posType, false);
        yield return null;
    }

    public void addLoopSkillEffect(GameObject target, string effectName, Unit_Relate_Pos_Type posType, bool isShield)
    {
        // An effect whose name is already found under this object is not added again.
        if (hasEffect(effectName))
        {
            return;
        }
        GameObject effect = target.AddChild(effectName);
        // The effect is placed at height 2 for HEAD, 1 for WAIST, and 0 for any other position.
        float height = posType == Unit_Relate_Pos_Type.HEAD ? 2f : posType == Unit_Relate_Pos_Type.WAIST ? 1f : 0f;
        effect.transform.localPosition = new Vector3(0f, height, 0f);
    }

    public bool hasEffect(string effectName)
    {
        Transform effect = transform.Find(effectName);
        return effect != null;
    }

    public void removeLoopingSkillEffect(string effectName)
    {
        Transform effect = transform.Find(effectName);
        if (effect != null)
        {
            // The effect is removed immediately, so a hasEffect call straight afterwards already
            // finds it gone.
            DestroyImmediate(effect.gameObject);
        }
    }
}

/// <summary>Keeps a unit's tasks that play on their own (numbers, effects, its fall) until they end.</summary>
public class TaskPool : MonoBehaviour
{
    protected List<Task> m_taskList = new List<Task>();

    public void addTask(Task task)
    {
        m_taskList.Add(task);
    }

    public bool isEmpty
    {
        get
        {
            // Reading isEmpty also removes finished tasks from the list.
            m_taskList.RemoveAll(task => !task.isRunning);
            return m_taskList.Count == 0;
        }
    }
}

/// <summary>The cut-in of a unit's heroic rush: its silhouette over the field while the rush plays.</summary>
public class CharactorSilhouette : MonoBehaviour
{
    public IEnumerator startFlow()
    {
        // Only one silhouette is shown at a time; a second start does nothing.
        if (transform.Find("Silhouette") == null)
        {
            gameObject.AddChild("Silhouette").AddLabel("Label", name + "!");
        }
        yield return null;
    }

    public IEnumerator stopFlow()
    {
        Transform silhouette = transform.Find("Silhouette");
        if (silhouette != null)
        {
            // The silhouette is removed immediately, so a startFlow straight afterwards can add a
            // new one.
            DestroyImmediate(silhouette.gameObject);
        }
        yield return null;
    }
}

/// <summary>
/// A skill played the caster's way: cast where it stands, then the orb strikes for each damage step, with the
/// other steps before and after.
/// </summary>
public class SkillBuilder : MonoBehaviour
{
    public Task buildTask(GameObject actionUnit, NewSkill skill, float zoomDistance, float zoomTime)
    {
        BattleUnitControl control = actionUnit.GetComponent<BattleUnitControl>();
        SeriesTasks task = new SeriesTasks(control);
        // The steps run in this order: cast animation, pre-damage task, one strike per damage
        // process, post-damage task, and a return to idle.
        task.addTask(new UnitAnimationTask(control, actionUnit.GetComponent<AnimationPlayer>(), UnitAnimName.SPECIAL, castFlow(actionUnit)));
        task.addTask(skill.generatePreDamageSkillTask(actionUnit));
        foreach (SkillProcess process in skill.processList)
        {
            // Only DAMAGE_FX processes get a strike task here; other process types add nothing to
            // this chain.
            if (process.data.type == PROC_TYPE.DAMAGE_FX)
            {
                task.addTask(new DefaultRangeSkillTask(actionUnit, process as DamageProcess, false, false, zoomDistance));
            }
        }
        task.addTask(skill.generatePostDamageSkillTask(actionUnit));
        task.addTask(control.idleFlow());
        return task;
    }

    protected IEnumerator castFlow(GameObject actionUnit)
    {
        float duration = actionUnit.GetComponent<AnimationPlayer>().playHeroicAnimation();
        // Waits for the length returned by playHeroicAnimation, counted in scaled time.
        for (float time = 0; time < duration; time += Time.deltaTime)
        {
            yield return null;
        }
    }
}

/// <summary>The way a caster plays its heroic rush.</summary>
public class HeroicRushBuilder : SkillBuilder
{
}

/// <summary>The way a caster plays the passive skill of its AI at skillID.</summary>
public class PassiveSkillBuilder : SkillBuilder
{
    public int skillID;
}
