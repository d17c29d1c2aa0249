/*
 * Shows a general-purpose confirmation or error popup. GenericConfirmData is a read-only bundle of
 * title, description, button texts, callbacks and visibility flags. The static show methods queue
 * that bundle with the popup manager and return the manager's string result. ShowPopup uses the
 * confirmation key on a selectable layer with default importance 10. ShowErrorPopup uses the error
 * key on the forum confirmation layer with default importance 200. When the popup is set up, the
 * data is applied to labels and buttons. Ok, cancel and back each route to the stored callbacks.
 */
using System;
using UnityEngine;

public sealed class GenericConfirmData : IPopupData
{
	/// <summary>
	/// A null or empty okButtonText or cancelButtonText leaves that label's existing text and
	/// localization untouched.
	/// </summary>
	public GenericConfirmData(string title, string description, Action<PopupBehaviour> okButtonCallback, string okButtonText = null, 
							  Action<PopupBehaviour> cancelButtonCallback = null, string cancelButtonText = null,
							  bool xButtonEnabled = true, bool cancelButtonEnabled = true, bool displaceZ = false)
	{
		this.Title = title;
		this.Description = description;

		this.OkButtonCallback = okButtonCallback;
		this.OkButtonText = okButtonText;

		this.CancelButtonCallback = cancelButtonCallback;
		this.CancelButtonText = cancelButtonText;
		this.XButtonEnabled = xButtonEnabled;
		this.CancelButtonEnabled = cancelButtonEnabled;
		
		this.DisplaceZ = displaceZ;
	}
	
	public string Title { get; private set; }
	public string Description { get; private set; }
	
	public Action<PopupBehaviour> OkButtonCallback { get; private set; }
	public string OkButtonText { get; private set; }
	
	public Action<PopupBehaviour> CancelButtonCallback { get; private set; }
	public string CancelButtonText { get; private set; }

	public bool XButtonEnabled { get; private set; }
	public bool CancelButtonEnabled { get; private set; }

	public bool DisplaceZ { get; private set; }
}

public class GenericConfirmController : PopupBehaviour
{
	public static readonly string ErrorUIKey = "genericerror";
	public static readonly string UIKey = "genericconfirmation";
	
	public UILabel title;
	public UILabel description;
	public UILabel okButtonText;
	public UILabel cancelButtonText;

	public UIWidget popupXButton;
	public UIWidget okButton;
	public UIWidget cancelButton;
	public UIGrid buttonGrid;
	
	private GenericConfirmData data;
	
	public static string ShowPopup(string title, string description, Action<PopupBehaviour> okButtonCallback, string okButtonText = null, 
							  Action<PopupBehaviour> cancelButtonCallback = null, string cancelButtonText = null,
	                          bool xButtonEnabled = true, UILayerEnums layer = UILayerEnums.ConfirmationLayer, bool cancelButtonEnabled = true, int importance = 10, Action onClosed = null, bool displaceZ = false, String uiGroupIdentifier = null)
	{
		return RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, new GenericConfirmData(title, description, okButtonCallback, okButtonText, 
                                                                                          cancelButtonCallback, cancelButtonText, xButtonEnabled, cancelButtonEnabled, displaceZ), 
                                                            (int)layer, importance, onClosed, false, uiGroupIdentifier);
	}

	public static string ShowErrorPopup(string title, string description, Action<PopupBehaviour> okButtonCallback, string okButtonText = null, 
							  Action<PopupBehaviour> cancelButtonCallback = null, string cancelButtonText = null, int importance = 200, Action onClosed = null, String uiGroupIdentifier = null)
	{
		// The shorter constructor call leaves the X and cancel buttons enabled and displaceZ
		// false, whatever the caller wants.
		return RalveRen.Instance.GetPopupManager().QueuePopup(ErrorUIKey, new GenericConfirmData(title, description, okButtonCallback, okButtonText, 
                                                                                               cancelButtonCallback, cancelButtonText), (int)UILayerEnums.ForumConfirmationLayer, importance, onClosed, false, uiGroupIdentifier);
	}

	protected override void Setup(IPopupData _data, bool permanent) 
	{
		base.Setup(_data, permanent);
		// A value of another type, or null, becomes null here. In that case only an error is
		// logged, and the labels keep the prefab's content.
		data = _data as GenericConfirmData;
		
		if (data != null)
		{
			SetData(data);
		}
		else
		{
			Debug.LogError("Invalid data type " + (_data == null ? "<null>" : _data.GetType().ToString()) + " passed to " + GetType().Name);
		}
	}
	
	protected override void OnEnterWithLayer(int direction, object param, int layerIndex)
	{
		base.OnEnterWithLayer(direction, param, layerIndex);
		
		RalveRen.Instance.GetUISoundManager().PlaySound("PopUp", 0.0f, null);
	}
	
	private void SetData(GenericConfirmData data)
	{
		title.text = data.Title;
		description.text = data.Description;
		
		if (!string.IsNullOrEmpty(data.OkButtonText)) 
		{
			// Runs only when a custom ok text is supplied. The label's LocalizedText component, if
			// it has one, is switched off before the literal text is written.
			LocalizedText localizedText = okButtonText.GetComponent<LocalizedText>();
			if (localizedText != null)
			{
				localizedText.enabled = false;	
			}
			okButtonText.text = data.OkButtonText;
		}
		
		if (!string.IsNullOrEmpty(data.CancelButtonText))
		{
			LocalizedText localizedText = cancelButtonText.GetComponent<LocalizedText>();
			if (localizedText != null)
			{
				localizedText.enabled = false;	
			}
			cancelButtonText.text = data.CancelButtonText;
		}

		if (popupXButton != null)
		{
			popupXButton.gameObject.SetActive(data.XButtonEnabled);		
		}

		if (cancelButton != null)
		{
			cancelButton.gameObject.SetActive(data.CancelButtonEnabled);
		}

		// Repositions the grid only when the cancel button is hidden, so the remaining buttons are
		// laid out again without it.
		if (buttonGrid != null && !data.CancelButtonEnabled)
		{
			buttonGrid.repositionNow = true;
			buttonGrid.Reposition();
		}

		if (data.DisplaceZ)
		{
			// Moves the popup 600 units toward negative z. The shift adds to the current position,
			// so applying the same data twice moves it by 1200.
			transform.localPosition += new Vector3(0, 0, -600);
		}
	}
	
	public void HandleOk()
	{
		if (data.OkButtonCallback != null)
		{
			data.OkButtonCallback(this);
		}
	}

	/// <summary>
	/// With no cancel callback, cancel runs the ok path. A popup built with only an ok callback
	/// therefore runs that callback from the ok button, the cancel button and back alike.
	/// </summary>
	public void HandleCancel()
	{
		if (data.CancelButtonCallback != null)
		{
			data.CancelButtonCallback(this);
		}
		else
		{
			HandleOk();
		}
	}

	public override void OnBack()
	{
		HandleCancel();
	}
}
