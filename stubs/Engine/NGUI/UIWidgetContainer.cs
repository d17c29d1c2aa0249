// Stand-in for the NGUI plug-in: UIWidgetContainer, the base of controls that contain widgets (buttons, grids, tables), and a plain container of its own (the game adds it to hold item icons).
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}
