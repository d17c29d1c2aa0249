/*
 * Shows a purchase popup whose confirm button displays a list of currency costs.
 * GenericPurchaseData bundles texts, cost, callbacks, an analytics string and an optional string
 * that replaces the price text. ShowPopup queues the bundle on the settings layer with default
 * importance 10. Setup casts the data and fills the labels and the CurrencyButton. The popup
 * listens for successful store purchase events between OnEnter and OnExit. When one arrives it
 * takes the cancel path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class GenericPurchaseData : IPopupData
{
	public GenericPurchaseData(string title, string description, string analyticsInfo, List<Currency> cost, Action<PopupBehaviour> okButtonCallback, string okButtonText = null, 
							  Action<PopupBehaviour> cancelButtonCallback = null, string cancelButtonText = null, string iapOverrideString = null)
	{
		this.Title = title;
		this.Description = description;
		this.Cost = cost;
		
		this.OkButtonCallback = okButtonCallback;
		this.OkButtonText = okButtonText;
		
		this.CancelButtonCallback = cancelButtonCallback;
		this.CancelButtonText = cancelButtonText;

		this.AnalyticsInfo = analyticsInfo;
		this.IAPOverrideString = iapOverrideString;
	}
	
	public string Title { get; private set; }
	public string Description { get; private set; }
	public List<Currency> Cost { get; private set; }
	
	public Action<PopupBehaviour> OkButtonCallback { get; private set; }
	public string OkButtonText { get; private set; }
	
	public Action<PopupBehaviour> CancelButtonCallback { get; private set; }
	public string CancelButtonText { get; private set; }

	public string AnalyticsInfo { get; private set; }
	public string IAPOverrideString { get; private set; }
}

public class GenericPurchaseController : PopupBehaviour, IEventListener
{
	private static readonly string UIKey = "genericpurchase";
	
	public UILabel title;
	public UILabel description;
	public CurrencyButton purchaseButton;
	public UILabel cancelButtonText;
	
	private GenericPurchaseData data;

	/// <summary>
	/// Reacts only to StorePurchasedSuccessful and hands this popup to the cancel callback. Any
	/// other event name passes through with no effect.
	/// </summary>
	bool IEventListener.HandleEvent(IEvent evt)
	{
		if(evt.GetName().Equals(StoreManagerV2.StorePurchasedSuccessful))
		{
			this.HandleCancel();
		}
		return false;
	}
	
	
	public static void ShowPopup(string title, string description, string analyticsInfo, List<Currency> cost, Action<PopupBehaviour> okButtonCallback, string okButtonText = null, 
							  Action<PopupBehaviour> cancelButtonCallback = null, string cancelButtonText = null, string iapOverrideString = null, Action onClosed = null, int importance = 10)
	{
		RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, new GenericPurchaseData(title, description, analyticsInfo, cost, okButtonCallback, okButtonText, 
                                                                                          cancelButtonCallback, cancelButtonText, iapOverrideString), (int)UILayerEnums.SettingsLayer,importance, onClosed);
	}

	protected override void Setup(IPopupData _data, bool permanent) 
	{
		base.Setup(_data, permanent);
		data = _data as GenericPurchaseData;
		
		if (data != null)
		{
			SetData(data);
		}
		else
		{
			Debug.LogError("Invalid data type " + (_data == null ? "<null>" : _data.GetType().ToString()) + " passed to " + GetType().Name);
		}
	}
	
	private void SetData(GenericPurchaseData data)
	{
		title.text = data.Title;
		description.text = data.Description;

		// An empty OkButtonText keeps whatever text the purchase button's label already shows.
		string purchaseButtonText = string.IsNullOrEmpty(data.OkButtonText) 
				? purchaseButton.text.text
				: data.OkButtonText;
		// The cost list, button text, a fixed economy tracking value and the analytics string all
		// go to the button in one call.
		purchaseButton.UpdateCurrency(data.Cost, purchaseButtonText, TrackingManager.st1Economy, data.AnalyticsInfo);
		
		if (!string.IsNullOrEmpty(data.CancelButtonText))
		{
			cancelButtonText.text = data.CancelButtonText;
		}
		else
		{
			// Without a custom cancel text, the label is filled from the localization key
			// "tf_cancel".
			cancelButtonText.text = RalveRen.Instance.GetLocalizationManager().T("tf_cancel");
		}

		// Runs after UpdateCurrency, so the override replaces whatever price text that call wrote.
		if (!string.IsNullOrEmpty(data.IAPOverrideString))
		{
			this.purchaseButton.cost.text = data.IAPOverrideString;
		}
	}

	protected override void OnEnter(int direction, object param)
	{	
		base.OnEnter(direction, param);
		
		RalveRen app = RalveRen.Instance;
		app.GetUISoundManager().PlaySound("PopUp", 0.0f, null);
		// Paired with the DetachListener in OnExit, so purchase events reach this popup only while
		// it is shown.
		app.GetEventManager().AddListener(this, StoreManagerV2.StorePurchasedSuccessful);
	}
	
	protected override void OnExit(int direction)
	{
		base.OnExit(direction);
        
		RalveRen app = RalveRen.Instance;
		app.GetEventManager().DetachListener(this, StoreManagerV2.StorePurchasedSuccessful);
	}
	
	public void HandleOk()
	{
		if (data.OkButtonCallback != null)
		{
			data.OkButtonCallback(this);
		}
	}
	
	/// <summary>
	/// Unlike the confirmation popup, a missing cancel callback makes cancel and back do nothing.
	/// </summary>
	public void HandleCancel()
	{
		if (data.CancelButtonCallback != null)
		{
			data.CancelButtonCallback(this);
		}
	}

	public override void OnBack()
	{
		HandleCancel();
	}
}
