/*
 * Shows a tutorial message on a chosen UI layer, placing its artwork at a top, bottom or centre
 * anchor and optionally showing a portrait. Show asks the UI manager to replace the layer's
 * content with this element, passing the message as the parameter that OnEnter writes into the
 * label. While entered, it listens for the CloseImportantFTUEPopup event and, on receiving it,
 * removes itself from the layer it was shown on.
 */
using UnityEngine;

public class ImportantFTUEUIController : UIElement, IEventListener
{
    public UILabel message;

    public Transform TextureTransform;
    public Transform TopAnchor;
    public Transform BottomAnchor;
    public Transform CenterAnchor;

    private UILayerEnums _layer = UILayerEnums.ConfirmationLayer;

    private static readonly string UIKey = "importantftuepopup";
    public static string CloseImportantFTUEPopup = "CloseImportantFTUEPopup";

    public static ImportantFTUEUIController Show(string message, UIWidget.Pivot anchor = UIWidget.Pivot.Center, 
        UILayerEnums layer = UILayerEnums.ConfirmationLayer, bool showPortrait = false)
    {
        var uiCtrlGo = RalveRen.Instance.GetUIManager().ReplaceLayer((int)layer, UIKey, message);
        ImportantFTUEUIController ctrl = uiCtrlGo.GetComponent<ImportantFTUEUIController>();
        ctrl._layer = layer;

        // Each top pivot goes to TopAnchor and each bottom pivot to BottomAnchor; the rest,
        // including Left, Right and Center, go to CenterAnchor. localPosition is then zeroed so
        // the artwork sits on the new anchor.
        switch (anchor)
        {
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.Top:
            case UIWidget.Pivot.TopRight:
                ctrl.TextureTransform.SetParent(ctrl.TopAnchor);
                break;
            case UIWidget.Pivot.BottomLeft:
            case UIWidget.Pivot.Bottom:
            case UIWidget.Pivot.BottomRight:
                ctrl.TextureTransform.SetParent(ctrl.BottomAnchor);
                break;
            default:
                ctrl.TextureTransform.SetParent(ctrl.CenterAnchor);
                break;
        }
        ctrl.TextureTransform.localPosition = Vector3.zero;
        ctrl.CenterAnchor.GetComponentInChildren<UITexture>().gameObject.SetActive(showPortrait);
        
        return ctrl;
    }

    public void Hide()
    {
        // Removes the element from the layer recorded by Show, then resets the field to the
        // default layer.
        RalveRen.Instance.GetUIManager().RemoveFromLayer((int)_layer, this.gameObject);
        _layer = UILayerEnums.ConfirmationLayer;
    }

    protected override void OnEnter(int direction, object param)
    {
        message.text = (string)param;
        if (RalveRen.Instance != null)
        {
            RalveRen.Instance.GetEventManager().AddListener(this, CloseImportantFTUEPopup);
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        if(evt.GetName() == CloseImportantFTUEPopup)
        {
            Hide();
            return true;
        }
        return false;
    }

    protected override void OnExit(int direction)
    {
        if (RalveRen.Instance != null)
        {
            RalveRen.Instance.GetEventManager().DetachListener(this, CloseImportantFTUEPopup);
        }
    }
}
