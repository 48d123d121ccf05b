// Stand-in for the Unity engine: AndroidJavaObject, the bridge to Java classes. There is no Android here: the
// stand-in serves the Java classes that plain stand-ins register (AndroidJavaObject.Register), and answers a call
// to any other class or method with the default value, logging it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private static readonly Dictionary<string, Func<string, object[], object>> s_classes = new Dictionary<string, Func<string, object[], object>>
        {
            { "android.telephony.TelephonyManager", (method, args) => method == "getDeviceId" ? SystemInfo.deviceUniqueIdentifier : null },
        };

        private readonly string m_className;

        /// <summary>The stand-in's own entry: serves the Java class of that name with a method handler.</summary>
        public static void Register(string className, Func<string, object[], object> methods)
        {
            s_classes[className] = methods;
        }

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            object result = Invoke(methodName, args);
            return result is ReturnType value ? value : default(ReturnType);
        }

        private object Invoke(string methodName, object[] args)
        {
            Func<string, object[], object> methods;
            if (s_classes.TryGetValue(m_className, out methods))
            {
                return methods(methodName, args);
            }
            Debug.LogWarning("[AndroidJavaObject] no Java class " + m_className + " here for " + methodName);
            return null;
        }

        public void Dispose()
        {
        }
    }
}
