// Stand-in for the NGUI plug-in: UIWidgetContainer, the base of controls that contain widgets (buttons, grids, tables).
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
