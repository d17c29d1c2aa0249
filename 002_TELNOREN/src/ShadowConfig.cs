using UnityEngine;

/// <summary>
/// Put in a scene to set the colour of the character shadows there; shadows read it when they
/// start, and keep their own colour when the scene has none.
/// </summary>
public class ShadowConfig : MonoBehaviour
{
	public Color shadowColor = new Color(0f, 0f, 0f, 0.5f);
}
