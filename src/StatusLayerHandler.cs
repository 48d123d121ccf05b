/*
 * Builds the status bar in Awake as a label and two buttons. It then rewrites the label every
 * frame from the current game player, so it shows current values without being told of any change.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>The player's status bar: level, energy, gold and gems, the gold converter and the gem shop.</summary>
public class StatusLayerHandler : MonoBehaviour
{
    private UILabel m_status;

    /// <summary>
    /// Exposed so other code can reach the gold converter button.
    /// </summary>
    public GameObject GetGoldConverterButton { get; private set; }

    void Awake()
    {
        GameObject layer = gameObject.AddChild("StatusLayer");
        m_status = layer.AddLabel("Status", string.Empty);
        GetGoldConverterButton = layer.AddButton("GoldConverterButton", "+Gold", go => Service.Get<PopupService>().ShowConvertGoldPopup());
        layer.AddButton("GemShopButton", "+Gems", go => AppstoreManager.ShowGemShop());
    }

    void Update()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        int gold;
        // Gold stays 0 when the key is absent.
        player.resources.TryGetValue("resource1", out gold);
        m_status.text = string.Format("{0} Lv{1}  Energy {2}/{3}  Gold {4}  Gems {5}", player.name, player.GetCurrentLevel(),
            player.GetCurrentEnergy(), player.GetMaxEnergy(), gold, player.premium_currency);
    }
}
