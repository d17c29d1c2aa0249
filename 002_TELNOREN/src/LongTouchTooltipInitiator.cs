using UnityEngine;

/// <summary>
///  Determines when and tooltips to display after detecting long touches on the UI
/// </summary>
[RequireComponent(typeof(HoldButtonElement))]
public class LongTouchTooltipInitiator : MonoBehaviour
{
    public const string TooltipOpenedEventName = "TooltipOpened";
    public const string TooltipClosedEventName = "TooltipClosed";

    [SerializeField] private HoldButtonElement hold;
    [SerializeField] private UILayerEnums layer = UILayerEnums.TooltipLayer;

    private bool suppressHold;
    private TooltipHub currentTooltip;
    private RalveRen app;

    public delegate TooltipData TooltipDataDelegate();
    public delegate void TooltipUpdateDelegate(TooltipHub tooltipHub);

    public TooltipDataDelegate tooltipDataDelegate;
    public TooltipUpdateDelegate tooltipUpdateDelegate;

    private TooltipData GetTooltipData()
    {
        return tooltipDataDelegate == null ? null : tooltipDataDelegate();
    }

    private void Awake()
    {
        app = RalveRen.Instance;

        if (hold != null)
        {
            hold.RegisterHoldCallback(app.GetGlobalConfig().touchHoldTime, null, OnHold, OnRelease);
        }
    }

    public void InitiateNow()
    {
        TooltipData tooltipData = GetTooltipData();
        if (currentTooltip == null && tooltipData != null)
        {
            // With no prefab name, the default tooltip is used.
            if (string.IsNullOrEmpty(tooltipData.toolTipPrefabName) || tooltipData.toolTipPrefabName == TooltipHub.UIKey)
            {
                currentTooltip = app.GetUIManager().AppendToLayer((int)layer, TooltipHub.UIKey).GetComponent<TooltipHub>();
            }
            else if (tooltipData.toolTipPrefabName == HealthTooltipHub.UIKey)
            {
                currentTooltip = app.GetUIManager().AppendToLayer((int)layer, HealthTooltipHub.UIKey).GetComponent<HealthTooltipHub>();
            }
            if (currentTooltip == null)
            {
                return;
            }
            // The tooltip is placed at the last touch position in UI camera space.
            Vector3 point = UICamera.currentCamera.ScreenPointToRay(UICamera.lastEventPosition).origin;
            currentTooltip.Setup(point, tooltipData, OnCloseTooltip);
            // Listeners such as LoginBonusIcon move their particles behind
            // currentTooltip.MainWidget.
            app.GetEventManager().TriggerEvent(new ObjectEvent(TooltipOpenedEventName, currentTooltip));
        }
    }

    private void OnHold(object _param)
    {
        if (!suppressHold)
        {
            InitiateNow();
        }
        else
        {
            // A suppressed hold is used up once, so the next hold works normally.
            suppressHold = false;
            return;
        }
    }

    public void ForceCloseTooltip()
    {
        if (currentTooltip != null)
        {
            OnCloseTooltip();
        }
    }

    private void OnCloseTooltip()
    {
        // The close event fires before teardown, so listeners still get a live tooltip.
        app.GetEventManager().TriggerEvent(new ObjectEvent(TooltipClosedEventName, currentTooltip));
        currentTooltip.Teardown();
        app.GetUIManager().RemoveFromLayer((int)layer, currentTooltip.gameObject);
        currentTooltip = null;
    }

    private void OnRelease(object _param)
    {
        suppressHold = false;
        if (currentTooltip != null)
        {
            currentTooltip.Close();
        }
    }

    /// <summary>
    /// Closes the tooltip when this component is destroyed
    /// </summary>
    private void OnDestroy()
    {
        if (currentTooltip != null)
        {
            currentTooltip.Close();
        }
    }

    // A double tap may not register an OnRelease, so suppress the next hold when dragging out
    private void OnDragOut(GameObject _gameObject)
    {
        suppressHold = true;
    }

    /// <summary>
    /// Automatically attach a HoldButtonElement if one exists on this GameObject (otherwise clicking WILL be broken)
    /// </summary>
    private void Reset()
    {
        // Called by Unity when the component is added or reset in the editor.
        hold = GetComponent<HoldButtonElement>();
    }

    private void Update()
    {
        // If the client performs a live action (e.g. tease rage trigger, watch alerts creature rage increase, etc), tooltips can choose to update with that new data
        if (tooltipUpdateDelegate != null && currentTooltip != null)
        {
            tooltipUpdateDelegate(currentTooltip);
        }
    }
}
