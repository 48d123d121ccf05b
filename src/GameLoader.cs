using EvbeDor;
using UnityEngine;

/// <summary>The game's boot: the MonoBehaviour that the player starts first.</summary>
public class GameLoader : MonoBehaviour
{
    public static GameLoader Instance;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        Service.Init();
        D.Log("[GameLoader] services started");
    }
}
