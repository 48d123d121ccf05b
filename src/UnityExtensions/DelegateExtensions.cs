/*
 * Fires Action and GalnovoAction delegates one subscriber at a time, calling each invocation-list
 * entry through reflection and then D.Log with its method and declaring type. A null delegate,
 * meaning no subscribers, calls D.Warn and returns instead of throwing. MethodInfo.Invoke wraps a
 * subscriber's exception in TargetInvocationException, and the loop does not catch it, so the
 * first failing subscriber stops the rest and gets no D.Log call.
 */
using EvbeDor;
using System;

namespace UnityExtensions
{
    public static class DelegateExtensions
    {
        public static void InvokeEvent(this Action eventAction)
        {
            if (eventAction == null)
            {
                D.Warn("Attempt to invoke an event with no subscribers");
                return;
            }

            // Entries run in subscription order, each invoked on its own Target, which is null for
            // static methods.
            Delegate[] delegates = eventAction.GetInvocationList();
            if (delegates != null)
            {
                foreach (Delegate mdel in delegates)
                {
                    mdel.Method.Invoke(mdel.Target, null);
                    // Reached only after the subscriber has returned.
                    D.Log(string.Format("Subscriber {0} of {1} is fired", mdel.Method.Name, mdel.Method.DeclaringType.FullName));
                }
            }
        }

        public static void InvokeEvent<T>(this Action<T> eventAction, T param)
        {
            if (eventAction == null)
            {
                D.Warn("Attempt to invoke an event with no subscribers");
                return;
            }

            Delegate[] delegates = eventAction.GetInvocationList();
            if (delegates != null)
            {
                foreach (Delegate mdel in delegates)
                {
                    // param is boxed into a one-element array to match the single parameter of
                    // Action<T>.
                    mdel.Method.Invoke(mdel.Target, new object[] { param });
                    D.Log(string.Format("Subscriber {0} of {1} is fired", mdel.Method.Name, mdel.Method.DeclaringType.FullName));
                }
            }
        }

        public static void InvokeEvent<T1, T2>(this Action<T1, T2> eventAction, T1 param1, T2 param2)
        {
            if (eventAction == null)
            {
                D.Warn("Attempt to invoke an event with no subscribers");
                return;
            }

            Delegate[] delegates = eventAction.GetInvocationList();
            if (delegates != null)
            {
                foreach (Delegate mdel in delegates)
                {
                    mdel.Method.Invoke(mdel.Target, new object[] { param1, param2 });
                    D.Log(string.Format("Subscriber {0} of {1} is fired", mdel.Method.Name, mdel.Method.DeclaringType.FullName));
                }
            }
        }

        public static void InvokeEvent<T1, T2, T3>(this Action<T1, T2, T3> eventAction, T1 param1, T2 param2, T3 param3)
        {
            if (eventAction == null)
            {
                D.Warn("Attempt to invoke an event with no subscribers");
                return;
            }

            Delegate[] delegates = eventAction.GetInvocationList();
            if (delegates != null)
            {
                foreach (Delegate mdel in delegates)
                {
                    mdel.Method.Invoke(mdel.Target, new object[] { param1, param2, param3 });
                    D.Log(string.Format("Subscriber {0} of {1} is fired", mdel.Method.Name, mdel.Method.DeclaringType.FullName));
                }
            }
        }

        public static void InvokeEvent(this GalnovoAction eventAction, params object[] param)
        {
            if (eventAction == null)
            {
                D.Warn("Attempt to invoke an event with no subscribers");
                return;
            }

            Delegate[] delegates = eventAction.GetInvocationList();
            if (delegates != null)
            {
                foreach (Delegate mdel in delegates)
                {
                    // The whole params array goes in as one argument, so InvokeEvent(a, 1, "x")
                    // hands the subscriber a single object[] holding 1 and "x".
                    mdel.Method.Invoke(mdel.Target, new object[] { param });
                    D.Log(string.Format("Subscriber {0} of {1} is fired", mdel.Method.Name, mdel.Method.DeclaringType.FullName));
                }
            }
        }
    }
}
