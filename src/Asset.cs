using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public sealed class AssetKey
{
    public AssetKey(string filePath, string fileName)
    {
        FilePath = filePath;
        FileName = fileName;
    }

    public string FilePath { get; private set; }

    public string FileName { get; private set; }

    public string GetKey()
    {
        // No separator is added, so ("Bundles/", "hero") gives "Bundles/hero" but ("Bundles",
        // "hero") gives "Bundleshero".
        return FilePath + FileName;
    }
}

public sealed class Asset
{
    Dictionary<string, UnityEngine.Object> m_values;
    UnityEngine.Object m_value;
    bool m_done;
    WWW m_www;
    string m_extension = ".assetbundle";

    public Coroutine UntilDone
    {
        get
        {
            // Each read wraps a new polling coroutine, which ends on the first frame that m_done
            // is true.
            return Task.Create(Loading()).UntilDone;
        }
    }

    public UnityEngine.Object Value
    {
        get
        {
            return m_value;
        }
    }

    public Dictionary<string, UnityEngine.Object> Values
    {
        get
        {
            return m_values;
        }
    }

    public Asset(AssetKey assetKey, bool fromStreamingAsset,List<string> specificAssets,GalnovoAction callback = null)
    {
        string filePath = assetKey.FilePath;
        string fileName = assetKey.FileName;
        // Adds the trailing slash the path join below relies on, so "Bundles" becomes "Bundles/".
        // An empty path is left as is, which also keeps the index from becoming -1.
        if (filePath != string.Empty && filePath[filePath.Length - 1] != '/')
        {
            filePath += "/";
        }
        string bundlePath = "";
        if (fromStreamingAsset)
        {
            bundlePath = GameUtility.StreamingAssetPath() + "/" + filePath;
        }
        else
        {
            bundlePath = CacheFolder + filePath;
        }
        // This uses Contains, not EndsWith, so a name holding ".assetbundle" anywhere is left
        // unchanged.
        if(!fileName.Contains(m_extension))
        {
            fileName += m_extension;
        }

        Task.Create (LoadAssetCoroutine (bundlePath + fileName, specificAssets));
    }

    public void Unload()
    {
        if((m_www != null) && m_www.assetBundle != null) 
        {
            // Unload(false) frees the bundle data but leaves objects already loaded from it alive.
            m_www.assetBundle.Unload(false);
            m_www.Dispose();
            m_www = null;
        }
   
        m_value = null;
        if (m_values != null)
        {
            m_values.Clear();
        }
        m_done = false;
    }

    IEnumerator Loading()
    {
        while (!m_done)
            yield return null;
    }

    IEnumerator LoadAssetCoroutine(string url,List<string> specificAssets)
    {
        m_www = new WWW(url);
        yield return m_www;

        if (string.IsNullOrEmpty(m_www.error))
        {
            D.Log("Load asset successfully from " + url + "!");
			if(specificAssets == null)
            {
                m_value = m_www.assetBundle.mainAsset;
            }
			else
			{
				m_values = new Dictionary<string, UnityEngine.Object>();
                foreach(var asset in specificAssets)
                {
                    if(m_www.assetBundle.Contains(asset))
                    {
                        // Add throws if specificAssets names the same asset twice. Names not in
                        // the bundle are skipped, so Values may hold fewer entries than were asked
                        // for.
                        m_values.Add(asset, m_www.assetBundle.Load(asset));
                    }
                    else
                    {
                        D.Warn("You are trying to load assets that not in the bundle: " + asset);
                    }
                }
	        }	
            m_done = true;
        }
        else
        {
            D.Error("Load asset failed from " + url + "--->" + m_www.error);
            m_done = true;
            m_value = null;
            m_www.Dispose();
            m_www = null;
        }
    }

    string CacheFolder
    {
        get
        {
            return "file:///" + LocalPath.TempPath;
        }
    }
}
