/*
 * Loads a bundle's main asset from a given URL and exposes it as asset. It runs the base load,
 * main-asset and unload steps in order through the shared TaskManager service, and skips the last
 * two if loading failed.
 */
using System.Collections;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class MainAssetBundleLoader : BundlerLoader
{
    Object m_asset;

    public MainAssetBundleLoader() { }
    public Object asset { get { return m_asset; } }

    protected override void saveMainAsset(Object asset)
    {
        m_asset = asset;
    }

    public virtual IEnumerator loadMainAssetFlow(string url)
    {
        m_url = url;

        MonoBehaviour taskManager = Service.Get<TaskManager>();
        yield return taskManager.StartTask(this.loadBundleFlow()).UntilDone;
        if (isBundleLoadedSuccess)
        {
            yield return taskManager.StartTask(this.loadMainAssetFlow()).UntilDone;
            yield return taskManager.StartTask(this.unloadAssetFlow()).UntilDone;
        }
    }
}
