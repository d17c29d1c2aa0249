// Stand-in for the NGUI plug-in: UIAtlas, the sprite sheet a UISprite takes its sprites from.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
