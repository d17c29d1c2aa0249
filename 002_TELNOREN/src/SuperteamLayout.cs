/*
 * Picks the position layout for a four-slot team. It encodes each slot's character size into a
 * hash and matches it against the LayoutHash of the candidate layouts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SuperteamLayout : MonoBehaviour
{
    public SuperteamLayoutPositions[] layouts;

    public int DetermineLayoutHash(SuperteamInstance superteam, List<CharacterInstance> ownedCharacters)
    {
        // Each slot takes four bits, slot i at bit 4i. Size 2 stores 2; any other size or an empty
        // slot stores 1. Example: sizes [1, 2, empty, 1] give 0x1121 = 4385.
        int layoutHash = 0;
        for (int i = 0, ic = 4; i < ic; i++)
        {
            CharacterInstance character = superteam.GetCharacter(ownedCharacters, i);
            if (character == null)
            {
                // An empty slot is encoded the same as a size-1 character.
                layoutHash |= 1 << (i * 4);
            }
            else
            {
                int slotSize = character.ViewEntry.CharacterSize;
                if (slotSize == 2)
                {
                    layoutHash |= 2 << (i * 4);
                }
                else
                {
                    layoutHash |= 1 << (i * 4);
                }
            }
        }
        return layoutHash;
    }

    public SuperteamLayoutPositions FindLayout(int layoutHash)
    {
        SuperteamLayoutPositions layout = null;
        if (this.layouts != null && this.layouts.Length > 0)
        {
            // The first layout in array order with a matching hash is returned. The result is null
            // if none matches or the array is empty.
            layout = Array.Find(this.layouts, (SuperteamLayoutPositions x) => x.LayoutHash == layoutHash);
        }
        return layout;
    }

    public SuperteamLayoutPositions GetLayoutForSuperteam(SuperteamInstance superteam, List<CharacterInstance> ownedCharacters)
    {
        int layoutHash = this.DetermineLayoutHash(superteam, ownedCharacters);
        SuperteamLayoutPositions positions = this.FindLayout(layoutHash);
        // A failed assert still returns null to the caller.
        DebugUtils.Assert(positions != null, "Unable to find layout for Superteam ", superteam.Name);
        return positions;
    }

    public SuperteamLayoutPositions GetDefaultLayout()
    {
        // 1 + 16 + 256 + 4096 = 0x1111, the hash for every slot holding 1.
        int layoutHash = 0;
        layoutHash++;
        layoutHash += 16;
        layoutHash += 256;
        layoutHash += 4096;
        return this.FindLayout(layoutHash);
    }
}
