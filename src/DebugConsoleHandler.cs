using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The debug console: fires the trigger of a feature checkpoint that takes the console's (the heroic dungeon's waits for
/// a battle's result, the summon's and evolution's for a unit that can), or starts the second onboarding.
/// </summary>
public class DebugConsoleHandler : MonoBehaviour
{
    private static readonly TutorialCPStateID[] s_triggers =
    {
        TutorialCPStateID.ArenaTrigger, TutorialCPStateID.VortexTrigger, TutorialCPStateID.GemConverterTrigger, TutorialCPStateID.SkillUpgradeTrigger,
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
