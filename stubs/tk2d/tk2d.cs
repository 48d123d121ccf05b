// Stand-in for 2D Toolkit (tk2d), a sprite plug-in for Unity: only the sprite members that the game's scripts use.
// Nothing is drawn; a sprite keeps its collection, sprite id and colour.
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
}

public class tk2dBaseSprite : MonoBehaviour
{
    public tk2dSpriteCollectionData Collection { get; set; }
    public int spriteId { get; set; }
    public Color color { get; set; } = Color.white;
}

public class tk2dSprite : tk2dBaseSprite
{
}
