using System.Collections;
using UnityEngine;

/// <summary>
/// Base loader that owns one WWW per instance. The save hooks do nothing here, so subclasses
/// override saveMainAsset or saveResource to keep what gets loaded.
/// </summary>
public class BundlerLoader
{
    protected WWW m_www;
    protected string m_url;
    protected bool m_isBundleLoadedSuccess;

    public BundlerLoader()
    {
    }

    public bool isBundleLoadedSuccess { get { return m_isBundleLoadedSuccess; } }
    public string url { get { return m_url; } set { m_url = value; } }

    public IEnumerator loadBundleFlow()
    {
        m_www = new WWW(m_url);
        yield return m_www;

        // An empty error string means success. On failure the WWW is disposed at once and the flag
        // is left false, so callers can skip the later steps.
        if (string.IsNullOrEmpty(m_www.error))
        {
            D.Log("Load asset successfully from " + m_url + "!");
            m_isBundleLoadedSuccess = true;
            yield return null;
        }
        else
        {
            D.Warn("Load asset failed from " + m_url);
            m_isBundleLoadedSuccess = false;
            m_www.Dispose();
            yield break;
        }
    }

    public IEnumerator loadMainAssetFlow()
    {
        // If any link in this chain is missing the step ends quietly and saveMainAsset is never
        // called.
        if (m_www == null || m_www.assetBundle == null || m_www.assetBundle.mainAsset == null)
        {
            yield break;
        }

        saveMainAsset(m_www.assetBundle.mainAsset);
        yield return null;
    }

    public IEnumerator loadAssetFlow(string key, bool isAsync = false)
    {
        if (m_www != null && m_www.assetBundle != null && m_www.assetBundle.Contains(key))
        {
            // The async path waits for the request before saving. The sync path loads at once. A
            // key that is not in the bundle is only logged.
            if (isAsync)
            {
                AssetBundleRequest request = m_www.assetBundle.LoadAsync(key, typeof(UnityEngine.Object));
                yield return request;
                saveResource(key, request.asset);
            }
            else
            {
                saveResource(key, m_www.assetBundle.Load(key));
            }

            yield return null;
        }
        else
        {
            D.Warn("You are trying to load assets that not in the bundle: " + key);
        }
    }

    public IEnumerator unloadAssetFlow()
    {
        if (m_www != null)
        {
            if (m_www.assetBundle != null)
            {
                // Unload(false) keeps objects already loaded from the bundle, so a saved main
                // asset stays usable after this step.
                m_www.assetBundle.Unload(false);
            }

            m_www.Dispose();
        }

        yield return null;
    }

    /// <summary>
    /// The base loader never reports an asset as loaded.
    /// </summary>
    public virtual bool isAssetLoaded(string key)
    {
        return false;
    }

    protected virtual void saveResource(string key, Object asset)
    {
    }

    protected virtual void saveMainAsset(Object asset)
    {
    }

    public virtual void clear()
    {
    }
}
