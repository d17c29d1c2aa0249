/*
 * Shows an alliance emblem's Symbol image on a SmartUITexture sized to match a given widget, built
 * either from emblem JSON or from existing emblem data.
 */
using Json;
using UnityEngine;

public class AllianceEmblemHub : MonoBehaviour 
{
    [SerializeField] SmartUITexture Icon;

    public void Setup(Json.Value emblemJson, UIWidget widget)
    {
        AllianceEmblemData data = new AllianceEmblemData(emblemJson);
        Setup(data, widget);        
    }

    public void Setup(AllianceEmblemData emblemData, UIWidget widget)
    {
        DebugUtils.Assert(emblemData != null, "AllianceEmblemHub: Trying to setup an Alliance emblem without data");

        Icon.textureName = emblemData.GetEmblemImage(AllianceEmblemIconType.Symbol);
        Icon.width = widget.width;
        Icon.height = widget.height;
    }

    /// <summary>
    /// Unlike Setup, this sets the name through SetTextureName and skips the null assert; both copy
    /// the widget's size.
    /// </summary>
    public void UpdateTexture(AllianceEmblemData emblemData, UIWidget widget)
    {
        Icon.SetTextureName(emblemData.GetEmblemImage(AllianceEmblemIconType.Symbol));
        Icon.width = widget.width;
        Icon.height = widget.height;
    }
}
