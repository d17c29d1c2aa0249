/*
 * Shows a character's rank on its renderers. It turns on every renderer whose name contains
 * "rankMask". For meshes listed in the inspector, it swaps in the material whose name has
 * "rankMask" followed by "_<rank>". Awake builds the mesh-to-materials lookup that SetupRank
 * reads, so SetupRank must run after Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterRank : MonoBehaviour
{
    [System.Serializable]
    public sealed class RankMaterial
    {
        public string mesh;

        public Material[] rankMaterials;
    }

    public RankMaterial[] rankMaterials;

    private static readonly string RankMask;

    private Dictionary<string, Material[]> _meshRankMaterials;

    static CharacterRank()
    {
        CharacterRank.RankMask = "rankMask";
    }

    private void Awake()
    {
        this._meshRankMaterials = new Dictionary<string, Material[]>();
        if (this.rankMaterials != null)
        {
            for (int i = 0; i < this.rankMaterials.Length; i++)
            {
                RankMaterial rankMat = this.rankMaterials[i];
                // Dictionary.Add throws on a repeated or null mesh name.
                this._meshRankMaterials.Add(rankMat.mesh, rankMat.rankMaterials);
            }
        }
    }

    public void SetupCharacterRank(CharacterInstance characterInstance)
    {
        int characterXP = characterInstance.Rank;
        // The stored value is one lower than the rank used for materials, so a stored 0 picks the
        // "_1" materials.
        this.SetupRank(characterXP + 1);
    }

    public void SetupRank(int rank)
    {
        // Example: rank 3 gives "_3", which is searched for after the mask text in material names.
        string rankNum = "_" + rank.ToString();
        Renderer[] renderers = base.transform.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            string name = renderer.name;
            int index = name.IndexOf(CharacterRank.RankMask, StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                // Masked renderers are only turned on here and never turned off.
                renderer.enabled = true;
            }
            Material[] materials;
            // The key is the renderer's exact object name.
            if (this._meshRankMaterials.TryGetValue(name, out materials))
            {
                for (int j = 0; j < materials.Length; j++)
                {
                    Material material = materials[j];
                    string materialName = material.name;
                    index = materialName.IndexOf(CharacterRank.RankMask, StringComparison.OrdinalIgnoreCase);
                    // The first material with the mask and the rank suffix after it wins;
                    // renderers with no match keep their current material.
                    if (index >= 0 && materialName.IndexOf(rankNum, index + CharacterRank.RankMask.Length) > -1)
                    {
                        renderer.material = material;
                        break;
                    }
                }
            }
        }
    }
}
