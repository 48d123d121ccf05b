/*
 * Shortcuts that start a coroutine through Task.Create, owned by the given MonoBehaviour or, for
 * StartGlobalTask, with null as owner.
 */
using EvbeDor;
using System.Collections;
using UnityEngine;

namespace UnityExtensions
{
    public static class CoroutineExtensions
    {
        public static Task StartTask(this MonoBehaviour monoClass, IEnumerator coroutine)
        {
            return Task.Create(monoClass, coroutine);
        }

        public static Task StartGlobalTask(this MonoBehaviour monoClass, IEnumerator coroutine)
        {
            // monoClass is ignored; only a null owner reaches Task.Create.
            return Task.Create(null, coroutine);
        }
    }
}
