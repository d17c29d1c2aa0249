/*
 * Shows the popup that describes a hero's legendary form. ShowPopup builds a LegendaryHeroData
 * with the description and ascended portrait from the rank-up controller, then queues it under
 * UIKey. Setup receives the data, fills the texts, fades in the portrait and sets the stars.
 * Teardown runs the caller's callback, so the callback fires when the popup closes.
 */
using UnityEngine;
using System;

/// <summary>
/// Legendary hero hub.
/// </summary>
public class LegendaryHeroHUB : PopupBehaviour
{
    public UILabel heroName;
    public UILabel description;
    public SmartUITexture characterPortrait;
    public RankUpStarHUB[] stars;

    private LegendaryHeroData _data;
    private HeroRankUpController _controller;
    private string _characterProtoID;

    private static readonly string UIKey = "hero.profileV2.rankup.legend.description";

    public static void ShowPopup(string characterProtoID, System.Action callback)
    {
        HeroRankUpController rankUpController = RalveRen.Instance.GetHeroRankUpController();
        HeroLibraryUIController heroLibraryController  = RalveRen.Instance.GetHeroLibraryUIController();

        LegendaryHeroData data = new LegendaryHeroData(characterProtoID, callback);
        string legendDescription = rankUpController.GetLegendaryDescription(characterProtoID, heroLibraryController.CurrentProfileInspecting);
        data.AddData(legendDescription, rankUpController.GetAscendedCharacterPortrait(characterProtoID));   
        // The data object is what Setup later receives as its IPopupData.
        RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, data, (int)UILayerEnums.DefaultPopupLayer, 0, null, false, null, false);
    }

    protected override void Setup(IPopupData data, bool permanent)
    {
        base.Setup(data, permanent);
        _data = data as LegendaryHeroData;
        // Wrong or null data only logs an error. No fields are filled, and Teardown skips the
        // callback because _data stays null.
        if (_data != null)
        {
            SetData();
        }
        else
        {
            Debug.LogError("Invalid data type " + ((data == null) ? "<null>" : data.GetType().ToString()) + " passed to " + GetType().Name);
        }
    }

    protected override void Teardown()
    {
        // The callback runs before the base teardown.
        if( _data != null && _data.CallBackOnClose != null )
        {
            _data.CallBackOnClose();
        }
        base.Teardown();
        _controller = null;
    }

    void SetData()
    {
        _controller = RalveRen.Instance.GetHeroRankUpController();
        // With no controller, the popup stays unfilled.
        if (_controller == null)
        {
            return;
        }

        //labels
        description.text = _data.legendDescription;
        characterPortrait.textureName = _data.legendaryPortrait;
        // Fades the portrait to full alpha over 0.1 seconds.
        TweenAlpha.Begin(characterPortrait.gameObject, 0.1f, 1f);

        heroName.text = _controller.GetHeroName(_data.CharacterProtoID, RalveRen.Instance.GetHeroLibraryUIController().CurrentProfileInspecting);

        // Stars
        for (int i = 1; i < stars.Length; i++)
        {
            if (i < _controller.GetCurrentDisplayRank(_data.CharacterProtoID, RalveRen.Instance.GetHeroLibraryUIController().CurrentProfileInspecting))
            {
                stars[i].startOn.gameObject.SetActive(true);
                stars[i].startOff.gameObject.SetActive(false);
            }
            else
            {
                stars[i].startOn.gameObject.SetActive(false);
                stars[i].startOff.gameObject.SetActive(true);
            }
        }
    }

}
