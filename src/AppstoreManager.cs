/// <summary>The store: starts the billing plug-in with the game's licence key.</summary>
public static class AppstoreManager
{
    public static void Init(string licenseKey)
    {
        AppstoreBinding.AppstoreInit(licenseKey);
    }
}
