/*
 * Assigns one texture to both the main and illumination slots of this object's mesh material.
 */
using UnityEngine;

class PortraitImageContainer : MonoBehaviour
{
	public PortraitImageContainer()
	{
	}

	public void SetTexture(Texture2D texture)
	{
		MeshRenderer rend = gameObject.GetComponent<MeshRenderer>();
		rend.material.SetTexture("_MainTex", texture);
		rend.material.SetTexture("_Illum", texture);
	}
}
