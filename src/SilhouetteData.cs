/// <summary>
/// Holds a sprite's position, tk2d collection, sprite id and active flag, built either from a bare
/// position (no collection, sprite id -1, unavailable) or copied from a GameObject, where a null
/// object leaves everything default and unavailable.
/// </summary>
public sealed class SilhouetteData
{
	public SilhouetteData(UnityEngine.Vector3 pos)
	{
		m_position		= pos;
		m_collectionData	= null;
		m_spriteID		= -1;
		m_isAvailable		= false;
	}

    public SilhouetteData(UnityEngine.GameObject obj)
    {
        if (obj != null)
        {
            m_position = obj.transform.position;
            m_collectionData = obj.GetComponent<tk2dSprite>().Collection;
            m_spriteID = obj.GetComponent<tk2dSprite>().spriteId;
            m_isAvailable = obj.activeSelf;
        }
        else
        {
            m_isAvailable = false;
        }
    }

	public UnityEngine.Vector3	m_position;
	public tk2dSpriteCollectionData	m_collectionData;
	public int			m_spriteID;
	public bool			m_isAvailable;
}
