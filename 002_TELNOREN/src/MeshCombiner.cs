/*
 * Merges many scene meshes into fewer combined meshes, batched by material and lightmap, and holds
 * the spatial trees used for optional grouping. The Combine coroutine gathers mesh filters, splits
 * each renderer into one MeshPart per material slot, bakes lightmap scale and offset into uv2, and
 * hides or queues the originals. With CombineNearObjects it inserts the parts into a quadtree over
 * the scene's X/Z extent and regroups them per tree node and material, storing the tree in
 * MeshTree. Each group is then split by lightmap index and into batches under 65535 vertices, each
 * handed to CreateCombinedMeshObject, which builds a new GameObject and destroys merged
 * single-submesh sources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public static class MeshCombiner
{
    /// <summary>
    /// Quadtree built by Combine, assigned only in its CombineNearObjects branch; DrawQuadTree
    /// returns early while it is null.
    /// </summary>
    public static Quadtree<MeshPartQuadtreeValue>   MeshTree;

    /// <summary>
    /// Leaf capacity of a quadtree node: the insert after a leaf reaches this count makes it
    /// subdivide and push its contents down. OctreeNode.Add also checks against this value.
    /// </summary>
    private static readonly int QuadtreeNodeMaxCount    = 64;
    /// <summary>
    /// Initial capacity of each octree node's objects list.
    /// </summary>
    public static readonly int OctreeNodeMaxCount       = 64;

    #region Rect extension methods ...

    /// <summary>
    /// Enlarge a rectangle as required so it includes the given position. If the rectangle already includes the position is does nothing.
    /// </summary>
    private static void Encapsulate(ref Rect rect, Vector2 pos)
    {
        // Rect is a struct, so it is passed by ref and the widened copy is written back to the
        // caller's variable.
        rect.xMin = Mathf.Min(rect.xMin, pos.x);
        rect.xMax = Mathf.Max(rect.xMax, pos.x);

        rect.yMin = Mathf.Min(rect.yMin, pos.y);
        rect.yMax = Mathf.Max(rect.yMax, pos.y);
    }

    /// <summary>
    /// Widens the rect by 3D bounds projected onto the ground plane: world X maps to the rect's x
    /// and world Z to its y, and height is ignored. Example: bounds from (2,5,-1) to (4,9,3) push a
    /// rect spanning (0,0)-(1,1) out to (0,-1)-(4,3).
    /// </summary>
    private static void Encapsulate(ref Rect rect, Bounds b)
    {
        rect.xMin = Mathf.Min(rect.xMin, b.min.x);
        rect.xMax = Mathf.Max(rect.xMax, b.max.x);

        rect.yMin = Mathf.Min(rect.yMin, b.min.z);
        rect.yMax = Mathf.Max(rect.yMax, b.max.z);
    }

    #endregion Rect extension methods ...


    /// <summary>
    /// One drawable piece: a single material slot of a MeshRenderer, with the mesh, the submesh
    /// index that slot draws, its world matrix and the lightmap data used to pick and build its
    /// batch.
    /// </summary>
    public class MeshPart
    {
        public int                  lightMapIndex;
        public Vector4              lightMapScaleOffset;
        public Mesh                 mesh;
        public int                  subMeshIndex;
        /// <summary>
        /// Vertex count of the whole source mesh, not only of this submesh; the batch limit in
        /// Combine sums these.
        /// </summary>
        public int                  vertexCount;
        public Material             material;
        /// <summary>
        /// World matrix used as the CombineInstance transform, so combined vertices land in world
        /// space.
        /// </summary>
        public Matrix4x4            transform;
        /// <summary>
        /// World pivot of the source transform; only its X and Z feed the quadtree and the area
        /// rect.
        /// </summary>
        public Vector3              position;
    }


    /// <summary>
    /// Coroutine meant to be driven by StartCoroutine; it yields float progress values and ends
    /// with 1.0. Work is time-sliced: real elapsed time is accumulated in dt, and whenever it
    /// passes 1/30 s one slice is subtracted and the routine yields, spreading a large scene over
    /// many frames. Apart from the yields, nothing happens when fewer than two mesh filters are
    /// found.
    /// </summary>
    public static IEnumerator Combine(MeshCombinerOption options, string staticMeshTag)
    {
        // Yields once before any scene search, so the first real step runs on a later resume.
        yield return 0.0f;

        float dt = 0.0f;
        // rt is the last time sample; each slice check adds now minus rt to dt and moves rt
        // forward.
        float rt = Time.realtimeSinceStartup;

        MeshFilter[]    allFilters = null;

        // With OnlyStaticMeshes, only filters on objects tagged staticMeshTag and their children
        // are used; if no object has the tag, allFilters stays null and nothing is combined.
        if ((options & MeshCombinerOption.OnlyStaticMeshes) == MeshCombinerOption.OnlyStaticMeshes)
        {
            var staticObjects = GameObject.FindGameObjectsWithTag(staticMeshTag);
            if (staticObjects.Length > 0)
            {
                List<MeshFilter> staticFilters = new List<MeshFilter>();

                for (int i = 0, imax = staticObjects.Length; i < imax; i++)
                {
                    GameObject  go  = staticObjects[i];
                    var mfs         = go.GetComponentsInChildren<MeshFilter>();

                    if (mfs != null && mfs.Length > 0)
                    {
                        staticFilters.AddRange(mfs);
                    }

                    var now = Time.realtimeSinceStartup;
                    dt += (now - rt);
                    rt = now;

                    // Progress here is the fraction of tagged objects scanned, e.g. after index 2
                    // of 12 objects it yields 3/12 = 0.25.
                    if (dt > (1.0f / 30.0f))
                    {
                        dt -= (1.0f / 30.0f);
                        yield return ((float)i + 1) / (float)imax;
                    }
                }

                allFilters = staticFilters.ToArray();
            }
        }
        else
        {
            // Without the option every active MeshFilter in the loaded scenes is taken.
            allFilters = GameObject.FindObjectsOfType<MeshFilter>();
        }

        {
            var now = Time.realtimeSinceStartup;
            dt += (now - rt);
            rt = now;

            if (dt > (1.0f / 30.0f))
            {
                dt -= (1.0f / 30.0f);
                yield return 0.0f;
            }
        }

        // Combining only runs for two or more filters; a single mesh has nothing to merge with.
        if (allFilters != null && allFilters.Length > 1)
        {
            // A Rect cannot hold inverted bounds (its min and max getters reorder them), so the
            // first part's pivot starts the rect below.
            Rect maxArea = default(Rect);

            var     filtersToDelete = new List<MeshFilter>(allFilters.Length);

            // Parts grouped by material name; in the CombineNearObjects branch this is replaced by
            // groups keyed by material and quadtree node.
            Dictionary<string, List<MeshPart>>  allParts = new Dictionary<string, List<MeshPart>>();
            // Lightmap index range seen across all parts, used later to scan each group index by
            // index.
            int     minLightMapIndex    = int.MaxValue;
            int     maxLightMapIndex    = int.MinValue;
            int     totalMeshParts      = 0;

            for (int i = 0, imax = allFilters.Length; i < imax; i++)
            {
                MeshFilter      mf  = allFilters[i];
                GameObject      go  = mf.gameObject;
                MeshRenderer    mr  = mf.GetComponent<MeshRenderer>();
                // Hides the source renderer at once, before its object is deactivated or
                // destroyed.
                mr.enabled          = false;

                { // combine the submeshes so we get a 1:1 per material association
                    // Slot sm draws submesh sm, so each slot becomes a separate MeshPart sharing
                    // the same mesh instance.
                    var materials   = mr.sharedMaterials;

                    for (int sm = 0, smMax = materials.Length; sm < smMax; sm++)
                    {
                        var material    = materials[sm];
                        var matName     = material.name;

                        MeshPart    p   = new MeshPart();
                        p.lightMapIndex = mr.lightmapIndex;
                        p.lightMapScaleOffset = mr.lightmapScaleOffset;
                        // mf.mesh gives this renderer its own mesh instance, so the uv2 edits and
                        // later Destroy calls act on that instance rather than on a shared asset.
                        p.mesh          = mf.mesh;
                        p.subMeshIndex  = sm;
                        p.vertexCount   = p.mesh.vertexCount;
                        p.material      = material;
                        p.transform     = mf.transform.localToWorldMatrix;
                        p.position      = mf.transform.position;

                        if (totalMeshParts == 0)
                        {
                            maxArea = Rect.MinMaxRect(p.position.x, p.position.z, p.position.x, p.position.z);
                        }
                        // The area is widened by the renderer's world bounds and its pivot, both
                        // projected to X/Z, so every pivot later inserted into the quadtree lies
                        // inside it.
                        Encapsulate(ref maxArea, mr.bounds);
                        Encapsulate(ref maxArea, new Vector2(p.position.x, p.position.z));

                        List<MeshPart>  parts;
                        if (!allParts.TryGetValue(matName, out parts))
                        {
                            parts = new List<MeshPart>();
                            allParts.Add(matName, parts);
                        }

                        parts.Add(p);

                        totalMeshParts++;
                        minLightMapIndex = Mathf.Min(p.lightMapIndex, minLightMapIndex);
                        maxLightMapIndex = Mathf.Max(p.lightMapIndex, maxLightMapIndex);

                        // lightmapScaleOffset packs scale in xy and offset in zw; applying them
                        // here lets the combined renderer use uv2 directly. Example: scale
                        // (0.5,0.5) and offset (0.25,0) map uv (1,0.5) to (0.75,0.25).
                        var scale   = new Vector2(p.lightMapScaleOffset.x, p.lightMapScaleOffset.y);
                        var offset  = new Vector2(p.lightMapScaleOffset.z, p.lightMapScaleOffset.w);
                        // Only the first material slot rewrites uv2, so a mesh shared by several
                        // slots is transformed once.
                        var uvs     = p.mesh.uv2;

                        for (int u = 0, umax = (sm == 0) ? uvs.Length : 0; u < umax; u++)
                        {
                            var uv  = uvs[u];
                            uv.x    = uv.x * scale.x + offset.x;
                            uv.y    = uv.y * scale.y + offset.y;

                            uvs[u]  = uv;
                        }

                        // For later slots the unchanged array is written back.
                        p.mesh.uv2 = uvs;

                        // With DestroyOldMeshes the source objects are removed after all batches
                        // are built; otherwise they are only deactivated now.
                        if ((options & MeshCombinerOption.DestroyOldMeshes) == MeshCombinerOption.DestroyOldMeshes)
                        {
                            filtersToDelete.Add(mf);
                        }
                        else
                        {
                            go.SetActive(false);
                        }

                        var now = Time.realtimeSinceStartup;
                        dt += (now - rt);
                        rt = now;

                        if (dt > (1.0f / 30.0f))
                        {
                            dt -= (1.0f / 30.0f);
                            yield return ((float)i + 1) / (float)imax;
                        }
                    }
                }
            }

            // Optional spatial regrouping: parts are bucketed by quadtree node, so each combined
            // mesh covers one area instead of the whole scene for its material.
            if ((options & MeshCombinerOption.CombineNearObjects) == MeshCombinerOption.CombineNearObjects)
            {
                // The tree spans the X/Z rect gathered above, widened by one unit so pivots on
                // its max edge still fall inside.
                Quadtree<MeshPartQuadtreeValue> tree = new Quadtree<MeshPartQuadtreeValue>(new Rect(maxArea.x, maxArea.y, maxArea.width + 1.0f, maxArea.height + 1.0f));
                int     count   = 0;

                // Inserts every part keyed by its X/Z pivot; full leaves split as
                // QuadtreeNode.Insert describes.
                foreach (var mparts in allParts.Values)
                {
                    for (int i = 0, imax = mparts.Count; i < imax; i++)
                    {
                        var p   = mparts[i];
                        tree.Insert(new MeshPartQuadtreeValue(p));
                    }

                    count += mparts.Count;

                    var now = Time.realtimeSinceStartup;
                    dt += (now - rt);
                    rt = now;

                    if (dt > (1.0f / 30.0f))
                    {
                        // Here dt is reset to zero rather than reduced, dropping any time beyond
                        // the slice.
                        dt = 0.0f;
                        yield return ((float)count / (float)totalMeshParts);
                    }
                }

                // Parts collected per node id; only nodes that still hold objects call back, so
                // after splits the ids are those of leaves.
                Dictionary<int, List<MeshPart>> octParts    = new Dictionary<int, List<MeshPart>>();

                tree.Foreach((id, v) => {
                    List<MeshPart>  parts;
                    if (!octParts.TryGetValue(id, out parts))
                    {
                        parts = new List<MeshPart>();
                        octParts.Add(id, parts);
                    }
                    parts.Add(v.part);
                });

                count = 0;

                Dictionary<string, List<MeshPart>>  octMatParts = new Dictionary<string, List<MeshPart>>();

                foreach (var n in octParts)
                {
                    var parts   = n.Value;
                    for (int i = 0, imax = parts.Count; i < imax; i++)
                    {
                        var mp  = parts[i];
                        // The key joins material name and node id, e.g. material Brick in node 17
                        // gives Brick_17, so a group holds one material in one cell.
                        var id  = mp.material.name + '_' + n.Key;

                        List<MeshPart>  objs;
                        if (!octMatParts.TryGetValue(id, out objs))
                        {
                            objs = new List<MeshPart>();
                            octMatParts.Add(id, objs);
                        }
                        objs.Add(mp);
                    }

                    count += parts.Count;

                    var now = Time.realtimeSinceStartup;
                    dt += (now - rt);
                    rt = now;

                    if (dt > (1.0f / 30.0f))
                    {
                        dt -= (1.0f / 30.0f);
                        yield return ((float)count / (float)totalMeshParts);
                    }
                }


                // Keeps the tree for later queries and DrawQuadTree, and swaps in the grouping
                // that the combine loop below reads.
                MeshTree    = tree;
                allParts    = octMatParts;
            }

            // Reused buffer of combine instances; CreateCombinedMeshObject empties it after each
            // batch.
            List<CombineInstance> combines        = new List<CombineInstance>();

            foreach(var parts in allParts.Values)
            {
                // Each group is split by lightmap index because a renderer has one lightmapIndex.
                // The whole min..max range is scanned, e.g. indices {-1, 0, 2} visit -1, 0, 1 and
                // 2, with 1 skipped as empty.
                for (int i = minLightMapIndex, imax = maxLightMapIndex + 1; i < imax; i++)
                {
                    List<MeshPart>  indexList = parts.FindAll(x => x.lightMapIndex == i);

                    if (indexList.Count == 0)
                    {
                        continue;
                    }

                    // The batch uses the first part's material; all parts in a group share the
                    // material name.
                    var         material    = indexList[0].material;
                    combines.Clear();
                    combines.Capacity       = indexList.Count;
                    int         vertCount   = 0;

                    for (int p = 0, pmax = indexList.Count; p < pmax; p++)
                    {
                        var part        = indexList[p];

                        CombineInstance cInst   = new CombineInstance();
                        cInst.mesh              = part.mesh;
                        cInst.subMeshIndex      = part.subMeshIndex;
                        cInst.transform         = part.transform;

                        // Batches stay at most 65535 vertices, the reach of the default 16-bit
                        // index buffer of a new Mesh. Example: parts of 40000 and 30000 vertices
                        // give 70000 on the second, so the first is flushed alone and the count
                        // restarts at 30000.
                        int newVertCount        = vertCount + part.vertexCount;

                        if (newVertCount > 65535)
                        {
                            // This call destroys the single-submesh meshes it merged and clears the
                            // list, which is why the list restarts from empty here.
                            CreateCombinedMeshObject(material, i, combines);

                            vertCount           = 0;
                        }

                        vertCount               += part.vertexCount;

                        combines.Add(cInst);
                    }

                    // Flushes the last partial batch for this lightmap index.
                    if (combines.Count > 0)
                    {
                        CreateCombinedMeshObject(material, i, combines);
                    }

                    {
                        var now = Time.realtimeSinceStartup;
                        dt      += (now - rt);
                        rt      = now;

                        if (dt > (1.0f / 30.0f))
                        {
                            dt -= (1.0f / 30.0f);
                            // Progress here follows the lightmap index, not the number of parts
                            // done.
                            yield return ((float)(i + 1) / (float)imax);
                        }
                    }
                }
            }

            // Meshes with several submeshes are destroyed only now, once per mesh via its slot-0
            // part, because other slots of the same mesh may still be used by batches built later
            // in the loop above.
            foreach (var parts in allParts.Values)
            {
                for (int p = 0, pmax = parts.Count; p < pmax; p++)
                {
                    var mesh    = parts[p].mesh;
                    if (parts[p].subMeshIndex == 0 && mesh != null && mesh.subMeshCount > 1)
                    {
                        UnityEngine.Object.Destroy(mesh);
                    }
                }
            }

            {
                // Destroys the source objects queued by DestroyOldMeshes; the null check skips
                // objects already destroyed.
                for (int i = 0, imax = filtersToDelete.Count; i < imax; i ++)
                {
                    MeshFilter fm   = filtersToDelete[i];
                    if (fm != null)
                    {
                        UnityEngine.Object.Destroy(fm.gameObject);
                    }
                }
            }

            filtersToDelete.Clear();
        }

        yield return 1.0f;
    }


    /// <summary>
    /// Builds one GameObject for a batch: a renderer with the batch's material and lightmap index
    /// and shadows off, plus a filter holding the merged mesh. Only the index is copied because
    /// Combine already baked each part's lightmap scale and offset into uv2. The list is cleared on
    /// return so the caller can refill it.
    /// </summary>
    private static void CreateCombinedMeshObject(Material material, int lightmapIndex, List<CombineInstance> combines)
    {
        GameObject  go  = new GameObject();

        MeshRenderer mr              = go.AddComponent<MeshRenderer>();
        mr.lightmapIndex             = lightmapIndex;
        mr.sharedMaterial            = material;
        mr.shadowCastingMode         = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows            = false;

        var mesh                     = new Mesh();
        // Merges all instances into one submesh and applies each instance's world matrix, so the
        // new object can stay at the origin with an identity transform.
        mesh.CombineMeshes(combines.ToArray(), true, true);
        // Uploads to the GPU and frees the CPU copy, so the mesh is no longer readable from
        // script.
        mesh.UploadMeshData(true);

        MeshFilter  mf  = go.AddComponent<MeshFilter>();
        mf.sharedMesh   = mesh;

        // MeshDestroyer destroys this mesh when the GameObject is destroyed, since a mesh created
        // in code is not freed along with its object.
        var td  = go.AddComponent<MeshDestroyer>();
        td.trackedMesh  = mesh;

        for (int i = 0, imax = combines.Count; i < imax; i++)
        {
            // Single-submesh source meshes are destroyed straight after merging; these are the
            // per-renderer instances returned by mf.mesh.
            if (combines[i].mesh.subMeshCount <= 1)
            {
                UnityEngine.Object.Destroy(combines[i].mesh);
            }
        }

        combines.Clear();
    }


    #region Quadtree 

    /// <summary>
    /// Basic implementation of a Quadtree.
    /// </summary>
    public class Quadtree<T> where T : QuadtreeValue
    {
        /// <summary>
        /// Root node covering the full area given at construction; values outside it are rejected
        /// by the root's Insert.
        /// </summary>
        public QuadtreeNode<T>  root;

        public Quadtree(Rect maxBounds)
        {
            root    = new QuadtreeNode<T>(maxBounds);
        }

        public void Insert(T value)
        {
            root.Insert(value);
        }

        /// <summary>
        /// Reuses the caller's list by clearing it, or creates one when null, then collects all
        /// values whose position lies inside range.
        /// </summary>
        public void Query(Rect range, ref List<T>   results)
        {
            if (results == null)
            {
                results = new List<T>();
            }
            else
            {
                results.Clear();
            }

            root.Query(range, results);
        }


        /// <summary>
        /// Visits every stored value depth first, passing the id of the node holding it.
        /// </summary>
        public void Foreach(System.Action<int, T>   func)
        {
            root.Foreach(func);
        }
    }

    public class MeshPartQuadtreeValue : QuadtreeValue
    {
        public MeshPartQuadtreeValue(MeshPart mp)
        {
            part        = mp;
            // Position projected to the ground plane: world X and Z become the 2D x and y.
            _pos        = new Vector2(mp.position.x, mp.position.z);
        }

        public Vector2      GetPosition()
        {
            return _pos;
        }

        public MeshPart     part;
        private Vector2     _pos;
    }

    public interface    QuadtreeValue
    {
        Vector2 GetPosition();
    }

    /// <summary>
    /// Leaf nodes store values in objects; Link nodes have pushed them into their children and
    /// store none.
    /// </summary>
    public enum QuadtreeNodeType
    {
        Leaf = 0,
        Link,
    }

    private enum QuadtreeNodeChild
    {
        NW = 0,
        NE,
        SW,
        SE,

        QuadtreeNodeChild_Count
    }

    /// <summary>
    /// Consists of nodes that represent levels of quadrants
    /// </summary>
    public class QuadtreeNode<T> where T : QuadtreeValue
    {
        private QuadtreeNode() : this(default(Rect))
        {
        }

        public QuadtreeNode(Rect r)
        {
            rect    = r;
            // Ids come from a static counter, which C# keeps per constructed generic type, so each
            // node of one QuadtreeNode<T> gets a distinct id; Combine uses it as a grouping key.
            _id     = QuadtreeNodeId++;
        }

        public bool         HasChildren => (children != null);
        public bool         Insert(T value)
        {
            // Returns false when the position is outside this node. Rect.Contains excludes the max
            // edges, so a point on a border shared by two children belongs to only one of them.
            var pos = value.GetPosition();

            if (!rect.Contains(pos))
            {
                return false;
            }

            // A leaf takes the value while below capacity. Example with capacity 64: the 65th
            // insert fails Add, subdivides, turns the node into a link, moves the 64 stored values
            // into the children, drops the list and then places the new value.
            if (type == QuadtreeNodeType.Leaf && Add(value))
            {
                return true;
            }

            if (!HasChildren)
            {
                Subdivide();
            }

            if (type == QuadtreeNodeType.Leaf && objects != null && objects.Count == QuadtreeNodeMaxCount)
            {
                type = QuadtreeNodeType.Link;
            }

            // Runs once per node, on the insert that turns it into a link; objects is null
            // afterwards, so later inserts go straight to the children.
            if (type == QuadtreeNodeType.Link && objects != null && objects.Count > 0)
            {
                for (int i = 0, imax = objects.Count; i < imax; i++)
                {
                    var obj = objects[i];
                    if (children[0].Insert(obj))
                    {
                        continue;
                    }
                    if (children[1].Insert(obj))
                    {
                        continue;
                    }
                    if (children[2].Insert(obj))
                    {
                        continue;
                    }
                    if (children[3].Insert(obj))
                    {
                        continue;
                    }

                    DebugUtils.Warn(false, "Something fell through the cracks ", value);
                }

                objects.Clear();
                objects = null;
            }

            // Children are tried in array order; the first whose rect contains the position takes
            // the value.
            if (children[0].Insert(value))
            {
                return true;
            }
            if (children[1].Insert(value))
            {
                return true;
            }
            if (children[2].Insert(value))
            {
                return true;
            }
            if (children[3].Insert(value))
            {
                return true;
            }

            DebugUtils.Warn(false, "Something fell through the cracks ", value);

            return false;
        }

        public void Query(Rect range, List<T>   results)
        {
            // Skips whole subtrees whose rect does not overlap the query range.
            if (!rect.Overlaps(range))
            {
                return;
            }

            if (objects != null)
            {
                for (int i = 0, imax = objects.Count; i < imax; i++)
                {
                    T o = objects[i];

                    if (range.Contains(o.GetPosition()))
                    {
                        results.Add(o);
                    }
                }
            }

            if (HasChildren)
            {
                children[0].Query(range, results);
                children[1].Query(range, results);
                children[2].Query(range, results);
                children[3].Query(range, results);
            }
        }


        /// <summary>
        /// Pre-order walk: this node's values first, then the four children in array order.
        /// </summary>
        public void Foreach(System.Action<int, T>   func)
        {
            if (objects != null)
            {
                for (int i = 0, imax = objects.Count; i < imax; i++)
                {
                    T o = objects[i];
                    func.Invoke(_id, o);
                }
            }

            if (HasChildren)
            {
                children[0].Foreach(func);
                children[1].Foreach(func);
                children[2].Foreach(func);
                children[3].Foreach(func);
            }
        }

        private void Subdivide()
        {
            float x = rect.x;
            float y = rect.y;
            // Splits into four equal quarters. Example: rect (0,0,10,6) gives children at (0,0),
            // (5,0), (0,3) and (5,3), each 5 by 3.
            float w = rect.width * 0.5f;
            float h = rect.height * 0.5f;

            children = new QuadtreeNode<T>[4];
            children[0] = new QuadtreeNode<T>(new Rect(x, y, w, h));
            children[1] = new QuadtreeNode<T>(new Rect(x + w, y, w, h));
            children[2] = new QuadtreeNode<T>(new Rect(x, y + h, w, h));
            children[3] = new QuadtreeNode<T>(new Rect(x + w, y + h, w, h));
        }

        private bool Add(T value)
        {
            if (objects == null)
            {
                // The list is created lazily, at full capacity, on the first add.
                objects = new List<T>(QuadtreeNodeMaxCount);
            }

            if (objects.Count < QuadtreeNodeMaxCount)
            {
                objects.Add(value);
                return true;
            }

            return false;
        }


        private static int  QuadtreeNodeId  = 0;
        private int         _id             = -1;
        public Rect         rect;
        public QuadtreeNode<T>[]    children;
        public List<T>      objects;    // left values
        public QuadtreeNodeType type;   // is this node supporting objects, is it a link in the chain, or a leaf
    }

    #endregion Quadtree


    #region Octree 

    /// <summary>
    /// Value stored in the octree, located by a full 3D position.
    /// </summary>
    public interface OctreeValue
    {
        Vector3     GetPosition();
    }

    private enum OctreeNodeChild
    {
        /// NW = Northwest, S = South, etc
        TNW = 0,
        TNE,
        TSW,
        TSE,
        BNW,
        BNE,
        BSW,
        BSE,

        OctreeNodeChild_Count
    }

    public enum OctreeNodeType
    {
        Leaf = 0,
        Link,
    }

    /// <summary>
    /// Consists of nodes that represent levels of octants
    /// </summary>
    public class OctreeNode<T> where T : OctreeValue
    {
        private   OctreeNode() : this(default(Bounds))
        {
        }

        public    OctreeNode(Bounds r)
        {
            bounds  = r;
            // Ids use a per-type static counter, as in the quadtree nodes.
            _id     = OctreeNodeId++;
        }

        public bool         HasChildren => (children != null);
        public bool         Insert(T value)
        {
            var pos = value.GetPosition();

            // Same flow as QuadtreeNode.Insert over eight children, except the objects list is
            // created with the node and only cleared, not dropped, when the node becomes a link.
            if (!bounds.Contains(pos))
            {
                return false;
            }

            if (type == OctreeNodeType.Leaf && Add(value))
            {
                return true;
            }

            if (!HasChildren)
            {
                Subdivide();
            }

            if (type == OctreeNodeType.Leaf && objects.Count == OctreeNodeMaxCount)
            {
                type = OctreeNodeType.Link;
            }

            if (type == OctreeNodeType.Link && objects.Count > 0)
            {
                for (int i = 0, imax = objects.Count; i < imax; i++)
                {
                    var obj = objects[i];
                    if (children[0].Insert(obj))
                    {
                        continue;
                    }
                    if (children[1].Insert(obj))
                    {
                        continue;
                    }
                    if (children[2].Insert(obj))
                    {
                        continue;
                    }
                    if (children[3].Insert(obj))
                    {
                        continue;
                    }
                    if (children[4].Insert(obj))
                    {
                        continue;
                    }
                    if (children[5].Insert(obj))
                    {
                        continue;
                    }
                    if (children[6].Insert(obj))
                    {
                        continue;
                    }
                    if (children[7].Insert(obj))
                    {
                        continue;
                    }

                    DebugUtils.Assert(false, "Something fell through the cracks ", value);
                }

                objects.Clear();
            }

            if (children[0].Insert(value))
            {
                return true;
            }
            if (children[1].Insert(value))
            {
                return true;
            }
            if (children[2].Insert(value))
            {
                return true;
            }
            if (children[3].Insert(value))
            {
                return true;
            }
            if (children[4].Insert(value))
            {
                return true;
            }
            if (children[5].Insert(value))
            {
                return true;
            }
            if (children[6].Insert(value))
            {
                return true;
            }
            if (children[7].Insert(value))
            {
                return true;
            }

            DebugUtils.Assert(false, "Something fell through the cracks ", value);

            return false;
        }

        public void Query(Bounds range, List<T>   results)
        {
            if (!bounds.Intersects(range))
            {
                return;
            }

            {
                // objects is created with the node, so no null check is needed; a link node just
                // has an empty list.
                for (int i = 0, imax = objects.Count; i < imax; i++)
                {
                    T o = objects[i];

                    if (range.Contains(o.GetPosition()))
                    {
                        results.Add(o);
                    }
                }
            }

            if (HasChildren)
            {
                children[0].Query(range, results);
                children[1].Query(range, results);
                children[2].Query(range, results);
                children[3].Query(range, results);
                children[4].Query(range, results);
                children[5].Query(range, results);
                children[6].Query(range, results);
                children[7].Query(range, results);
            }
        }


        public void Foreach(System.Action<int, T>   func)
        {
            {
                for (int i = 0, imax = objects.Count; i < imax; i++)
                {
                    T o = objects[i];
                    func.Invoke(_id, o);
                }
            }

            if (HasChildren)
            {
                children[0].Foreach(func);
                children[1].Foreach(func);
                children[2].Foreach(func);
                children[3].Foreach(func);
                children[4].Foreach(func);
                children[5].Foreach(func);
                children[6].Foreach(func);
                children[7].Foreach(func);
            }
        }

        private void Subdivide()
        {
            // Each child is centred half an extent away from the parent centre on every axis, and
            // its size equals the parent's extents, i.e. half the parent's size. Example: centre
            // (0,0,0) with extents (4,4,4) gives child 0 centred at (2,2,2), spanning 0 to 4 on
            // each axis.
            Vector3 center  = bounds.center;
            Vector3 extents = bounds.extents;

            Vector3 childExtents    = extents * 0.5f;

            // Sign patterns for the eight corner octants; child i uses dirs[i].
            var dirs = new Vector3[]{
                new Vector3(1.0f, 1.0f, 1.0f),
                new Vector3(-1.0f, 1.0f, 1.0f),
                new Vector3(1.0f, 1.0f, -1.0f),
                new Vector3(-1.0f, 1.0f, -1.0f),
                new Vector3(1.0f, -1.0f, 1.0f),
                new Vector3(-1.0f, -1.0f, 1.0f),
                new Vector3(1.0f, -1.0f, -1.0f),
                new Vector3(-1.0f, -1.0f, -1.0f),
            };

            children    = new OctreeNode<T>[(int)OctreeNodeChild.OctreeNodeChild_Count];
            children[0] = new OctreeNode<T>(new Bounds(center + Vector3.Scale(dirs[0], childExtents), extents));
            children[1] = new OctreeNode<T>(new Bounds(center + Vector3.Scale(dirs[1], childExtents), extents));
            children[2] = new OctreeNode<T>(new Bounds(center + Vector3.Scale(dirs[2], childExtents), extents));
            children[3] = new OctreeNode<T>(new Bounds(center + Vector3.Scale(dirs[3], childExtents), extents));
            children[4] = new OctreeNode<T>(new Bounds(center + Vector3.Scale(dirs[4], childExtents), extents));
            children[5] = new OctreeNode<T>(new Bounds(center + Vector3.Scale(dirs[5], childExtents), extents));
            children[6] = new OctreeNode<T>(new Bounds(center + Vector3.Scale(dirs[6], childExtents), extents));
            children[7] = new OctreeNode<T>(new Bounds(center + Vector3.Scale(dirs[7], childExtents), extents));
        }

        private bool Add(T value)
        {
            if (objects.Count < QuadtreeNodeMaxCount)
            {
                objects.Add(value);
                return true;
            }

            return false;
        }


        private static int  OctreeNodeId    = 0;
        private     int     _id             = -1;

        public Bounds       bounds;
        public OctreeNode<T>[]  children;
        public List<T>      objects = new List<T>(OctreeNodeMaxCount);    // left values
        public OctreeNodeType type;   // is this node supporting objects, is it a link in the chain, or a leaf
    }


    public class Octree<T> where T : OctreeValue
    {
        /// <summary>
        /// Root node spanning the bounds given at construction.
        /// </summary>
        public     OctreeNode<T>    root;

        public Octree(Bounds maxBounds)
        {
            root    = new OctreeNode<T>(maxBounds);
        }

        public void Insert(T value)
        {
            root.Insert(value);
        }

        public void Query(Bounds range, ref List<T>   results)
        {
            if (results == null)
            {
                results = new List<T>();
            }
            else
            {
                results.Clear();
            }

            root.Query(range, results);
        }


        public void Foreach(System.Action<int, T>   func)
        {
            root.Foreach(func);
        }
    }

    public class MeshPartOctreeValue : OctreeValue
    {
        public MeshPartOctreeValue(MeshPart mp)
        {
            part        = mp;
        }

        public Vector3      GetPosition()
        {
            // Uses the source transform's world pivot.
            return part.position;
        }

        public MeshPart     part;
    }

    #endregion Octree

    /// <summary>
    /// Draws each node's rect as debug lines; Debug.DrawLine lasts one frame by default, so this
    /// has to be called every frame to stay visible.
    /// </summary>
    public static void DrawQuadTree<T>(Quadtree<T> tree) where T : QuadtreeValue
    {
        if (tree == null)
        {
            return;
        }

        DrawQuadTreeNode(tree.root, 0);
    }

    private static void DrawQuadTreeNode<T>(QuadtreeNode<T> node, int depth) where T : QuadtreeValue
    {
        Rect rect = node.rect;
        var col = Color.black;

        // Colour cycles with depth, e.g. depth 7 gives 7 % 6 = 1, green.
        switch (depth % 6)
        {
            case 0:
                col = Color.red;
                break;
            case 1:
                col = Color.green;
                break;
            case 2:
                col = Color.blue;
                break;
            case 3:
                col = Color.cyan;
                break;
            case 4:
                col = Color.magenta;
                break;
            case 5:
                col = Color.yellow;
                break;
        }

        // Rect x maps to world X and rect y to world Z; depth is used as height, so deeper levels
        // are drawn above their parents.
        Vector3 ld = new Vector3(rect.xMin, depth, rect.yMin );
        Vector3 rd = new Vector3(rect.xMin, depth, rect.yMax );
        Vector3 rr = new Vector3(rect.xMax, depth, rect.yMax );
        Vector3 ll = new Vector3(rect.xMax, depth, rect.yMin );

        Debug.DrawLine(ld, rd, col);
        Debug.DrawLine(rd, rr, col);
        Debug.DrawLine(rr, ll, col);
        Debug.DrawLine(ll, ld, col);

        // Recursion stops at nodes that never subdivided.
        if (node.children == null)
        {
            return;
        }

        for (int i = 0, imax = node.children.Length; i < imax; i++)
        {
            var child   = node.children[i];
            DrawQuadTreeNode(child, depth + 1);
        }
    }
}
