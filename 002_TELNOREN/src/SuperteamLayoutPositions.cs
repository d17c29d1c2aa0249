/*
 * Holds the four slot positions and the camera transform for one team layout. It exposes a lazily
 * computed hash of the slot sizes, which SuperteamLayout matches against team hashes.
 */
using System;
using UnityEngine;

public class SuperteamLayoutPositions : MonoBehaviour
{
    public SuperteamLayoutPosition position1;
    public SuperteamLayoutPosition position2;
    public SuperteamLayoutPosition position3;
    public SuperteamLayoutPosition position4;

    public Transform cameraPosition;

    [NonSerialized]
    private int _layoutHash = -1;

    public int LayoutHash
    {
        get
        {
            if (this._layoutHash == -1)
            {
                this._layoutHash = this.GenereateLayoutHash();
            }
            return this._layoutHash;
        }
    }

    public int NumPositions
    {
        get
        {
            return 4;
        }
    }

    public int GenereateLayoutHash()
    {
        int layoutHash = 0;
        // Slot n's size goes into bits 4n to 4n+3, and a missing position leaves 0. A size must
        // fit in four bits to stay within its own slot.
        layoutHash |= (this.position1 == null ? 0 : (byte)(this.position1.characterSize));
        layoutHash |= (this.position2 == null ? 0 : (byte)(this.position2.characterSize) << 4);
        layoutHash |= (this.position3 == null ? 0 : (byte)(this.position3.characterSize) << 8);
        layoutHash |= (this.position4 == null ? 0 : (byte)(this.position4.characterSize) << 12);
        return layoutHash;
    }

    public SuperteamLayoutPosition GetPosition(int index)
    {
        // An out-of-range index fails the assert and then returns null.
        DebugUtils.Assert(index >= 0 && index < NumPositions, "Index out of range");

        switch(index)
        {
            case 0: return this.position1;
            case 1: return this.position2;
            case 2: return this.position3;
            case 3: return this.position4;
        }

        return null;
    }
}
