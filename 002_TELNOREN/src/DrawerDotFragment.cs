/*
 * Swaps one page-indicator dot between its filled and empty textures.
 */
using UnityEngine;

public class DrawerDotFragment : MonoBehaviour
{
    public UITexture    texture;
    public Texture2D    fillTexture;
    public Texture2D    emptyTexture;

    public void ChangeFill(bool filled)
    {
        if(filled)
            texture.mainTexture = fillTexture;
        else
            texture.mainTexture = emptyTexture;
    }
}
