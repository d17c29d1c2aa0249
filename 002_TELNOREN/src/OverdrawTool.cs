using UnityEngine;

/// <summary>
/// Makes cameras draw every surface with an additive overdraw shader, so the more often a pixel is
/// drawn the brighter its green channel; OverdrawCalculator reads that channel back.
/// </summary>
public static class OverdrawTool
{
	#region Constants

	/// <summary>
	/// The overdraw shader used when the caller names none.
	/// </summary>
	private const string DEFAULT_SHADER_NAME = "Hidden/Overdraw";

	#endregion

	#region Public Methods

	/// <summary>
	/// Replaces the shaders of every given camera with the overdraw shader (the default one when
	/// overdrawShader is null).
	/// </summary>
	public static void AttachToCameras(Camera[] cameras, Shader overdrawShader = null)
	{
		if (cameras == null)
		{
			return;
		}

		Shader shader = overdrawShader != null ? overdrawShader : Shader.Find(DEFAULT_SHADER_NAME);
		for (int i = 0; i < cameras.Length; ++i)
		{
			if (cameras[i] != null)
			{
				cameras[i].SetReplacementShader(shader, string.Empty);
			}
		}
	}

	/// <summary>
	/// Gives every given camera its own shaders back.
	/// </summary>
	public static void RemoveFromCameras(Camera[] cameras)
	{
		if (cameras == null)
		{
			return;
		}

		for (int i = 0; i < cameras.Length; ++i)
		{
			if (cameras[i] != null)
			{
				cameras[i].ResetReplacementShader();
			}
		}
	}

	#endregion
}
