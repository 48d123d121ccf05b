/// <summary>
/// Holds a banner's key, texture and version, plus an optional callback that SetCallback assigns
/// after construction.
/// </summary>
public sealed class Banner
{
	public string key;
	public UITexture banner_tex = null;
	public int version;
	public GalnovoAction callback;

	public Banner(string _key, UITexture _banner, int _version)
	{
		key = _key;
		banner_tex = _banner;
		version = _version;
	}

	public void SetCallback(GalnovoAction _callback)
	{
		callback = _callback;
	}
}
