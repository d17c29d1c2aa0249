/*
 * On Start, sets this object's renderer material to the configured render queue; it does nothing
 * without a Renderer.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceRenderQueue : MonoBehaviour
{
    public int renderQueue;
    
    protected void Start()
    {
        var renderer = GetComponent<Renderer>();

        if (renderer != null)
        {
            renderer.material.renderQueue = renderQueue;

        }
    }
}
