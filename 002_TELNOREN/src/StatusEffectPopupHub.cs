/*
 * Shows a popup that lists the status effects on one combatant. ShowPopup wraps the combatant in a
 * data object and queues it with the popup manager under a fixed UI key. The popup framework then
 * calls Setup, which checks the data type and hands off to SetData. SetData fills in the hero's
 * name, subname and portrait, adds one row to the grid for each visible effect, and shows the
 * empty label when no row was added. Teardown drops the controller reference.
 */
using System.Linq;
using UnityEngine;

public class StatusEffectPopupHub : PopupBehaviour
{
    public UILabel heroName;
    public UILabel heroSubName;
    public UIWidget heroPicture;
    public UIGrid Grid;
    public UIScrollView ScrollView;
    public GameObject StatusEffectGob;
    public UILabel NoStatusEffect;
    
    private StatusEffectPopupHubData _data;
    private HeroRankUpController _controller;

    private static readonly string UIKey = "hero.battlehud.statuseffect";

    /// <summary>
    /// Show the popup
    /// </summary>
    /// <param name="combatant"></param>
    /// <returns></returns>
    public static string ShowPopup(CombatantInstance combatant)
    {
        var data = new StatusEffectPopupHubData(combatant);
        // The key returned by the popup manager is passed back to the caller unchanged.
        var key = RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, data,
            143);
        return key;
    }

    /// <summary>
    /// Setup the popup with the passed in data object
    /// </summary>
    protected override void Setup(IPopupData data, bool permanent)
    {
        base.Setup(data, permanent);

        // The `as` cast gives null both for a null argument and for a data object of another type,
        // so both cases end up in the error branch.
        _data = data as StatusEffectPopupHubData;
        if (_data != null)
        {
            SetData();
        }
        else
        {
            Debug.LogError(
                "Invalid data type " + (data == null ? "<null>" : data.GetType().ToString()) +
                " passed to " + GetType().Name);
        }
    }

    /// <summary>
    /// Teardown this popup when it is removed
    /// </summary>
    protected override void Teardown()
    {
        base.Teardown();
        _controller = null;
    }

    /// <summary>
    /// Setup the UI from the data.
    /// </summary>
    private void SetData()
    {
        _controller = RalveRen.Instance.GetHeroRankUpController();

        // Without a hero rank-up controller, SetData returns before any label, portrait or row is
        // filled.
        if (_controller == null)
        {
            return;
        }
        
        var localizationManager = RalveRen.Instance.GetLocalizationManager();
        heroName.text = localizationManager.T(_data.Combatant.Name);
        heroSubName.text = localizationManager.T(_data.Combatant.SubName);

        Helpers.AddCharacterUItoComponent(null, RalveRen.Instance.GetProtoDB(), heroPicture, _data.Combatant.ProtoId,
            _data.Combatant.Rank);
        var effectList = _data.Combatant.GetStatusEffectList();
        var noStatusEffect = true;
        // Walks the effect list from the last entry to the first, so rows are created in reverse
        // list order.
        for (var i = effectList.Count - 1; i >= 0; i--)
        {
            var statusEffect = effectList[i];
            // Hidden and passive effects get no row. For example, three effects with one passive
            // among them produce two rows.
            if (!statusEffect.ShouldDisplayStatusEffectIcon() || statusEffect.IsPassive())
                continue;

            noStatusEffect = false;
            var go = Instantiate(StatusEffectGob);
            go.transform.SetParent(Grid.transform);
            // SetParent keeps the world transform by default and rescales the object to do so, so
            // the local scale is reset to one after reparenting.
            go.transform.localScale = Vector3.one;
            
            var table = go.GetComponentInChildren<UITable>();
            FrameworkUIHelpers.SetText(table.gameObject, "00_SEName", localizationManager.T(statusEffect.GetName()));
            FrameworkUIHelpers.SetSprite(go, "Icon", statusEffect.GetIcon());
            FrameworkUIHelpers.SetText(table.gameObject, "01_SEDesc", localizationManager.T(statusEffect.GetDescription()));
            // The lifecycle type string is compared with OwnerLifecycle's type name. Those effects
            // show the infinity text, and all others show their tick count.
            if (statusEffect.GetLifecycleType() == typeof(OwnerLifecycle).ToString())
                FrameworkUIHelpers.SetText(table.gameObject, "02_Turn", localizationManager.T("tf_battle_turn_infinity"));
            else
                FrameworkUIHelpers.SetText(table.gameObject, "02_Turn", localizationManager.T("tf_battle_turn", "turn", statusEffect.GetLifecycleTicks().ToString()));
            go.SetActive(true);
        }
        
        // The empty label is visible only when the loop created no row.
        NoStatusEffect.gameObject.SetActive(noStatusEffect);
        
        //Done adding the effects, reposition the table, reset the scroll pos
        Grid.Reposition();
        // The scroll view is reset after the grid is repositioned, so it measures the new rows.
        ScrollView.ResetPosition();
    }
}
