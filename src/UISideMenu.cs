using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>The side menu: its button opens the drop menu, which leads to the units and the friends and logs out of Facebook.</summary>
public class UISideMenu : MonoBehaviour
{
    public GameObject GetMenuButton { get; private set; }
    public GameObject GetUnitButton { get; private set; }
    public UIMenuDrop GetUIMenuDropHandler { get; private set; }

    void Awake()
    {
        GameObject menu = gameObject.AddChild("SideMenu");
        GameObject drop = menu.AddChild("MenuDrop");
        GetUIMenuDropHandler = drop.AddComponent<UIMenuDrop>();
        GetMenuButton = menu.AddButton("MenuButton", "Menu", go => GetUIMenuDropHandler.OnMenuClicked());
        GetUnitButton = drop.AddButton("UnitButton", "Units", go => UIUnitSquad.Open(gameObject));
        drop.AddButton("FriendsButton", "Friends", go => UIFriendsHandler.Open(gameObject));
        drop.AddButton("FacebookLogoutButton", "Log out of Facebook", go => FacebookHelper.CallFBLogout());
        drop.AddButton("CloseMenuButton", "Close", go => drop.SetActive(false));
        drop.SetActive(false);
    }
}

/// <summary>The drop menu of the side menu: opening it raises OnOpenMenuEvent.</summary>
public class UIMenuDrop : MonoBehaviour
{
    public static GalnovoAction OnOpenMenuEvent;

    public void OnMenuClicked()
    {
        gameObject.SetActive(true);
        OnOpenMenuEvent.InvokeEvent();
    }
}
