using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>The navigation bar of the screens off the main screen: its home button leads back there.</summary>
public class NavigationLayerHandler : MonoBehaviour
{
    public GameObject getHomeBtn { get; private set; }

    void Awake()
    {
        getHomeBtn = gameObject.AddButton("HomeButton", "Home", go => Service.Get<SceneService>().EnterMainScreen(true));
    }
}

/// <summary>One unit shown with its stats.</summary>
public class UnitSoloDisplay : MonoBehaviour
{
    private UILabel m_label;

    public Unit GetCurrentUnitDisplay { get; private set; }

    public void Show(Unit unit)
    {
        GetCurrentUnitDisplay = unit;
        Refresh();
    }

    public void Refresh()
    {
        if (m_label == null)
        {
            m_label = gameObject.AddLabel("Unit", string.Empty);
        }
        Unit unit = GetCurrentUnitDisplay;
        m_label.text = string.Format("{0} Lv{1} HP{2} ATK{3} +{4}", unit.GetName(), unit.GetCurrentLevel(), unit.GetTotalHP(), unit.GetTotalAttack(), unit.promotion);
    }
}

/// <summary>The units to pick from on the level-up page; its confirm button closes the pick.</summary>
public class UnitSelectLayerHandler : MonoBehaviour
{
    public GameObject getConfirmBtn { get; private set; }

    void Awake()
    {
        getConfirmBtn = gameObject.AddButton("ConfirmButton", "OK", go => gameObject.SetActive(false));
    }
}

/// <summary>Shown when a unit levels up; its skip button closes it.</summary>
public class UIUnitEnhanceSuccess : MonoBehaviour
{
    public GameObject getBtnSkip { get; private set; }

    public static void Open(GameObject page, Unit unit)
    {
        GameObject popup = page.AddChild("EnhanceSuccess");
        popup.AddLabel("Text", "Level up! Lv" + unit.GetCurrentLevel());
        popup.AddComponent<UIUnitEnhanceSuccess>().getBtnSkip = popup.AddButton("SkipButton", "Skip", go => Destroy(popup));
    }
}
