/*
 * Loads an effect prefab from the Effects folder under the streaming assets path. loadEffectFlow
 * runs the base bundle load through m_mono and waits for it. Only on success does it keep the main
 * asset as prefab and then unload the bundle. It needs the two-argument constructor, since the
 * parameterless one leaves m_mono unset.
 */
using System.Collections;
using UnityEngine;
using UnityExtensions;

public class EffectBundleLoader : BundlerLoader
{
    protected MonoBehaviour m_mono;
    Object m_prefab;
    string m_effectName;

    public EffectBundleLoader() { }

    public EffectBundleLoader(MonoBehaviour mono, string effectName)
    {
        m_mono = mono;
        m_effectName = effectName;
    }

    public Object prefab { get { return m_prefab; } }

    protected override void saveMainAsset(Object asset)
    {
        m_prefab = asset;
    }

    public IEnumerator loadEffectFlow()
    {
        m_url = GameUtility.StreamingAssetPath() + "/Effects/" + m_effectName;
        yield return m_mono.StartTask(this.loadBundleFlow()).UntilDone;
        if (isBundleLoadedSuccess)
        {
            yield return m_mono.StartTask(this.loadMainAssetFlow()).UntilDone;
            yield return m_mono.StartTask(this.unloadAssetFlow()).UntilDone;
        }
    }
}
