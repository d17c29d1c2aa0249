using UnityEngine;

/// <summary>
/// Render-texture effects.
/// </summary>
public static class RenderUtils
{
	private static Material _blurMaterial;

	/// <summary>
	/// Blurs source into destination: passes alternate horizontal and vertical blur blits of the
	/// given spread (in texture units), going through a temporary texture.
	/// </summary>
	public static void GaussianBlur(RenderTexture source, RenderTexture destination, int passes, float spread)
	{
		if (source == null || destination == null)
		{
			return;
		}
		if (_blurMaterial == null)
		{
			_blurMaterial = new Material(Shader.Find("Hidden/GaussianBlur"));
		}
		_blurMaterial.SetFloat("_Spread", spread);

		RenderTexture temp = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
		Graphics.Blit(source, destination);
		for (int i = 0; i < Mathf.Max(1, passes); i++)
		{
			Graphics.Blit(destination, temp, _blurMaterial, 0);
			Graphics.Blit(temp, destination, _blurMaterial, 1);
		}
		RenderTexture.ReleaseTemporary(temp);
	}
}
