using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// Loads the game's scenes. A scene is the handler components that its code looks up: loading one makes its root
/// object with those handlers. OnPreSceneLoaded is raised before a load; OnPostSceneLoaded the frame after it.
/// </summary>
public class SceneService : Service
{
    public static GalnovoAction OnPreSceneLoaded;
    public static GalnovoAction OnPostSceneLoaded;

    private static readonly Dictionary<string, Type[]> s_scenes = new Dictionary<string, Type[]>
    {
        { "StartScene", new Type[0] },
    };

    public string StartScene
    {
        get { return "StartScene"; }
    }

    public string CurrentScene { get; private set; }

    public void LoadScene(string sceneName)
    {
        if (OnPreSceneLoaded != null)
        {
            OnPreSceneLoaded.InvokeEvent(sceneName);
        }
        Application.LoadLevel(sceneName);
        new GameObject(sceneName, s_scenes[sceneName]);
        CurrentScene = sceneName;
        D.Log("[SceneService] loaded " + sceneName);
        StartCoroutine(RaisePostSceneLoaded(sceneName));
    }

    private IEnumerator RaisePostSceneLoaded(string sceneName)
    {
        yield return null;
        if (OnPostSceneLoaded != null)
        {
            OnPostSceneLoaded.InvokeEvent(sceneName);
        }
    }

    /// <summary>Loads a scene anew: the start scene when none is named.</summary>
    public void Restart(string sceneName)
    {
        LoadScene(string.IsNullOrEmpty(sceneName) ? StartScene : sceneName);
    }
}
