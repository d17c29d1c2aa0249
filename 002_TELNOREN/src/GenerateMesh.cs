using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds simple meshes in code for shadows, map links and beams: a subdivided plane, a disk of
/// rings, a line (a long plane from one point to another) and two crossed planes along a beam.
/// Each builder fills the mesh passed in (creating it when null), so a mesh is reused across
/// rebuilds.
/// </summary>
public static class GenerateMesh
{
	#region Plane

	/// <summary>
	/// A plane of (widthSegments x heightSegments) quads centred on center and facing normal.
	/// Vertex (x, y) sits at column x of widthSegments+1, row y of heightSegments+1; row 0 is the
	/// bottom edge. uvRotation turns the texture coordinates (degrees) and uvRect maps them into a
	/// part of the texture (a negative width or height flips them).
	/// </summary>
	public static void Plane(ref Mesh mesh, Vector3 center, float width, float height, int widthSegments, int heightSegments, Vector3 normal, bool doubleSided = false, float uvRotation = 0f, Rect? uvRect = null)
	{
		widthSegments = Mathf.Max(1, widthSegments);
		heightSegments = Mathf.Max(1, heightSegments);

		Vector3 right;
		Vector3 up;
		Basis(normal, out right, out up);

		Rect rect = uvRect.HasValue ? uvRect.Value : new Rect(0f, 0f, 1f, 1f);
		Quaternion uvTurn = Quaternion.AngleAxis(uvRotation, Vector3.forward);

		int columns = widthSegments + 1;
		int rows = heightSegments + 1;
		List<Vector3> vertices = new List<Vector3>(columns * rows);
		List<Vector3> normals = new List<Vector3>(columns * rows);
		List<Vector2> uvs = new List<Vector2>(columns * rows);
		for (int y = 0; y < rows; y++)
		{
			float v = (float)y / heightSegments;
			for (int x = 0; x < columns; x++)
			{
				float u = (float)x / widthSegments;
				vertices.Add(center + right * ((u - 0.5f) * width) + up * ((v - 0.5f) * height));
				normals.Add(normal.normalized);
				Vector3 turned = uvTurn * new Vector3(u - 0.5f, v - 0.5f, 0f);
				uvs.Add(new Vector2(rect.x + (turned.x + 0.5f) * rect.width, rect.y + (turned.y + 0.5f) * rect.height));
			}
		}

		List<int> triangles = new List<int>(widthSegments * heightSegments * 6);
		AddGridTriangles(triangles, 0, columns, widthSegments, heightSegments);
		if (doubleSided)
		{
			AddBackFaces(vertices, normals, uvs, triangles);
		}

		Fill(ref mesh, vertices, normals, uvs, null, triangles);
	}

	/// <summary>
	/// Colours a plane made by Plane or Line (without doubleSided): the four corners get their
	/// colours (bottom-left, bottom-right, top-left, top-right) and the vertices between are blended.
	/// </summary>
	public static void SetPlaneColor(Mesh mesh, int widthSegments, int heightSegments, Color32 bottomLeft, Color32 bottomRight, Color32 topLeft, Color32 topRight)
	{
		if (mesh == null)
		{
			return;
		}
		widthSegments = Mathf.Max(1, widthSegments);
		heightSegments = Mathf.Max(1, heightSegments);
		int columns = widthSegments + 1;
		int rows = heightSegments + 1;
		Color[] colors = new Color[mesh.vertexCount];
		for (int i = 0; i < colors.Length; i++)
		{
			int grid = i % (columns * rows);
			int x = grid % columns;
			int y = grid / columns;
			Color bottom = Color.Lerp(bottomLeft, bottomRight, (float)x / widthSegments);
			Color top = Color.Lerp(topLeft, topRight, (float)x / widthSegments);
			colors[i] = Color.Lerp(bottom, top, (float)y / heightSegments);
		}
		mesh.colors = colors;
	}

	#endregion

	#region Line

	/// <summary>
	/// A flat strip of the given width from start to end, lying across planeDirection (its normal).
	/// With more than one plane, copies are turned about the line so it reads from every side.
	/// The strip's width axis runs from start (left) to end (right), as SetPlaneColor expects.
	/// </summary>
	public static void Line(ref Mesh mesh, Vector3 start, Vector3 end, float width, int planeCount = 1, Vector3 planeDirection = default(Vector3))
	{
		Vector3 along = end - start;
		float length = along.magnitude;
		Vector3 direction = length > 0f ? along / length : Vector3.forward;
		Vector3 normal = planeDirection == Vector3.zero ? Vector3.up : planeDirection.normalized;
		Vector3 across = Vector3.Cross(normal, direction);
		if (across.sqrMagnitude < 1e-8f)
		{
			Vector3 ignored;
			Basis(direction, out across, out ignored);
		}
		across.Normalize();

		planeCount = Mathf.Max(1, planeCount);
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();
		for (int p = 0; p < planeCount; p++)
		{
			Quaternion turn = Quaternion.AngleAxis(180f * p / planeCount, direction);
			Vector3 side = turn * across;
			Vector3 face = turn * normal;
			int first = vertices.Count;
			// Row 0 is one edge of the strip, row 1 the other; column 0 at start, column 1 at end.
			vertices.Add(start - side * (width * 0.5f));
			vertices.Add(end - side * (width * 0.5f));
			vertices.Add(start + side * (width * 0.5f));
			vertices.Add(end + side * (width * 0.5f));
			for (int i = 0; i < 4; i++)
			{
				normals.Add(face);
			}
			uvs.Add(new Vector2(0f, 0f));
			uvs.Add(new Vector2(1f, 0f));
			uvs.Add(new Vector2(0f, 1f));
			uvs.Add(new Vector2(1f, 1f));
			AddGridTriangles(triangles, first, 2, 1, 1);
		}

		Fill(ref mesh, vertices, normals, uvs, null, triangles);
	}

