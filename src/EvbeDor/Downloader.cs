/*
 * Declares listener interfaces for single, multi and MTF downloads, and a Downloader that fetches
 * one URL with Unity's WWW inside a Task coroutine. On success the bytes, gunzipped if requested,
 * are written to savePath/fileName, creating folders first, and the listener's DownloadSuccess
 * receives the path. On a WWW error only DownloadFailed is called and nothing is written.
 * Invalidate kills the running Task so that StartDownload can be called again.
 */
using System.Collections;
using System.IO;
using Ionic.Zlib;
using UnityEngine;

namespace EvbeDor
{
    public interface IDownloader
    {
        void DownloadSuccess(Downloader downloader, WWW www, string path);

        void DownloadFailed(Downloader downloader, WWW www);
    }

    public interface IMultiDownloader
    {
        void SingleDownloadSuccess(Downloader downloader, WWW www, string path);

        void SingleDownloadFailed(Downloader downloader, WWW www);

        void AllDownloadComplete(int failCount);

        void DownloadProgress(int completeCount, int failedCount, int totalTasks);
    }

    public interface IMTFDownloader
    {
        void MTFDownloadSuccess(string path);

        void MTFDownloadFailed(string error);
    }

    /// <summary>Downloads one file into a folder, telling its listener how it went; the tag is the file's version.</summary>
    public class Downloader
    {
        private readonly string m_url;
        private readonly string m_savePath;
        private readonly string m_fileName;
        private readonly int m_tag;
        private IDownloader m_listener;
        private Task m_task;

        /// <summary>
        /// version is kept as the tag that GetTag returns.
        /// </summary>
        public Downloader(string url, string savePath, string fileName, int version, IDownloader listener)
        {
            m_url = url;
            m_savePath = savePath;
            m_fileName = fileName;
            m_tag = version;
            m_listener = listener;
        }

        public string GetUrl()
        {
            return m_url;
        }

        public string GetFileName()
        {
            return m_fileName;
        }

        public string GetCompletePath()
        {
            return Path.Combine(m_savePath, m_fileName);
        }

        public int GetTag()
        {
            return m_tag;
        }

        public void SetDelegate(IDownloader listener)
        {
            m_listener = listener;
        }

        /// <summary>Stops a download under way, so that it can be started again.</summary>
        public void Invalidate()
        {
            if (m_task != null)
            {
                m_task.Kill();
                m_task = null;
            }
        }

        /// <summary>Downloads the file, gunzipping it when asked.</summary>
        public Task StartDownload(bool decompress)
        {
            // Each call creates a new Task and replaces the stored one without stopping the
            // previous Task; call Invalidate first to stop it.
            m_task = Task.Create(Download(decompress));
            return m_task;
        }

        private IEnumerator Download(bool decompress)
        {
            // The using block disposes the WWW after the listener calls return, so listeners must
            // read it before returning.
            using (WWW www = new WWW(m_url))
            {
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    m_listener.DownloadFailed(this, www);
                    yield break;
                }
                string path = GetCompletePath();
                // Creates any missing folders on the path; folders that already exist are left as
                // they are.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // WriteAllBytes replaces any existing file at the path.
                File.WriteAllBytes(path, decompress ? GZipStream.UncompressBuffer(www.bytes) : www.bytes);
                m_listener.DownloadSuccess(this, www, path);
            }
        }
    }
}
