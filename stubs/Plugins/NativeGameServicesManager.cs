// Plain stand-in for the native game-services binding (NativeGameServicesManager), not the binding itself:
// Initialize only logs, as no device game service exists here.
using UnityEngine;

public class NativeGameServicesManager
{
    private static NativeGameServicesManager s_instance;

    public static NativeGameServicesManager Instance => s_instance ?? (s_instance = new NativeGameServicesManager());

    public void Initialize()
    {
        Debug.Log("[NativeGameServices] Initialize");
    }
}
