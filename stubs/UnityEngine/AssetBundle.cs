// Stand-in for the Unity engine: asset bundles and prefabs. A bundle here is a plain file of the stand-in's own: JSON
// naming its assets, {"main": "name", "assets": {"name": {"type": "GameObject", "components": ["Type, Assembly"]}}},
// where an asset is a GameObject prefab with those components, a Texture or a TextAsset ("text"). There is no art: a
// loaded asset is a named placeholder. Resources.Load reads a ".prefab" file of the same asset form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        private readonly string m_main;
        private readonly Dictionary<string, JsonElement> m_assets;
        private bool m_unloaded;

        internal AssetBundle(byte[] bytes)
        {
            using (JsonDocument doc = JsonDocument.Parse(bytes))
            {
                m_main = doc.RootElement.GetProperty("main").GetString();
                m_assets = doc.RootElement.GetProperty("assets").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone());
            }
        }

        /// <summary>The bundle in these bytes, or null when they are not one.</summary>
        internal static AssetBundle FromBytes(byte[] bytes)
        {
            try
            {
                return new AssetBundle(bytes);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Object mainAsset { get { return Load(m_main); } }

        public bool Contains(string name) { return !m_unloaded && m_assets.ContainsKey(name); }

        public Object Load(string name)
        {
            return Contains(name) ? MakeAsset(name, m_assets[name]) : null;
        }

        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = Load(name), isDone = true };
        }

        public void Unload(bool unloadAllLoadedObjects) { m_unloaded = true; }

        internal static Object MakeAsset(string name, JsonElement description)
        {
            string type = description.TryGetProperty("type", out JsonElement t) ? t.GetString() : "GameObject";
            if (type == "Texture") return new Texture { name = name };
            if (type == "TextAsset") return new TextAsset(description.GetProperty("text").GetString()) { name = name };
            GameObject prefab = GameObject.NewAsset(name);
            if (description.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement component in components.EnumerateArray())
                    prefab.AddComponent(Type.GetType(component.GetString(), true));
            }
            return prefab;
        }
    }
}
