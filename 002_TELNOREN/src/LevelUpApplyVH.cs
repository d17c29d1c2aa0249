/*
 * Popup that lets the player choose how many of one XP item go into the hero level-up shopping
 * cart kept by HeroLevelUpUC. Show queues it with the character and item ids; Setup reads the
 * item's remaining count and the quantity needed to reach max level, preselects the maximum and
 * writes it to the cart at once. Slider moves and the arrow buttons turn the slider value into a
 * count and push it to the controller. OnApply keeps that count, OnBack and OnClose restore the
 * count the cart had on opening, and OnClear sets it to zero.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Popup to choose how many of an XP item to apply.
/// </summary>
public class LevelUpApplyVH : PopupBehaviour
{
	public static readonly string UIKey = "hero.profileV2.levelUpApply";

	[UnityEngine.SerializeField]
	private UILabel headerLabel;

	[UnityEngine.SerializeField]
	private UILabel maxLabel;

	[UnityEngine.SerializeField]
	private UILabel applyButtonLabel;

	[UnityEngine.SerializeField]
	private UILabel clearButtonLabel;

	[UnityEngine.SerializeField]
	private UILabel appliedAmountLabel;

	[UnityEngine.SerializeField]
	private UISlider xpSlider;
	
	[UnityEngine.SerializeField]
	private UIWidget xpItemPlaceholder;

	[UnityEngine.SerializeField]
	private UILabel cannotApplyLabel;
	
	private string _xpItemProtoId;
	
	private string _characterProtoId;
	private int _itemQuantity;
	private int _maxXPItems;
	private int _appliedXPItems;
	/// <summary>
	/// Cart count for this item when the popup opened; the slider picks items added on top of it,
	/// and OnBack restores it.
	/// </summary>
	private int _shoppincartCountInitial;
	
	private float _tickAmount;

	private bool _wastingXpWhenMax = false;

	private EventDelegate _sliderUpdateDelegate;

	private System.Action _callbackOnClose;
	private XpItemHub _xpItemHUB;
	
	private class PopupParams : IPopupData
	{
		public string CharacterProtoId { get; set; }
		public string XpItemProtoId { get; set; }
		public LevelUpPanelVH LevelUpPanel { get; set; }

		public System.Action CallbackOnClose { get; set; }
	}

	public static void Show(string characterProtoId, string xpItemProtoId, LevelUpPanelVH levelUpPanel)
	{ 
		var data = new PopupParams { CharacterProtoId = characterProtoId , XpItemProtoId =xpItemProtoId, LevelUpPanel = levelUpPanel};
		RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, data);
	}

	#region Inherited methods

	protected override void Setup(IPopupData _data, bool _permanent)
	{

		var data = _data as PopupParams;
		_xpItemProtoId = data.XpItemProtoId; 
		_characterProtoId = data.CharacterProtoId;
		_callbackOnClose = data.CallbackOnClose;
		RalveRen app = RalveRen.Instance;
		HeroLevelUpUC levelUpController = app.GetHeroLevelUpController ();
		LocalizationManager localizationManager = app.GetLocalizationManager();
		XPItemPrototype xpItemProto = app.GetProtoDB().GetPrototype<XPItemPrototype>( _xpItemProtoId);
		levelUpController.SetSelected(_xpItemProtoId);
		headerLabel.text = localizationManager.T( "tf_herolevel_apply_header" );
		maxLabel.text = localizationManager.T( "tf_herolevel_max_apply" );
		applyButtonLabel.text = localizationManager.T( "tf_select" );
		clearButtonLabel.text = localizationManager.T( "tf_cancel" );
		_itemQuantity = levelUpController.InventoryXpItem[_xpItemProtoId].GetRemainingCount();
		_shoppincartCountInitial = levelUpController.InventoryXpItem[_xpItemProtoId].ShoppingCartCount;
		// GetQuantityToMaxLevel counts items already in the cart back in, so they are subtracted
		// here: if it returns 10 and 3 are in the cart, at most 7 more are offered.
		int maxToMax = levelUpController.GetQuantityToMaxLevel(data.CharacterProtoId,_xpItemProtoId) - _shoppincartCountInitial;
		
		_maxXPItems = UnityEngine.Mathf.Min( _itemQuantity, maxToMax );
		// The popup opens with the maximum selected.
		_appliedXPItems = _maxXPItems;
		long  maxAmountForLeveUp = levelUpController.XPToMaxLevel( _characterProtoId);
		long maxTotalApplied = levelUpController.GetAmountXPFromItem(_characterProtoId, _xpItemProtoId ) * _maxXPItems;
		// XP beyond what max level needs if the full selection is applied; the warning label shows
		// it only while the count sits at the maximum and that excess is positive.
		long wastedXp = maxTotalApplied - maxAmountForLeveUp;
		_wastingXpWhenMax = maxTotalApplied > maxAmountForLeveUp;
		cannotApplyLabel.text = localizationManager.T( "tf_cant_apply_all",new string[]{"wastedXp", wastedXp.ToString() });
		cannotApplyLabel.gameObject.SetActive (_appliedXPItems == _maxXPItems && _wastingXpWhenMax);
		// Writes the preselected count into the cart so the controller and other views show it
		// before the player touches the slider.
		app.GetHeroLevelUpController().UpdateXpItemShoppingCartCount( _characterProtoId, _xpItemProtoId, _shoppincartCountInitial + _appliedXPItems );
		
		if (_maxXPItems != 0)
		{
			// Count n maps to slider value (n-1)/(max-1); with a maximum of 5 the step is 0.25 and
			// a count of 3 sits at 0.5.
			_tickAmount = 1f / (_maxXPItems - 1);
			xpSlider.value = _tickAmount * ( _appliedXPItems - 1 );
		}
		
		_sliderUpdateDelegate = new EventDelegate(this, "OnSliderUpdate");
		xpSlider.onChange.Add(_sliderUpdateDelegate);
		xpSlider.onDragFinished += OnSliderDone;

		ItemRewardIconHub ih	= Helpers.CreateXPItemUIElement(app, xpItemPlaceholder, xpItemProto, 1, Helpers.ElementFragmentSize._95 );
		_xpItemHUB = ih.gameObject.GetComponent<XpItemHub>();
        // Fills the hub's label with "selected/remaining".
        _xpItemHUB.Setup(app.GetEventManager(), (string protoID, UILabel label) =>
        {
                label.text = _appliedXPItems.ToString()+"/"+ _itemQuantity.ToString();
        });
		
		UpdateView();

		app.GetFTUEManager().TriggerEvent("XPAmountSelect");
	}
	
	protected override void Teardown ()
	{
		base.Teardown ();
		HeroLevelUpUC levelUpController = RalveRen.Instance.GetHeroLevelUpController ();
		levelUpController.SetSelected(string.Empty);
		xpSlider.onChange.Remove( _sliderUpdateDelegate );
		_sliderUpdateDelegate = null;

		_xpItemHUB.Teardown();
		_xpItemHUB = null;

		xpSlider.onDragFinished -= OnSliderDone;

		if (_callbackOnClose != null) {
			_callbackOnClose();
		}


	}
	#endregion Inherited methods
	
	public void OnSliderUpdate()
	{
		UpdateAppliedXP ();
	}
	
	public void OnSliderDone()
	{
		// snap value on slider done

		if (xpSlider.value > 0) {
			// After a drag, resets the slider to the exact step of the rounded count so the handle
			// does not rest between counts.
			_tickAmount = 1f / (_maxXPItems - 1);
			xpSlider.value = _tickAmount * (_appliedXPItems - 1);
		}
	}
	
	public void OnRightButton()
	{
		// One tick changes the count by one, applied through the onChange handler UpdateAppliedXP.
		xpSlider.value+= _tickAmount;
	}
	
	public void OnLeftButton()
	{	
		xpSlider.value-= _tickAmount;
	}
	
	/// <summary>
	/// Updates the applied xp.
	/// </summary>
	private void UpdateAppliedXP()
	{
		// Inverse of the mapping in Setup: value 0.6 with a maximum of 5 gives round(2.4)+1 = 3;
		// value 0 gives 1, so the slider never selects zero.
		var apply = UnityEngine.Mathf.RoundToInt((_maxXPItems - 1) * xpSlider.value) + 1;
		
		if (apply != _appliedXPItems)
		{
			// Adds the opening count so items already in the cart before the popup stay there.
			RalveRen.Instance.GetHeroLevelUpController().UpdateXpItemShoppingCartCount(_characterProtoId, _xpItemProtoId, _shoppincartCountInitial+ apply);
			_appliedXPItems = apply;
			UpdateView();
		}
	}
	
	/// <summary>
	/// Updates the view.
	/// </summary>
	private void UpdateView()
	{
		appliedAmountLabel.text = _appliedXPItems.ToString( Files.StandardNumberFormat, LocalizationManager.currentCulture );
		cannotApplyLabel.gameObject.SetActive (_appliedXPItems == _maxXPItems && _wastingXpWhenMax);
		_xpItemHUB.UpdateXP (null);
	}

	/// <summary>
	/// Every slider change is already written to the cart, so applying only closes.
	/// </summary>
	public void OnApply() { 
		Close ();
	}
	
	public override void OnBack()
	{
		// Undoes this popup's changes by restoring the cart count from opening.
		RalveRen.Instance.GetHeroLevelUpController ().UpdateXpItemShoppingCartCount (_characterProtoId, _xpItemProtoId, _shoppincartCountInitial);
		Close ();
	}

	public void OnClose() {
		OnBack();
	}
	
	public void OnClear()
	{	
		// Zero clears the whole entry, including items that were in the cart before the popup
		// opened.
		RalveRen.Instance.GetHeroLevelUpController().UpdateXpItemShoppingCartCount(_characterProtoId, _xpItemProtoId, 0);
		Close();
	}
}
