using UnityEngine;

// Wraps backgrounds by Rarity and materials by DamageType,
//  in case we need to override things on a battle-by-battle basis.

public class ElementV2MaterialsConfig : MonoBehaviour
{
	/// <summary>
	/// Pairs a lookup key with its material; the key defaults to empty rather than null.
	/// </summary>
	[System.Serializable]
	public class MaterialPair
	{
		public string key = string.Empty;
		public Material mat;
	}

	public MaterialPair[] BackgroundsByRarity;
	public MaterialPair[] MaterialsByDamageType;

	public Material DefaultLoadingMat;
	public Texture2D DefaultLoadingImage;
}
