// Stand-in for the NGUI plug-in: UIBasicSprite, the base of sprites and textures (draw type, flip, greyed-out state).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	public Type type = Type.Simple;
	public Flip flip = Flip.Nothing;

	/// <summary>This game's copy draws a desaturated (grey) image while this is set.</summary>
	public bool Desaturated;
}
