using EvbeDor;
using System.Collections;
using UnityEngine;

namespace UnityExtensions
{
    public static class CoroutineExtensions
    {
        public static Task StartTask(this MonoBehaviour monoClass, IEnumerator coroutine)
        {
            Task task = Task.Create(monoClass, coroutine);
            return task;
        }

        public static Task StartGlobalTask(this MonoBehaviour monoClass, IEnumerator coroutine)
        {
            Task task = Task.Create(null, coroutine);
            return task;
        }
    }
}
