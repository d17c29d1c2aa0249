using System.Collections.Generic;
using UnityEngine;

public class HeroStatsVH : UIElement
{
    [SerializeField]
    private UILabel heroNameLabel;
    [SerializeField]
    private UILabel heroPowerLevel;
    [SerializeField]
    private RankUpStarHUB[] stars;
    [SerializeField]
    private UILabel nameValueHeaderLabel;
    [SerializeField]
    private UILabel descriptionHeaderLabel;
    [SerializeField]
    private UIScrollView statScroll;
    [SerializeField]
    private UIGrid statTable;
    [SerializeField]
    private HeroStatsDescVH statDescTemplate;

    private HeroStatsUC uiController;
    private HeroRankUpController _rankupController;
    private HeroLibraryUIController _heroLibraryController;
    private string _characterProtoID;

    /// <summary>
    /// Names this screen in both the show URL and the go-back URL.
    /// </summary>
    public static readonly string UIKey = "hero.profileV2.stats";

    public static void Show(string characterProtoId)
    {
        // The characterProtoID query parameter is read back under that same name in OnEnter.
        RalveRen.Instance.GetURLHandler().HandleURL(string.Format ("ui://show?uikey={0}&uirollback=safe&uiflags=Overlay&uilayer={1}&characterProtoID={2}", UIKey, UILayerEnums.DefaultPopoverLayer, characterProtoId));
    }
    protected override void OnEnter(int direction, object param)
    {
        var info = param as Json.Value;
        DebugUtils.Assert(info != null, "JSON value must be passed to hero stats.");
        // The key must match the query parameter written by Show.
        _characterProtoID = info["characterProtoID"].AsString;

        Setup();
    }

    protected override void OnExit(int direction)
    {
        Teardown();
    }

    /// <summary>
    /// All three controllers must be set before UpdateView, which reads each of them.
    /// </summary>
    public void Setup()
    {
        uiController = RalveRen.Instance.GetHeroStatsController();
        _rankupController = RalveRen.Instance.GetHeroRankUpController();
        _heroLibraryController = RalveRen.Instance.GetHeroLibraryUIController();
        UpdateView();
    }

    public void Teardown()
    {
        // Only the stats controller reference is cleared; the rank-up and library controllers stay
        // set.
        uiController = null;
        RalveRen.Instance.GetUIManager().RemoveFromLayer((int)UILayerEnums.DefaultPopoverLayer, gameObject);
    }

    private void UpdateView()
    {
        // With loc null, the header labels keep their existing text and values are shown
        // untranslated.
        LocalizationManager loc = null;

        if( RalveRen.Instance != null )
        {
            loc = RalveRen.Instance.GetLocalizationManager();
        }
        heroNameLabel.text = uiController.GetHeroName(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);

        if( loc == null )
        {
            // Unlocalized power uses a plain "PWR: " prefix with no number formatting.
            heroPowerLevel.text = "PWR: " + uiController.GetHeroPower(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
        }
        else
        {
            heroNameLabel.text = loc.T(heroNameLabel.text);
            // The name header goes through Helpers.GetLocalizationColor instead of loc.T.
            nameValueHeaderLabel.text = Helpers.GetLocalizationColor("tf_herostats_name_header", loc);
            descriptionHeaderLabel.text = loc.T("tf_herostats_description_header");
            heroPowerLevel.text = loc.T("tf_herostats_power", "amount", uiController.GetHeroPower(_characterProtoID, _heroLibraryController.CurrentProfileInspecting).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
        }
        int currentRank = _rankupController.GetCurrentDisplayRank(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
        bool isAnAscended = _rankupController.IsALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);

        // Stars fill up to the display rank, so rank 3 with five stars shows three on and two off.
        // For an ascended hero every star's on-sprite is swapped, including stars that end up
        // hidden.
        for (int i = 0; i < stars.Length; ++i)
        {
            if (isAnAscended)
            {
                stars[i].startOn.spriteName = "stars_heroprofile_001";
            }
            stars[i].startOn.gameObject.SetActive(i < currentRank);
            stars[i].startOff.gameObject.SetActive(i >= currentRank);
        }

        List<StatPrototype> statProtos = uiController.GetStatPrototypes();
        // The loop index goes to each row so that background sprites alternate.
        for (int i = 0; i < statProtos.Count; ++i)
        {
            SetupStatDesc(statProtos[i], i, loc, _characterProtoID);
        }

        // Repositions once straight away rather than waiting for the rows to report a size change.
        OnStatDescDimensionUpdate();
    }

    private void SetupStatDesc(StatPrototype statProto, int index, LocalizationManager loc, string characterProtoId)
    {
        // The clone is set up first, then parented without keeping its world position, and
        // activated last.
        GameObject go = Instantiate(statDescTemplate.gameObject);

        go.GetComponent<HeroStatsDescVH>().Setup(statProto, uiController, _heroLibraryController.CurrentProfileInspecting, index, loc ,OnStatDescDimensionUpdate, _characterProtoID);
        go.transform.SetParent(statTable.transform, false);
        go.gameObject.SetActive(true);
    }

    private void OnStatDescDimensionUpdate()
    {
        statTable.Reposition();
        statScroll.ResetPosition();
    }
    public override void OnBack()
    {
        // Goes back one screen past this key with destructive rollback.
        RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive", UIKey));
    }
    /// <summary>
    /// Same path as Back.
    /// </summary>
    public void OnClose()
    {
        OnBack();
    }
}