	#endregion

	#region Disk

	/// <summary>
	/// A flat disk facing normal, made of rings (bands) of segments quads. ringRadii gives the
	/// radius of each circle from the centre outwards as a share of radius (rings+1 values; even
	/// spacing when null) and ringColors the colour of each circle (white when null).
	/// </summary>
	public static void Disk(ref Mesh mesh, float radius, int rings, int segments, Vector3 normal, float[] ringRadii = null, Color32[] ringColors = null)
	{
		rings = Mathf.Max(1, rings);
		segments = Mathf.Max(3, segments);

		Vector3 right;
		Vector3 up;
		Basis(normal, out right, out up);

		int columns = segments + 1;
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Color> colors = new List<Color>();
		for (int r = 0; r <= rings; r++)
		{
			float share = (ringRadii != null && r < ringRadii.Length) ? ringRadii[r] : (float)r / rings;
			Color color = (ringColors != null && r < ringColors.Length) ? (Color)ringColors[r] : Color.white;
			for (int s = 0; s < columns; s++)
			{
				float angle = 2f * Mathf.PI * s / segments;
				Vector3 dir = right * Mathf.Cos(angle) + up * Mathf.Sin(angle);
				vertices.Add(dir * (radius * share));
				normals.Add(normal.normalized);
				uvs.Add(new Vector2(0.5f + 0.5f * share * Mathf.Cos(angle), 0.5f + 0.5f * share * Mathf.Sin(angle)));
				colors.Add(color);
			}
		}

		List<int> triangles = new List<int>();
		AddGridTriangles(triangles, 0, columns, segments, rings);

		Fill(ref mesh, vertices, normals, uvs, colors, triangles);
	}

	#endregion

	#region Beam

	/// <summary>
	/// Two planes crossed along a beam: from start along direction for length, one plane width wide
	/// across perpendicular, the other height wide across the third axis, each cut into segments
	/// along the beam.
	/// </summary>
	public static void BisectingPlanes(ref Mesh mesh, Vector3 start, float width, float height, float length, int segments, Vector3 perpendicular, Vector3 direction)
	{
		segments = Mathf.Max(1, segments);
		Vector3 dir = direction == Vector3.zero ? Vector3.forward : direction.normalized;
		Vector3 side = perpendicular == Vector3.zero ? Vector3.up : perpendicular.normalized;
		Vector3 third = Vector3.Cross(dir, side).normalized;

		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();
		AddBeamPlane(vertices, normals, uvs, triangles, start, dir, length, side, width, third, segments);
		AddBeamPlane(vertices, normals, uvs, triangles, start, dir, length, third, height, side, segments);

		Fill(ref mesh, vertices, normals, uvs, null, triangles);
	}

	private static void AddBeamPlane(List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles, Vector3 start, Vector3 dir, float length, Vector3 side, float size, Vector3 face, int segments)
	{
		int first = vertices.Count;
		for (int row = 0; row < 2; row++)
		{
			float v = row;
			for (int s = 0; s <= segments; s++)
			{
				float u = (float)s / segments;
				vertices.Add(start + dir * (length * u) + side * ((v - 0.5f) * size));
				normals.Add(face);
				uvs.Add(new Vector2(u, v));
			}
		}
		AddGridTriangles(triangles, first, segments + 1, segments, 1);
	}

	#endregion

	#region Shared

	/// <summary>Two axes at right angles to each other and to normal.</summary>
	private static void Basis(Vector3 normal, out Vector3 right, out Vector3 up)
	{
		Vector3 n = normal == Vector3.zero ? Vector3.up : normal.normalized;
		Vector3 reference = Mathf.Abs(Vector3.Dot(n, Vector3.forward)) > 0.99f ? Vector3.up : Vector3.forward;
		right = Vector3.Cross(reference, n).normalized;
		up = Vector3.Cross(n, right).normalized;
	}

	/// <summary>Two triangles per cell of a grid whose rows hold columns vertices from first.</summary>
	private static void AddGridTriangles(List<int> triangles, int first, int columns, int cellsAcross, int cellsUp)
	{
		for (int y = 0; y < cellsUp; y++)
		{
			for (int x = 0; x < cellsAcross; x++)
			{
				int a = first + y * columns + x;
				int b = a + 1;
				int c = a + columns;
				int d = c + 1;
				triangles.Add(a);
				triangles.Add(c);
				triangles.Add(b);
				triangles.Add(b);
				triangles.Add(c);
				triangles.Add(d);
			}
		}
	}

	/// <summary>Copies every vertex facing the other way and adds the triangles reversed.</summary>
	private static void AddBackFaces(List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles)
	{
		int count = vertices.Count;
		int triangleCount = triangles.Count;
		for (int i = 0; i < count; i++)
		{
			vertices.Add(vertices[i]);
			normals.Add(-normals[i]);
			uvs.Add(uvs[i]);
		}
		for (int i = 0; i < triangleCount; i += 3)
		{
			triangles.Add(triangles[i] + count);
			triangles.Add(triangles[i + 2] + count);
			triangles.Add(triangles[i + 1] + count);
		}
	}

	private static void Fill(ref Mesh mesh, List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<Color> colors, List<int> triangles)
	{
		if (mesh == null)
		{
			mesh = new Mesh();
		}
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.normals = normals.ToArray();
		mesh.uv = uvs.ToArray();
		if (colors != null)
		{
			mesh.colors = colors.ToArray();
		}
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();
	}

	#endregion
}
