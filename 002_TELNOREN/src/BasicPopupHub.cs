/*
 * Fills a basic popup from BasicPopupData. It sets the title, body and button texts, shifts its
 * local z by displaceZ, and re-lays out the optional grid and scroll view. Button visibility is
 * set even when the data is missing or of another type. The action button forwards clicks to the
 * data's callback with this popup.
 */
using UnityEngine;

[SelectionBase]
public class BasicPopupHub : PopupBehaviour
{
    public static readonly string UIKey = "popup.ui.basic";

    [SerializeField] private UILabel title;
    [SerializeField] private UILabel content;
	[SerializeField] private GameObject buttonRoot;
    [SerializeField] private UILabel buttonLabel;
    [SerializeField] private GameObject closeButton;
	[SerializeField] private GameObject xButton;
	[SerializeField] private UIScrollView scrollview;
	[SerializeField] private UIGrid grid;
    
    private BasicPopupData data;

    protected override void Setup(IPopupData _data, bool permanent)
    {
        base.Setup(_data, permanent);

        // Data of the wrong type becomes null here. The error is logged, and the button toggles
        // below still run with null data.
        var data = _data as BasicPopupData;
		this.data = data;
		
        if (data != null)
        {	
			title.text = data.title ?? string.Empty;
            content.text = data.content ?? string.Empty;
			
			//Move over
			transform.localPosition += new Vector3(0f, 0f, data.displaceZ);
			
			//Update grid in case text changed
			if (grid != null)
			{
				grid.Reposition();
			}
			
			if (scrollview != null)
			{
				// The first reset happens after the new text is set, so shouldMoveVertically is
				// read for the current content. The second reset applies the pivot chosen from it.
				scrollview.ResetPosition();
				
				//set the pivot to top if we have a scroll view, otherwise leave it as center so it's in the middle
				if (scrollview.shouldMoveVertically)
				{
					scrollview.contentPivot = UIWidget.Pivot.Top;
				}
				else
				{
					scrollview.contentPivot = UIWidget.Pivot.Center;
				}
				
				scrollview.ResetPosition();
			}
			
            buttonLabel.text = data.buttonLabel ?? string.Empty;
        }
        else
        {
            LoggingManager.LogError("Invalid data type " + (_data == null ? "<null>" : _data.GetType().ToString()) + " passed to " + this.GetType().Name);
        }

        // With null data the action button is hidden and the close and X buttons are shown. The
        // action button appears only when a callback exists.
        buttonRoot.SetActive(data != null && data.onClickButton != null);
        closeButton.SetActive(data == null || !data.hideCloseButton);
        
		if (xButton != null)
			xButton.SetActive(data == null || data.showXButton);
    }

    public void OnClickButton()
    {
        if (data != null && data.onClickButton != null)
        {
            data.onClickButton(this);
        }
    }
    
    protected override void OnEnterWithLayer(int direction, object param, int layerIndex)
    {
        base.OnEnterWithLayer(direction, param, layerIndex);
        if (RalveRen.Instance != null && RalveRen.Instance.GetUISoundManager() != null)
        {
            RalveRen.Instance.GetUISoundManager().PlaySound("PopUp");
        }
    }
}
