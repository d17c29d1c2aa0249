// Stand-in for the NGUI plug-in: UIAnchor, which pins an object to a side of the screen (no behaviour is called).
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
}
