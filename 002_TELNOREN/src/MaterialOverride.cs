/*
 * Holds rules that retarget the materials on a model's mesh and skinned mesh renderers, and
 * applies them through ApplyOverrides. Each rule picks a name test by its search mode. For every
 * renderer material whose name passes, it either copies the override's shader and chosen
 * properties onto the renderer's own material instance (Combine) or puts the override material in
 * that slot (Replace). Each resulting material is registered with the MaterialOverrideLink, which
 * destroys the registered materials when it is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialOverride : MonoBehaviour
{
    [SerializeField]
    public List<MaterialOverrideOptions> overrides;

    [Serializable]
    public enum MaterialOverrideSearch
    {
        Exact,
        Contains,
        StartsWith,
        EndsWith,
        Always,
    }

    [Serializable]
    public enum MaterialOverrideFunction
    {
        Combine,
        Replace
    }
    
    /// <summary>
    /// String tags compared with MaterialOverridePropertyElement.type; any other value causes the
    /// property to be skipped during Combine.
    /// </summary>
    public static class MaterialOverridePropertyType
    {
        public const string Float = "Float";
        public const string Vector4 = "Vector4";
        public const string Color = "Color";
        public const string Texture = "Texture";
        public const string Int = "Int";
    }

    [Serializable]
    public class MaterialOverridePropertyElement
    {
        public string propertyId;
        public string type;
        /// <summary>
        /// When false, the property is copied only if the renderer's material does not already have
        /// it.
        /// </summary>
        public bool overrideProperty;
    }

    [Serializable]
    public class MaterialOverrideOptions
    {
        public MaterialOverrideSearch overrideSearch;
        public MaterialOverrideFunction overrideFunction;
        public Material overrideMaterial;
        /// <summary>
        /// Name passed to the search test; the Always mode ignores it.
        /// </summary>
        public string overrideMaterialName = System.String.Empty;

        [SerializeField]
        public List<MaterialOverridePropertyElement> overrideProperties = new List<MaterialOverridePropertyElement>();
    }

    private delegate bool MaterialNameTest(Material m, string n);

    /// <summary>
    /// Indexed by the integer value of MaterialOverrideSearch, so the array order must match the
    /// enum's member order. Exact and Contains compare lowercased names, while StartsWith and
    /// EndsWith ignore case using the current culture.
    /// </summary>
    private static MaterialNameTest[] _funcs =
    {
        (mat, name) => mat.name.ToLower().CompareTo(name.ToLower()) == 0,
        (mat, name) => mat.name.ToLower().Contains(name.ToLower()),
        (mat, name) => mat.name.StartsWith(name, true, System.Globalization.CultureInfo.CurrentCulture),
        (mat, name) => mat.name.EndsWith(name, true, System.Globalization.CultureInfo.CurrentCulture),
        (mat, name) => true
    };

    /// <summary>
    /// Mesh renderers are processed before skinned ones; nothing happens when the link or the rule
    /// list is null.
    /// </summary>
    public static void ApplyOverrides(MaterialOverrideLink link, MaterialOverride materialOverride)
    {
        // Get overrides and return if null.
        var options = materialOverride.overrides;

        if (options != null && link != null)
        {
            var meshRenderers = link.GetComponentsInChildren<MeshRenderer>();
            ApplyOverrideToRenderers(options, link, meshRenderers, _funcs);
            var skinRenderers = link.GetComponentsInChildren<SkinnedMeshRenderer>();
            ApplyOverrideToRenderers(options, link, skinRenderers, _funcs);
        }
    }

    private static void ApplyOverrideToRenderers(List<MaterialOverrideOptions> overrides, MaterialOverrideLink link, Renderer[] allRenderers, MaterialNameTest[] funcs)
    {
        for (int i = 0, l = allRenderers.Length; i < l; i ++)
        {
            Renderer renderer = allRenderers[i];
            // Read once per renderer before any rule changes it, so every rule's name test runs
            // against the materials the renderer had on entry.
            Material[] containedMaterials = renderer.sharedMaterials;
            
            for (int j = 0, k = overrides.Count; j < k; j++)
            {
                MaterialOverrideOptions options = overrides[j];
                MaterialNameTest test = funcs[(int)options.overrideSearch];
                Material overrideMat = options.overrideMaterial;

                for (int x = 0, y = containedMaterials.Length; x < y; x++)
                {
                    Material mat = containedMaterials[x];

                    if (mat == null)
                    {
                        continue;
                    }

                    if (!test(mat, options.overrideMaterialName))
                    {
                        continue;
                    }

                    // Get copy of materials from renderer.
                    Material[] rendMats = renderer.materials;

                    switch (options.overrideFunction)
                    {
                        case MaterialOverrideFunction.Combine:

                            // Edits the renderer's own instance at the same slot, not the shared
                            // material asset.
                            Material trueMat = rendMats[x];

                            if (overrideMat.shader != null)
                                trueMat.shader = overrideMat.shader;

                            if (options.overrideProperties != null)
                            {
                                for (int n = 0, m = options.overrideProperties.Count; n < m; n++)
                                {
                                    MaterialOverridePropertyElement p = options.overrideProperties[n];
                                    var propId = p.propertyId;

                                    // HasProperty on trueMat is checked after the shader swap
                                    // above, so it reflects the new shader. Example: with
                                    // overrideProperty false and trueMat already having the
                                    // property, it is skipped; if trueMat lacks it and overrideMat
                                    // has it, the value is copied.
                                    if ((p.overrideProperty || !trueMat.HasProperty(propId)) && overrideMat.HasProperty(propId))
                                    {
                                        switch (p.type)
                                        {
                                            case MaterialOverridePropertyType.Float:
                                                var f = overrideMat.GetFloat(propId);
                                                trueMat.SetFloat(propId, f);
                                                break;
                                            case MaterialOverridePropertyType.Vector4:
                                                var v = overrideMat.GetVector(propId);
                                                trueMat.SetVector(propId, v);
                                                break;
                                            case MaterialOverridePropertyType.Color:
                                                var c = overrideMat.GetColor(propId);
                                                trueMat.SetColor(propId, c);
                                                break;
                                            case MaterialOverridePropertyType.Texture:
                                                var t = overrideMat.GetTexture(propId);
                                                trueMat.SetTexture(propId, t);
                                                break;
                                            case MaterialOverridePropertyType.Int:
                                                var intValue = overrideMat.GetInt(propId);
                                                trueMat.SetInt(propId, intValue);
                                                break;
                                        }
                                    }
                                }
                            }
                            
                            break;
                        case MaterialOverrideFunction.Replace:
                            // The renderer's instance is destroyed, and the override material
                            // itself, not a copy, fills the slot.
                            Destroy(rendMats[x]);
                            rendMats[x] = options.overrideMaterial;
                            break;
                    }
                    
                    // Under Replace, the material registered here is the override material itself.
                    link.LinkNewMaterial(rendMats[x]);
                    renderer.materials = rendMats;
                }
            }
        }
    }
}
