/*
 * Vertex format flags. VertexColor is Vertex|Color, which is 3, and VertexColorUV adds UV for 7.
 */
using System;

[Flags]
public enum ImmediateModeRenderingVertexFormat
{
	None = 0,
	Vertex = 1,
	Color = 2,
	UV = 4,
	VertexColor = 3,
	VertexColorUV = 7
}
