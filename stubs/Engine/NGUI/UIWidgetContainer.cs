// Stand-in for the NGUI plug-in: UIWidgetContainer, the base of controls that contain widgets (buttons, grids, tables); a plain component of its own too (the game adds it with AddComponent).
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}
