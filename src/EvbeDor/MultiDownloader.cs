/*
 * Runs a list of Downloader objects either one at a time or in batches of a fixed size. It acts as
 * their IDownloader delegate and sorts each one into a completed or failed list. Progress and the
 * final failure count go to an optional IMultiDownloader. StartDownloading runs at most one
 * coroutine task at a time; Invalidate stops it, and the resume and retry methods restart the
 * queue from the failed list. Entries are removed from the queue list as they start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EvbeDor
{
    public sealed class MultiDownloader : IDownloader
    {

        [SerializeField]
        private List<Downloader> m_taskQueue;
        private IMultiDownloader m_delegate;
        private Task m_task;
        private List<Downloader> m_failedTask;
        private List<Downloader> m_completeTask;
        [SerializeField]
        private bool m_idle = true;
        private int m_totalTasks;
        private int m_parallel_load;
        private MonoBehaviour m_mono;

        /// <summary>
        /// Private, so every instance is built with a task list.
        /// </summary>
        private MultiDownloader() { }

        /// <summary>
        /// Keeps the list itself, so processing empties the caller's list. The total is fixed here
        /// and changed only by retryFailedRequest. A parallel load of 0 means sequential.
        /// </summary>
        public MultiDownloader(List<Downloader> p_tasks, IMultiDownloader d = null)
        {
            m_taskQueue = p_tasks;
            m_delegate = d;
            m_totalTasks = m_taskQueue.Count;
            m_task = null;
            m_parallel_load = 0;
        }

        public int TotalTask { get { return m_totalTasks; } }

        void Awake()
        {

        }

        /// <summary>
        /// A non-zero load switches to batch mode and needs the MonoBehaviour that hosts
        /// ParallelTasks; call this before StartDownloading.
        /// </summary>
        public void SetParallelTask(int parallel_load, MonoBehaviour mono)
        {
            m_parallel_load = parallel_load;
            m_mono = mono;
        }

        public void SetDelegate(IMultiDownloader d)
        {
            m_delegate = d;
        }

        public Task StartDownloading(bool decompress = false)
        {
            // Repeat calls return the running task instead of starting another one, until
            // Invalidate or a restart clears it.
            if (m_idle && m_task == null)
            {
                m_idle = false;
                m_task = Task.Create(ProcessHttpTaskQueue(decompress));
            }
            return m_task;
        }

        public void Invalidate()
        {
            if (m_task != null)
                m_task.Kill();
            // Setting m_idle also ends the sequential loop's condition if its coroutine runs
            // again.
            m_task = null;
            m_idle = true;
        }

        /// <summary>
        /// return null if there wasn't any failed tasks.
        /// </summary>
        /// <returns></returns>
        public Task resumeFailedRequest(bool decompress = false)
        {
            // Resume keeps m_totalTasks and the completed list. For example, with 8 completed and
            // 2 failed out of 10, progress after resuming still counts toward 10.
            if (m_failedTask != null && m_failedTask.Count > 0)
            {
                if (m_task != null)
                    m_task.Kill();
                m_task = null;
                m_idle = true;
                m_taskQueue = m_failedTask;
                m_failedTask = null;

                return StartDownloading(decompress);
            }

            return null;
        }

        /// <summary>
        /// Re-download the failed files, clearing the completed list and resetting the total count.
        /// </summary>
        /// <returns></returns>
        public Task retryFailedRequest(bool decompress = false)
        {
            // Retry resets the baseline: with 2 failures out of 10, the completed list is cleared
            // and progress now counts toward 2.
            if (m_failedTask != null && m_failedTask.Count > 0)
            {
                if (m_completeTask != null)
                    m_completeTask.Clear();

                if (m_task != null)
                    m_task.Kill();
                m_task = null;
                m_idle = true;
                m_taskQueue = m_failedTask;
                m_failedTask = null;
                m_totalTasks = m_taskQueue.Count;

                return StartDownloading(decompress);
            }

            return null;
        }

        /// <summary>
        /// Return how many files have failed downloading.
        /// </summary>
        /// <returns></returns>
        public int GetFailedCount()
        {
            if (m_failedTask != null)
                return m_failedTask.Count;
            return 0;
        }

        IEnumerator ProcessHttpTaskQueue(bool decompress = false)
        {
            // Sequential mode: each downloader starts only after the previous one ends, is then
            // removed, and progress is reported after every file.
            if (m_parallel_load == 0)
            {
                while (m_taskQueue != null && m_taskQueue.Count > 0 && !m_idle)
                {
                    Downloader downloader = m_taskQueue[0];
                    downloader.SetDelegate(this);
                    downloader.Invalidate();
                    yield return downloader.StartDownload(decompress).UntilDone;
                    m_taskQueue.RemoveAt(0);
                    if (m_delegate != null)
                    {
                        int completeCount = (m_completeTask == null) ? 0 : m_completeTask.Count;
                        int failedCount = (m_failedTask == null) ? 0 : m_failedTask.Count;
                        m_delegate.DownloadProgress(completeCount, failedCount, m_totalTasks);
                    }
                }
                m_idle = true;
                if (m_delegate != null)
                {
                    int failCount = (m_failedTask == null) ? 0 : m_failedTask.Count;
                    m_delegate.AllDownloadComplete(failCount);
                }
            }
            else
            {
                // Takes up to m_parallel_load downloaders from the front and waits for the whole
                // batch. For example, 5 items with a load of 2 run as batches of 2, 2 and 1.
                // Progress comes from DownloadSuccess instead.
                while (m_taskQueue != null && m_taskQueue.Count > 0 && !m_idle)
                {
                    ParallelTasks pTask = new ParallelTasks(m_mono);
                    for (int i = 0; i < m_parallel_load; i++)
                    {
                        // When the queue runs out, the remaining iterations do nothing.
                        if (m_taskQueue.Count == 0)
                            continue;
                        Downloader downloader = m_taskQueue[0];
                        downloader.SetDelegate(this);
                        downloader.Invalidate();
                        pTask.addTask(downloader.StartDownload(decompress));
                        m_taskQueue.RemoveAt(0);
                    }
                    pTask.Start();
                    yield return pTask.UntilDone;
                }

                if (m_delegate != null)
                {
                    int failCount = (m_failedTask == null) ? 0 : m_failedTask.Count;
                    m_delegate.AllDownloadComplete(failCount);
                }
            }
        }

        private void AddIntoFailedList(Downloader downloader)
        {
            // Lists are created on first use, which is why every count elsewhere checks for null.
            if (m_failedTask == null)
                m_failedTask = new List<Downloader>();
            m_failedTask.Add(downloader);
        }

        private void AddIntoCompletedList(Downloader downloader)
        {
            if (m_completeTask == null)
                m_completeTask = new List<Downloader>();
            m_completeTask.Add(downloader);
        }

        #region IDownloader implementation

        public void DownloadSuccess(Downloader downloader, WWW www, string path)
        {
            if (m_delegate != null)
            {
                m_delegate.SingleDownloadSuccess(downloader, www, path);
            }
            Debug.Log("Downloading Success for file = " + downloader.GetFileName() + " At Path = " + downloader.GetCompletePath());
            AddIntoCompletedList(downloader);
            // The sequential loop reports its own progress, so only batch mode reports it here;
            // failed downloads in batch mode send no progress update.
            if (m_delegate != null && m_parallel_load > 0)
            {
                if (m_delegate != null)
                {
                    int completeCount = (m_completeTask == null) ? 0 : m_completeTask.Count;
                    int failedCount = (m_failedTask == null) ? 0 : m_failedTask.Count;
                    m_delegate.DownloadProgress(completeCount, failedCount, m_totalTasks);
                }
            }
        }

        public void DownloadFailed(Downloader downloader, WWW www)
        {
            if (m_delegate != null)
            {
                m_delegate.SingleDownloadFailed(downloader, www);
            }
            Debug.Log("Downloading Failed for file = " + downloader.GetFileName() + " From url = " + downloader.GetUrl());
            // The failed downloader is kept, so resume or retry can run it again.
            AddIntoFailedList(downloader);
        }

        #endregion
    }
}
