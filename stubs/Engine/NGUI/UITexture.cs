// Stand-in for the NGUI plug-in: UITexture, a widget that shows a whole texture (or a part of it, uvRect).
using UnityEngine;

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}
