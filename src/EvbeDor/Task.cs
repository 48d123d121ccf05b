using System.Collections;
using UnityEngine;

namespace EvbeDor
{
    /// <summary>
    /// A coroutine that can be started later, paused, sped up and killed, and waited for through UntilDone.
    /// A task without a MonoBehaviour runs on the TaskManager service.
    /// </summary>
    public class Task
    {
        protected MonoBehaviour m_monoClass;
        protected IEnumerator m_routine;
        protected float m_speed = 1f;
        private MonoBehaviour m_host;
        private Coroutine m_coroutine;
        private bool m_running;
        private bool m_paused;

        public Task() { }

        public Task(MonoBehaviour monoClass, IEnumerator routine, bool autoStart = true)
        {
            m_monoClass = monoClass;
            m_routine = routine;
            if (autoStart)
            {
                Start();
            }
        }

        public static Task Create(IEnumerator routine, bool autoStart = true)
        {
            return new Task(null, routine, autoStart);
        }

        public static Task Create(MonoBehaviour monoClass, IEnumerator routine, bool autoStart = true)
        {
            return new Task(monoClass, routine, autoStart);
        }

        /// <summary>Waits for the end of the task, starting it when it is not running: a finished task runs what it holds anew.</summary>
        public Coroutine UntilDone
        {
            get
            {
                Start();
                return m_coroutine;
            }
        }

        public bool isRunning
        {
            get { return m_running; }
        }

        /// <summary>Starts the task; does nothing while it runs. A finished task runs its flow again.</summary>
        public void Start()
        {
            if (m_running)
            {
                return;
            }
            m_running = true;
            m_paused = false;
            m_host = m_monoClass != null ? m_monoClass : Service.Get<TaskManager>();
            m_coroutine = m_host.StartCoroutine(Wrapper(Run()));
        }

        public virtual void Kill()
        {
            if (m_running && m_coroutine != null)
            {
                m_host.StopCoroutine(m_coroutine);
            }
        }

        public virtual void Pause()
        {
            m_paused = true;
        }

        public virtual void UnPause()
        {
            m_paused = false;
        }

        public virtual void setSpeed(float speed)
        {
            m_speed = speed;
        }

        /// <summary>The flow that one start of the task runs.</summary>
        protected virtual IEnumerator Run()
        {
            return m_routine;
        }

        private IEnumerator Wrapper(IEnumerator routine)
        {
            try
            {
                while (routine != null)
                {
                    if (m_paused)
                    {
                        yield return null;
                    }
                    else if (routine.MoveNext())
                    {
                        yield return routine.Current;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            finally
            {
                m_running = false;
            }
        }
    }
}
