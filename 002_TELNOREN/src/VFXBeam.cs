/*
 * Draws a beam that grows from the start point toward the end point. OnStartEffect resolves both
 * points and builds the mesh. Each OnUpdate follows moving attachments, advances the head along
 * the beam and draws it with DrawMesh. Color runs from startColor to endColor along the drawn
 * length. With fadeOutWhenDead set, the beam instead fades out over Duration once the effect dies.
 * Optional caps mark the start and the moving head.
 */
using UnityEngine;

public class VFXBeam : VFXBase
{
	public Material beamMaterial;
	public bool trackPoints = true;

	public Transform startCap;
	public Transform endCap;

	public float beamWidth = 1f;
	public float beamHeight = 1f;
	public int beamNumSegments = 1;
	public float speed = 1f;

	public Color startColor = Color.white;
	public Color endColor = Color.white;

	/// <summary>
	/// Distance between the endpoints, and the upper bound of _position.
	/// </summary>
	private float _totalLength = 1.0f;

	private Vector3 _startPos;
	private Vector3 _endPos;
	private Vector3 _direction;
	/// <summary>
	/// Two meshes alternate. UpdateGeometry flips _useBeam0 before rebuilding, so the rebuilt mesh
	/// is the one RenderGeometry draws.
	/// </summary>
	private Mesh _beamMesh0;
	private Mesh _beamMesh1;
	private bool _useBeam0;
	/// <summary>
	/// How far the head has travelled from _startPos along _direction, in world units.
	/// </summary>
	private float _position;
	/// <summary>
	/// Negative until the fade begins, then set to Duration and counted down.
	/// </summary>
	private float _fadeTimer = -1f;

	private MaterialPropertyBlock _materialProperties;

	private int _Color;
	private int _Length;

	private Transform _startAttachment;
	private Transform _endAttachment;

	protected override void OnAwake()
	{
		_Color = Shader.PropertyToID("_Color");
		_Length = Shader.PropertyToID("_Length");

		if (startCap != null)
		{
			startCap.gameObject.SetActive(false);
		}

		if (endCap != null)
		{
			endCap.gameObject.SetActive(false);
		}
	}

	protected override void OnStart()
	{
	}

	protected override void OnDestroyEffect()
	{
		if (_beamMesh0 != null)
		{
			Destroy(_beamMesh0);
		}

		if (_beamMesh1 != null)
		{
			Destroy(_beamMesh1);
		}

		_beamMesh0 = null;
		_beamMesh1 = null;

		if (startCap != null)
		{
			startCap.gameObject.SetActive(false);
		}

		if (endCap != null)
		{
			endCap.gameObject.SetActive(false);
		}

		_materialProperties = null;
		_startAttachment = null;
		_endAttachment = null;
	}

	protected override void OnStartEffect(Vector3 start, Vector3 end)
	{
		_startAttachment = StartAttachment;
		_endAttachment = EndAttachment;

		// An attachment's live position takes priority over the position passed in.
		_startPos = _startAttachment == null ? start : _startAttachment.position;
		_endPos = _endAttachment == null ? end : _endAttachment.position;

		_position = 0f;

		if (startCap != null)
		{
			startCap.gameObject.SetActive(true);
		}

		if (endCap != null)
		{
			endCap.gameObject.SetActive(true);
		}

		_materialProperties = new MaterialPropertyBlock();

		UpdateGeometry();
	}
	
	protected override void OnUpdate()
	{
		if (trackPoints == true)
		{
			bool modified = false;

			if (_endAttachment != null && _endPos != _endAttachment.position)
			{
				_endPos = _endAttachment.position;
				modified = true;
			}
			if (_startAttachment != null && _startPos != _startAttachment.position)
			{
				_startPos = _startAttachment.position;
				modified = true;
			}

			if (modified == true)
			{
				float oldLength = _totalLength;
				UpdateGeometry();
				// Keeps the head at the same fraction of the length. Example: head at 2 on a
				// 4-unit beam becomes 3 when the beam grows to 6.
				_position *= _totalLength / oldLength;
			}
		}

		// Example: speed 1, rate 1, length 10 and Duration 2 advance the head 5 units per second,
		// reaching the end after Duration seconds.
		_position += speed * CalculatedPlayBackRate * (_totalLength / Duration) * Time.deltaTime;
		_position = Mathf.Clamp(_position, 0f, _totalLength);

		if (fadeOutWhenDead == true && IsDead && _fadeTimer < 0f)
		{
			_fadeTimer = Duration;
			// The fade runs from the end color to that same color with zero alpha.
			startColor = endColor;
			endColor.a = 0f;
		}

		if (_fadeTimer > 0f)
		{
			_fadeTimer -= Time.deltaTime;
		}

		RenderGeometry();

		if (startCap != null)
		{
			startCap.position = _startPos;
			startCap.forward = _direction;
		}

		if (endCap != null)
		{
			// The end cap rides the head, not the far endpoint.
			endCap.position = _startPos + _direction * _position;
			endCap.forward = _direction;
		}
	}

	private void UpdateGeometry()
	{
		_direction = _endPos - _startPos;

		_totalLength = _direction.magnitude;
		_direction /= _totalLength;

		Vector3 perp1 = Vector3.Cross(Vector3.up, _direction);
		// perp2 is perpendicular both to the beam and to the horizontal perp1, giving the beam its
		// own up direction.
		Vector3 perp2 = Vector3.Cross(_direction, perp1);

		_useBeam0 = !_useBeam0;
		if (_useBeam0 == true)
		{
			GenerateMesh.BisectingPlanes(ref _beamMesh0, _startPos, beamWidth, beamHeight, _totalLength, beamNumSegments, perp2, _direction);
		}
		else
		{
			GenerateMesh.BisectingPlanes(ref _beamMesh1, _startPos, beamWidth, beamHeight, _totalLength, beamNumSegments, perp2, _direction);
		}
	}

	private void RenderGeometry()
	{
		// Drawn fraction from 0 to 1, also sent to the shader as _Length.
		float lengthRatio = _position / _totalLength;
		Color color;

		if (_fadeTimer > 0f)
		{
			// Example: Duration 2 with 0.5 seconds left gives t = 0.75, three quarters of the way
			// to transparent.
			color = Color.Lerp(startColor, endColor, 1f - _fadeTimer / Duration);
		}
		else
		{
			color = Color.Lerp(startColor, endColor, lengthRatio);
		}

		_materialProperties.SetColor(_Color, color);
		_materialProperties.SetFloat(_Length, lengthRatio);

		Mesh mesh = _useBeam0 == true ? _beamMesh0 : _beamMesh1;

		Graphics.DrawMesh(mesh, _startPos, Quaternion.identity, beamMaterial, gameObject.layer, null, 0, _materialProperties, false, false);
	}
}
