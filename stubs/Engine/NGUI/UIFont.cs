// Stand-in for the NGUI plug-in: UIFont, a bitmap font (only named by NGUIText.bitmapFont).
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
