// Stand-in for NGUI (Tasharen's UI plug-in for Unity, 2.x API): not NGUI itself, only the widgets and members that
// the game's scripts use. Nothing is drawn; host/ reads the widgets' state to print what the screen shows.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
}

public class UITexture : UIWidget
{
}
