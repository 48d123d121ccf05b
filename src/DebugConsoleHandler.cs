using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>The debug console: fires a feature checkpoint's trigger, or starts the second onboarding.</summary>
public class DebugConsoleHandler : MonoBehaviour
{
    private static readonly TutorialCPStateID[] s_triggers =
    {
        TutorialCPStateID.ArenaTrigger, TutorialCPStateID.VortexTrigger, TutorialCPStateID.HeroicDungeonTrigger, TutorialCPStateID.GemConverterTrigger,
        TutorialCPStateID.SkillUpgradeTrigger, TutorialCPStateID.TriggerSummon, TutorialCPStateID.TriggerEvolve,
    };

    void Awake()
    {
        GameObject console = gameObject.AddChild("DebugConsole");
        GameObject entries = console.AddChild("DebugEntries");
        console.AddButton("DebugConsoleButton", "Debug", go => entries.SetActive(!entries.activeSelf));
        TutorialService tutorial = Service.Get<TutorialService>();
        foreach (TutorialCPStateID checkpoint in s_triggers)
        {
            entries.AddButton("Debug" + checkpoint, checkpoint.ToString(), go => tutorial.FireTrigger(TriggerPointType.DEBUG_CONSOLE, (int)checkpoint));
        }
        entries.AddButton("DebugSecondOnboarding", "Second onboarding", go => tutorial.changeCPState((int)TutorialCPStateID.GobultGame));
        entries.SetActive(false);
    }
}
