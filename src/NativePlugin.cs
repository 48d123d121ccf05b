/// <summary>
/// Reports used memory size; this body always returns zero.
/// </summary>
public static class NativePlugin
{
	public static uint GetUsedMemorySize()
	{
		return 0;
	}
}
