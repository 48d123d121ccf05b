/*
 * Downloads a gzip-compressed file only when the server version encoded in its path is newer than
 * the locally recorded version, then reports the file's local path to an optional delegate. The
 * coroutine hands this object to a Downloader as its callback; DownloadSuccess unpacks the file in
 * place, records the new version and reconfigures the SQL text database, while DownloadFailed
 * passes on the error.
 */
using System;
using Ionic.Zlib;
using System.Collections;
using UnityEngine;
using EvbeDor;

public class MTFDownloader : IDownloader
{	
	private IMTFDownloader m_delegate;
	
	public void SetDelegate(IMTFDownloader d)
	{
		m_delegate = d;
	}
	
	public IEnumerator CheckAndDownloadLocalization(string baseUrl, string urlSubPath)
	{
		// Drops the last four characters of the path, so "loc/text.7.zip" becomes "loc/text.7".
		// The version is parsed from the part after the last dot (7) and stays 0 if that part is
		// not a number.
		string trimmedSubPath = urlSubPath.Substring(0,urlSubPath.Length - 4);
		int version = 0;
		int.TryParse(trimmedSubPath.Substring(trimmedSubPath.LastIndexOf('.') + 1), out version);
		// Takes the text between the last '/' and the last '.', so "loc/text.7" gives "text".
		string fileName = trimmedSubPath.Substring(trimmedSubPath.LastIndexOf('/') + 1,(trimmedSubPath.LastIndexOf('.')) - (trimmedSubPath.LastIndexOf('/') + 1));
		string savePath = Application.persistentDataPath;
		ResourceService resourceService=EvbeDor.Service.Get<ResourceService>();
		int localVersion= resourceService.GetLocalAssetVersion(fileName);
		Debug.Log("MTF========= Local Version is " + localVersion + " And Server version is " + version + " And File Name is " + fileName);
		// An equal local version skips the download but still reports the existing path.
		if (localVersion < version)
		{
			string url = baseUrl + urlSubPath;
			Debug.Log("Going to download MTF FILE from url" + url);
			Downloader downloader = new Downloader(url, savePath, fileName, version, this);
			yield return downloader.StartDownload(false).UntilDone;
		}
		else
		{
			Debug.Log("MTF version is same or higher, do not do anything!");
			string path = string.Empty;
			// Avoids a doubled slash; an empty save path leaves just the file name.
			if(savePath != string.Empty && savePath[savePath.Length - 1] != '/')
			{
				path = savePath + "/" + fileName;
			}
			else
			{
				path = savePath + fileName;
			}
			
			if(m_delegate != null)
			{
				m_delegate.MTFDownloadSuccess(path);
			}
		}
		yield return null;
	}
	
	public void DownloadSuccess(Downloader downloader, WWW www, string path)
	{
		Debug.Log("MTF Download Success...!!!");
		byte[] b = System.IO.File.ReadAllBytes(path);
		// The file is overwritten with its decompressed bytes, so the path then holds the unpacked
		// content.
		byte[] unzippedBytes = GZipStream.UncompressBuffer(b);
		System.IO.File.WriteAllBytes(path, unzippedBytes);
		ResourceService resourceService=EvbeDor.Service.Get<ResourceService>();
		if(resourceService != null)
		{
			// Runs only after decompression succeeds; if reading or unpacking throws, the version
			// is not saved and the delegate hears nothing.
			resourceService.SaveAssetVersionLocally(downloader.GetFileName(), downloader.GetTag());
		}
		EvbeDor.Service.Get<SqlText>().ConfigureDb(GameConstant.SQLITE_DB_FILE_NAME);
		
		if(m_delegate != null)
		{
			m_delegate.MTFDownloadSuccess(path);
		}
	}
	
	public void DownloadFailed(Downloader downloader, WWW www)
	{
		Debug.Log("---------------------------MTF DownloadFailed " + www.url);
		
		if(m_delegate != null)
		{
			m_delegate.MTFDownloadFailed(www.error);
		}
	}	
}
