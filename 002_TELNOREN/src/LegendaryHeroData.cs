/*
 * Carries what the legendary hero popup needs: the prototype ID and close callback, both fixed at
 * construction, plus a description and portrait name added later through AddData.
 */
using UnityEngine;
using System;

public sealed class LegendaryHeroData : IPopupData
{

    public string legendDescription;
    public string legendaryPortrait;

    private string _characterprotoID;
    private System.Action _callBack; // action to call when this popup closes

    public LegendaryHeroData(string characterProtoID, System.Action cb)
    {
        _characterprotoID = characterProtoID;
        _callBack = cb;
    }

    public string CharacterProtoID { get { return _characterprotoID; } }
    public System.Action CallBackOnClose { get { return _callBack; } }

    /// <summary>
    /// LegendaryHeroHUB.ShowPopup calls this before it queues the popup.
    /// </summary>
    public void AddData(string desc, string portrait)
    {
        legendDescription = desc;
        legendaryPortrait = portrait;
    }
}
