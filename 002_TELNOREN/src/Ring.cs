/*
 * Draws a unit plane every frame at this object's position and scale, tinted through a
 * MaterialPropertyBlock. Start builds the mesh and OnDestroy destroys it. SetRingEnabled starts or
 * stops drawing by toggling Update.
 */
using UnityEngine;

public class Ring : MonoBehaviour
{
	public Material material;
	public Color color;

	private Mesh _mesh;
	private MaterialPropertyBlock _properties;

	private int _Color;

	private void Awake()
	{
		_Color = Shader.PropertyToID("_Color");
	}

	private void Start()
	{
		GenerateMesh.Plane(ref _mesh, Vector3.zero, 1f, 1f, 1, 1, Vector3.up, false, 0f, null);

		_properties = new MaterialPropertyBlock();
		// The property ID must already be cached, so Awake has to run first; SetRingColor relies
		// on this block once it exists.
		_properties.SetColor(_Color, color);
	}

	private void OnDestroy()
	{
		if (_mesh != null)
		{
			Destroy(_mesh);
			_mesh = null;
		}
	}

	private void Update()
	{
		// Rotation is forced to identity, so a rotated transform still draws the ring flat.
		Matrix4x4 matrix = Matrix4x4.TRS(transform.position, Quaternion.identity, transform.localScale);

		Graphics.DrawMesh(_mesh, matrix, material, gameObject.layer, null, 0, _properties, false, false);
	}

	public void SetRingEnabled(bool isEnabled)
	{
		enabled = isEnabled;
	}

	public void SetRingColor(Color ringColor)
	{
		color = ringColor;

		// Start applies the color once the properties exist
		if (_properties == null)
			return;

		// update properties
		_properties.Clear();
		_properties.SetColor(_Color, color);
	}
}
