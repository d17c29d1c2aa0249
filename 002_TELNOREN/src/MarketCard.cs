/*
 * Render-to-texture card. The target object's rotation and position, camera position and look
 * point, orthographic flag and size, field of view, and one light's direction, color and intensity
 * can be set. Texture, width, height and aspect are read-only.
 */
using UnityEngine;

public interface MarketCard
{
	bool enabled
	{
		get;
		set;
	}

	RenderTexture texture
	{
		get;
	}

	GameObject targetObject
	{
		get;
	}

	Quaternion targetObjectRotation
	{
		get;
		set;
	}

	Vector3 targetObjectPosition
	{
		get;
		set;
	}

	bool isOrtho
	{
		get;
		set;
	}

	float orthoSize
	{
		get;
		set;
	}

	float fov
	{
		get;
		set;
	}

	Vector3 cameraPos
	{
		get;
		set;
	}

	Vector3 cameraLookPos
	{
		get;
		set;
	}

	Vector3 lightDirection
	{
		get;
		set;
	}

	Color lightColor
	{
		get;
		set;
	}

	float lightIntensity
	{
		get;
		set;
	}

	int width
	{
		get;
	}

	int height
	{
		get;
	}

	float aspect
	{
		get;
	}
}
