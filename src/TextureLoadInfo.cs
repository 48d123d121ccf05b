/*
 * Holds the target UITexture, URL, bundle name and a persist flag for one texture load; the
 * persist flag defaults to false.
 */
using UnityEngine;

public class TextureLoadInfo
{
    public UITexture m_uiTexture;
    public string m_url;
    public string m_bundleName;
    public bool m_bPersist;

    public TextureLoadInfo(UITexture uiTexture, string url, string bundleName, bool bPersist = false)
    {
        m_uiTexture = uiTexture;
        m_url = url;
        m_bundleName = bundleName;
        m_bPersist = bPersist;
    }
}
