/*
 * Marks an object for outlining. Awake collects the object's mesh and skinned mesh renderers,
 * skipping those tagged "DontOutline", and records each renderer's layer. While the object is
 * enabled and on screen, it registers with OutlineSlotManager, which reads Renderers and
 * outlineColor every frame. The slot unregisters when disabled or no longer visible.
 */
using System.Collections.Generic;
using UnityEngine;


public class OutlineSlot : MonoBehaviour
{
    public Color outlineColor = Color.white;

    private Renderer[] _renderers;

    private int[] _layers;

    public Renderer[] Renderers { get { return _renderers; } }

    public int[] Layers { get { return _layers; } }

    public Color OutlineColor { get { return outlineColor; } }

    /// <summary>
    /// Appends to o only the elements of l that pass p, keeping their order.
    /// </summary>
    private void AddRange(List<Renderer> o, Renderer[] l, System.Predicate<Renderer> p)
    {
        for (int i = 0; i < l.Length; ++i)
        {
            if (p(l[i]))
            {
                o.Add(l[i]);
            }
        }
    }
    void Awake()
    {
        var renderersCollection = new List<Renderer>();
        System.Predicate<Renderer> predicate = (renderer) => { return renderer.gameObject.tag != "DontOutline"; };

        AddRange(renderersCollection, gameObject.GetComponentsInChildren<MeshRenderer>(), predicate);
        AddRange(renderersCollection, gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(), predicate);

        // The renderer list is fixed at Awake, so children added later are not outlined.
        _renderers = renderersCollection.ToArray();

        // Layers are captured once, index-aligned with Renderers.
        _layers = new int[_renderers.Length];
        for (int i = 0; i < _renderers.Length; ++i)
        {
            _layers[i] = _renderers[i].gameObject.layer;
        }
    }

    protected void OnEnable()
    {
        if (OutlineSlotManager.Instance != null)
        {
            OutlineSlotManager.Instance.AddOutlineSlot(this);
        }
    }

    protected void OnDisable()
    {
        if (OutlineSlotManager.Instance != null)
        {
            OutlineSlotManager.Instance.RemoveOutlineSlot(this);
        }
    }

    protected void OnBecameVisible()
    {
        // A disabled slot that comes into view is not re-added. Since AddOutlineSlot ignores
        // duplicates, being both enabled and visible still registers the slot only once.
        if (OutlineSlotManager.Instance != null && isActiveAndEnabled)
        {
            OutlineSlotManager.Instance.AddOutlineSlot(this);
        }
    }

    protected void OnBecameInvisible()
    {
        if (OutlineSlotManager.Instance != null)
        {
            OutlineSlotManager.Instance.RemoveOutlineSlot(this);
        }
    }
}
