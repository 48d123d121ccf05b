/// <summary>
/// Holds fixed relative request paths for the shop bundle, news, achievement and arena shop
/// endpoints as read-only static strings, each ending in "?". The four achievement-claim and arena
/// paths start with "/" and the other three do not.
/// </summary>
public sealed class GameDomain
{
    public static string GetShopBundleUrl { get { return "base/shop/bundle/?"; } }
    public static string GetNewsUrl { get { return "base/news/listing/?"; } }
    public static string GetMainAchievementUrl { get { return "base/achievement/main/?"; } }
    public static string GetAchievementClaimUrl { get { return "/base/achievement/update/?"; } }

    // for Arena
    public static string GetArenaShopMainUrl { get { return "/base/arena/shop_main/?"; } }
    public static string GetArenaShopPurchaseUrl { get { return "/base/arena/shop_purchase/?"; } }
    public static string GetArenaShopReplenishUrl { get { return "/base/arena/shop_replenish/?"; } }
}
