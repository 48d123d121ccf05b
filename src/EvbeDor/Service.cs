using System;
using System.Linq;
using UnityEngine;

namespace EvbeDor
{
    /// <summary>
    /// The game's services: one component each, on one object that lives across scenes.
    /// Init makes every service class of the game; Get finds one, or gives null.
    /// </summary>
    public class Service : MonoBehaviour
    {
        private static GameObject s_services;

        public static void Init()
        {
            if (s_services != null)
            {
                return;
            }
            s_services = new GameObject("Services");
            DontDestroyOnLoad(s_services);
            foreach (Type type in typeof(Service).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Service)) && !t.IsAbstract))
            {
                s_services.AddComponent(type);
            }
        }

        public static T Get<T>() where T : Service
        {
            return s_services != null ? s_services.GetComponent<T>() : null;
        }
    }
}
