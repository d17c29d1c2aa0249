/*
 * Draws an overlay in the widget's color with a transparent hole, shaped as a square, circle or
 * oval depending on highlightStyle. Each style draws a band about highlightThickness wide whose
 * vertex colors fade from invisible at the hole to color, then solid geometry reaching
 * _borderScale units further out. Every vertex gets a zero UV, so only vertex colors and the
 * shader decide the look. The square uses the shared mTempPos grid in two passes.
 */
using UnityEngine;

public class UIHighlightWidget : UIWidget
{
    /// <summary>
    /// How far, in widget units, the solid part extends beyond the hole rectangle (square) or the
    /// inner radius (circle, oval).
    /// </summary>
    private const float _borderScale = 1500;
    private Shader _shader;

    public float padding;
    public UIButton highlightButton;
    public HoldButtonElement highlightHoldButton;
    public float highlightThickness = 20;
    public UIHighlightStyle highlightStyle = UIHighlightStyle.Circle;

    /// <summary>
    /// Fully transparent vertex color used on the hole side of the fade band.
    /// </summary>
    private Color32 _invisible = Color.clear;

    /// <summary>
    /// Loaded by name the first time it is read.
    /// </summary>
    public override Shader shader
    {
        get
        {
            if (_shader == null)
            {
                _shader = Shader.Find("Unlit/Transparent Colored");
            }
            return _shader;
        }
        set
        {
            if (_shader != value)
            {
                // When this widget is alone in its draw call, the draw call's shader can be
                // swapped in place.
                if (drawCall != null && drawCall.widgetCount == 1)
                {
                    _shader = value;
                    drawCall.shader = value;
                }
                else
                {
                    // Otherwise the widget leaves its panel and is marked changed, so it gets
                    // rebuilt into a draw call that matches the new shader.
                    RemoveFromPanel();
                    _shader = value;
                    MarkAsChanged();
                }
            }
        }
    }

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs,
        BetterList<Color32> cols)
    {
        switch (highlightStyle)
        {
            case UIHighlightStyle.Square:
                FillSquare(verts, uvs, cols);
                break;

            case UIHighlightStyle.Circle:
                // Example: a 200x100 widget with padding 10 gives radius 110 and outer radius
                // 1610.
                float radius = Mathf.Max(width, height) * 0.5f + padding;
                FillCircle(verts, uvs, cols, radius, radius + _borderScale);
                break;

            case UIHighlightStyle.Oval:
                // Example: a 200x100 widget with padding 10 gives radii (110,60), and outer radii
                // (1610,1560).
                Vector2 radiusOval = new Vector2(width, height) * 0.5f + Vector2.one * padding;
                FillOval(verts, uvs, cols, radiusOval, radiusOval + Vector2.one * _borderScale);
                break;
        }
    }

    /// <summary>
    /// Shared scratch grid of four coordinates; index i supplies both the x and the y of grid line
    /// i, so entries 0 and 3 are the outer bounds and entries 1 and 2 the inner ones.
    /// </summary>
    protected static Vector2[] mTempPos = new Vector2[4];

    /// <summary>
    /// Padding is not used here. Example: with drawingDimensions (-50,-25,50,25) and thickness 20,
    /// the first pass uses lines x -50,-30,30,50 and y -25,-5,5,25, giving eight fading edge cells.
    /// The second pass uses x -1550,-50,50,1550 and y -1525,-25,25,1525, giving eight solid blocks.
    /// </summary>
    private void FillSquare(BetterList<Vector3> verts, BetterList<Vector2> uvs,
        BetterList<Color32> cols)
    {
        Vector4 borderThickness = Vector4.one * highlightThickness;
        Vector4 dimensions = drawingDimensions;

        mTempPos[0].x = dimensions.x;
        mTempPos[0].y = dimensions.y;
        mTempPos[3].x = dimensions.z;
        mTempPos[3].y = dimensions.w;
        mTempPos[1].x = mTempPos[0].x + borderThickness.x;
        mTempPos[1].y = mTempPos[0].y + borderThickness.y;
        mTempPos[2].x = mTempPos[3].x - borderThickness.z;
        mTempPos[2].y = mTempPos[3].y - borderThickness.w;

        // Skip the centre cell (1,1) so the inner rectangle stays empty.
        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 3; y++)
            {
                if (x == 1 && y == 1)
                {
                    continue;
                }
                FillCell(verts, uvs, cols, x, y, color, _invisible);
            }
        }

        // Second pass: the outer lines move out by _borderScale and the inner lines sit on the
        // widget's edges.
        mTempPos[0].x = dimensions.x - _borderScale;
        mTempPos[0].y = dimensions.y - _borderScale;
        mTempPos[3].x = dimensions.z + _borderScale;
        mTempPos[3].y = dimensions.w + _borderScale;
        mTempPos[1].x = dimensions.x;
        mTempPos[1].y = dimensions.y;
        mTempPos[2].x = dimensions.z;
        mTempPos[2].y = dimensions.w;

        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 3; y++)
            {
                if (x == 1 && y == 1)
                {
                    continue;
                }
                FillBlock(verts, uvs, cols, x, y, color);
            }
        }
    }

    /// <summary>
    /// Emits one quad of the edge band, with color c on the sides facing out and the invisible
    /// color on the sides facing the hole.
    /// </summary>
    private void FillCell(BetterList<Vector3> verts, BetterList<Vector2> uvs,
        BetterList<Color32> cols, int x, int y, Color32 c,
        Color32 invisible)
    {
        int x1 = x + 1;
        int y1 = y + 1;

        bool top = (y == 2);
        bool bottom = (y == 0);
        bool left = (x == 0);
        bool right = (x == 2);

        // Corner cells at top-left and bottom-right list their vertices starting at top-left
        // instead of bottom-left. As a result, the first and third vertex of every corner cell are
        // its outer and inner corner, and the color order is shifted to match.
        if ((top && left) || (bottom && right))
        {
            verts.Add(new Vector3(mTempPos[x].x, mTempPos[y1].y));
            verts.Add(new Vector3(mTempPos[x1].x, mTempPos[y1].y));
            verts.Add(new Vector3(mTempPos[x1].x, mTempPos[y].y));
            verts.Add(new Vector3(mTempPos[x].x, mTempPos[y].y));
        }
        else
        {
            verts.Add(new Vector3(mTempPos[x].x, mTempPos[y].y));
            verts.Add(new Vector3(mTempPos[x].x, mTempPos[y1].y));
            verts.Add(new Vector3(mTempPos[x1].x, mTempPos[y1].y));
            verts.Add(new Vector3(mTempPos[x1].x, mTempPos[y].y));
        }

        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);

        // Colors are given bottom-left, top-left, top-right, bottom-right for the unrotated order.
        // Example: bottom-left cell gets c,c,invisible,c, so only its inner top-right corner is
        // transparent.
        if (bottom)
        {
            if (left)
            {
                FillColors(cols, c, c, invisible, c);
            }
            else if (right)
            {
                FillColors(cols, invisible, c, c, c);
            }
            else
            {
                FillColors(cols, c, invisible, invisible, c);
            }
        }
        else if (top)
        {
            if (left)
            {
                FillColors(cols, c, c, invisible, c);
            }
            else if (right)
            {
                FillColors(cols, invisible, c, c, c);
            }
            else
            {
                FillColors(cols, invisible, c, c, invisible);
            }
        }
        else if (left)
        {
            FillColors(cols, c, c, invisible, invisible);
        }
        else if (right)
        {
            FillColors(cols, invisible, invisible, c, c);
        }
        else
        {
            FillColors(cols, invisible, invisible, invisible, invisible);
        }
    }

    /// <summary>
    /// Emits one solid quad in color c; used for the outer blocks of the square style.
    /// </summary>
    private void FillBlock(BetterList<Vector3> verts, BetterList<Vector2> uvs,
        BetterList<Color32> cols, int x, int y, Color32 c)
    {
        int x1 = x + 1;
        int y1 = y + 1;

        verts.Add(new Vector3(mTempPos[x].x, mTempPos[y].y));
        verts.Add(new Vector3(mTempPos[x].x, mTempPos[y1].y));
        verts.Add(new Vector3(mTempPos[x1].x, mTempPos[y1].y));
        verts.Add(new Vector3(mTempPos[x1].x, mTempPos[y].y));

        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);

        cols.Add(c);
        cols.Add(c);
        cols.Add(c);
        cols.Add(c);
    }

    /// <summary>
    /// Argument order must match the unrotated vertex order used in FillCell and FillBlock.
    /// </summary>
    private void FillColors(BetterList<Color32> cols, Color32 bottomLeft,
        Color32 topLeft, Color32 topRight, Color32 bottomRight)
    {
        cols.Add(bottomLeft);
        cols.Add(topLeft);
        cols.Add(topRight);
        cols.Add(bottomRight);
    }

    /// <summary>
    /// Builds three rings of 33 points at radii inner, inner+highlightThickness and outer, then
    /// joins neighbouring rings with quads. Inner points get the first ring's color and outer
    /// points the next, so the first band fades from invisible to color and the second is solid.
    /// </summary>
    private void FillCircle(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols,
        float innerRadius, float outerRadius)
    {
        int RINGS = 2;
        int SLICES = 32;

        float[] radiuses = new[] { innerRadius, innerRadius + highlightThickness, outerRadius };
        Color32[] colors = new Color32[] { _invisible, color, color };

        BetterList<Vector3> tempVerts = new BetterList<Vector3>();
        // Buffer is sized for 3 x 33 = 99 points up front; slice 32 lands on the same angle as
        // slice 0 and closes each ring.
        System.Array.Resize(ref tempVerts.buffer, (RINGS + 1) * (SLICES + 1));

        // outer circle Initialization.
        float sliceStep = (2 * Mathf.PI) / SLICES;
        for (int ring = 0; ring <= RINGS; ring++)
        {
            float r = radiuses[ring];
            // Each ring starts one slice step further round, so that for slice s ≥ 1, index+SLICES
            // on the next ring has the same angle as index.
            float angle = ring * sliceStep;
            for (int slice = 0; slice <= SLICES; slice++)
            {
                float x = Mathf.Cos(angle) * r;
                float y = Mathf.Sin(angle) * r;

                Vector3 v = Vector3.right * x + Vector3.up * y;
                tempVerts.Add(v);
                angle += sliceStep;
            }
        }

        // Build all points.
        int index = 0;
        for (int ring = 0; ring < RINGS; ring++)
        {
            Color32 color1 = colors[ring];
            Color32 color2 = colors[ring + 1];

            for (int slice = 0; slice <= SLICES; slice++)
            {
                // Prepare 2 triangles at once. Our circle pieces are smaller, so self-intersections and
                // therefore artifacts arising from that are not expected.
                verts.Add(tempVerts.buffer[index]);
                // Example: index 1 uses points 1, 33, 34, 2, at angles step, step, 2·step, 2·step,
                // on radii inner, next, next, inner.
                verts.Add(tempVerts.buffer[index + SLICES]);
                verts.Add(tempVerts.buffer[index + SLICES + 1]);
                verts.Add(tempVerts.buffer[index + 1]);

                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);

                cols.Add(color1);
                cols.Add(color2);
                cols.Add(color2);
                cols.Add(color1);
                index++;
            }
        }
    }

    /// <summary>
    /// Same construction as FillCircle, with separate x and y radii; a radius of (110,60) places
    /// the 90° point at (0,60).
    /// </summary>
    private void FillOval(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols,
        Vector2 innerRadius, Vector2 outerRadius)
    {
        int RINGS = 2;
        int SLICES = 32;

        Vector2[] radiuses = new[] { innerRadius, innerRadius + Vector2.one * highlightThickness, outerRadius };
        Color32[] colors = new Color32[] { _invisible, color, color };

        BetterList<Vector3> tempVerts = new BetterList<Vector3>();
        System.Array.Resize(ref tempVerts.buffer, (RINGS + 1) * (SLICES + 1));

        // outer oval Initialization.
        float sliceStep = (2 * Mathf.PI) / SLICES;
        for (int ring = 0; ring <= RINGS; ring++)
        {
            Vector2 r = radiuses[ring];
            float angle = ring * sliceStep;
            for (int slice = 0; slice <= SLICES; slice++)
            {
                float x = Mathf.Cos(angle) * r.x;
                float y = Mathf.Sin(angle) * r.y;

                Vector3 v = Vector3.right * x + Vector3.up * y;
                tempVerts.Add(v);
                angle += sliceStep;
            }
        }

        // Build all points.
        int index = 0;
        for (int ring = 0; ring < RINGS; ring++)
        {
            Color32 color1 = colors[ring];
            Color32 color2 = colors[ring + 1];

            for (int slice = 0; slice <= SLICES; slice++)
            {
                // Prepare 2 triangles at once. Our oval pieces are smaller, so self-intersections and
                // therefore artifacts arising from that are not expected.
                verts.Add(tempVerts.buffer[index]);
                verts.Add(tempVerts.buffer[index + SLICES]);
                verts.Add(tempVerts.buffer[index + SLICES + 1]);
                verts.Add(tempVerts.buffer[index + 1]);

                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);

                cols.Add(color1);
                cols.Add(color2);
                cols.Add(color2);
                cols.Add(color1);
                index++;
            }
        }
    }
}
