using UnityEngine;
using UnityExtensions;

/// <summary>A story on screen: an NPC says a text; tapping through it closes it and raises OnStoryTellingIsFin.</summary>
public class StoryTellingHandler : MonoBehaviour
{
    public static GalnovoAction OnStoryTellingIsFin;

    public void Show(string npcName, string text, bool isLeft)
    {
        UILabel npc = gameObject.AddLabel("NpcName", npcName);
        npc.transform.localPosition = new Vector3(isLeft ? -200 : 200, 100, 0);
        gameObject.AddLabel("StoryText", text);
        gameObject.AddButton("StoryNextButton", "Next", go => Finish());
    }

    /// <summary>The story closes, with the collider that kept taps off the screen under it.</summary>
    private void Finish()
    {
        Destroy(gameObject);
        EvbeDor.Service.Get<PopupService>().CloseLayer("ActionCollider");
        OnStoryTellingIsFin.InvokeEvent();
    }
}
