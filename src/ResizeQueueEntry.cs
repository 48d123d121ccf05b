/// <summary>
/// Pairs an item name with an expand flag in public fields; the parameterless constructor leaves
/// them null and false.
/// </summary>
public sealed class ResizeQueueEntry
{
	public string m_ItemName;
	public bool m_Expand;
	public ResizeQueueEntry() { }
	public ResizeQueueEntry(string itemName, bool expand)
	{
		m_ItemName = itemName;
		m_Expand = expand;
	}
};
