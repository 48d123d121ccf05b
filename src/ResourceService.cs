using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The game's downloadable assets: the bundles of its meta records (units), listed with their versions in the DLC
/// server's index, downloaded into the DLC folder, and found there.
/// </summary>
public class ResourceService : Service
{
    private Dictionary<string, int> m_index;

    /// <summary>The DLC server's address, from the server's configuration.</summary>
    public string BaseUrl { get; set; }

    /// <summary>The folder of an asset kind under the streaming assets.</summary>
    public static string GetLocalPathForKey(string key)
    {
        return "/" + key + "/";
    }

    /// <summary>The folder of an asset kind under the DLC folder.</summary>
    public static string GetPathForKey(string key)
    {
        return key + "/";
    }

    /// <summary>The bundle of a meta record, relative to the DLC folder, or null when it has none.</summary>
    private static string BundleOf(MBaseObject metaObject, string kind, string key)
    {
        uint displayUnit = metaObject is MUnit ? ((MUnit)metaObject).DisplayUnit : metaObject is MUnitData ? ((MUnitData)metaObject).DisplayUnit : 0;
        return displayUnit == 0 ? null : EvbeDorUtilities.DeviceTypeKey + "/" + GetPathForKey(kind) + key + displayUnit + ".assetbundle";
    }

    private static string BundleOf(MBaseObject metaObject)
    {
        return BundleOf(metaObject, metaObject is MUnit ? "du" : "ad", "k");
    }

    /// <summary>Where a record's bundle is once downloaded: in the DLC folder.</summary>
    public string GetAssetPathForObject(MBaseObject metaObject, string kind, string key)
    {
        return "file://" + LocalPath.DLCPath + BundleOf(metaObject, kind, key);
    }

    public int GetLocalAssetVersion(string name)
    {
        return PlayerPrefs.GetInt("asset_v_" + name, 0);
    }

    public void SaveAssetVersionLocally(string name, int version)
    {
        PlayerPrefs.SetInt("asset_v_" + name, version);
        PlayerPrefs.Save();
    }

    /// <summary>Lists the bundles of the records that the server has in a newer version than the DLC folder.</summary>
    public IEnumerator GetMissingResources(List<MBaseObject> metaObjects, List<Dictionary<string, object>> toDownload, bool fromStreamingAssets)
    {
        if (m_index == null && BaseUrl != null)
        {
            using (WWW www = new WWW(BaseUrl + "index.json"))
            {
                yield return www;
                m_index = string.IsNullOrEmpty(www.error) ? JsonReader.Deserialize<Dictionary<string, int>>(www.text) : null;
            }
        }
        if (m_index == null)
        {
            yield break;
        }
        foreach (MBaseObject metaObject in metaObjects)
        {
            string bundle = BundleOf(metaObject);
            int version;
            if (bundle != null && m_index.TryGetValue(bundle, out version) && GetLocalAssetVersion(bundle) < version
                && !toDownload.Exists(d => (string)d["file"] == bundle))
            {
                toDownload.Add(new Dictionary<string, object> { { "file", bundle }, { "version", version } });
            }
        }
    }

    /// <summary>Downloads the records' bundles that the DLC folder lacks, and keeps their versions once all are in.</summary>
    public IEnumerator DownloadMissingResources(List<MBaseObject> metaObjects)
    {
        List<Dictionary<string, object>> toDownload = new List<Dictionary<string, object>>();
        yield return Task.Create(GetMissingResources(metaObjects, toDownload, false)).UntilDone;
        MultiDownloader downloader = GetDownloaderForResources(toDownload);
        if (downloader != null)
        {
            yield return downloader.StartDownloading(false).UntilDone;
            if (downloader.GetFailedCount() == 0)
            {
                toDownload.ForEach(bundle => SaveAssetVersionLocally((string)bundle["file"], (int)bundle["version"]));
            }
        }
    }

    /// <summary>A downloader of the listed bundles into the DLC folder; null when there is nothing to download.</summary>
    public MultiDownloader GetDownloaderForResources(List<Dictionary<string, object>> toDownload)
    {
        if (toDownload.Count == 0)
        {
            return null;
        }
        List<Downloader> downloaders = toDownload.ConvertAll(d =>
            new Downloader(BaseUrl + (string)d["file"], LocalPath.DLCPath, (string)d["file"], (int)d["version"], null));
        return new MultiDownloader(downloaders);
    }
}
