/*
 * Marks one slot in a team layout: a spawn node and the character size it holds, which
 * SuperteamLayoutPositions packs into its layout hash.
 */
using UnityEngine;

public class SuperteamLayoutPosition : MonoBehaviour
{
    public AmbientSpawnNode position;

    public SuperteamLayoutCharacterSize characterSize = SuperteamLayoutCharacterSize.Small;

    protected void OnDrawGizmosSelected()
    {
        this.DrawLayoutGizmo(true);
    }

    public void DrawLayoutGizmo(bool active)
    {
    }
}
