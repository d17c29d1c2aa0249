/*
 * Builds the top bar on the top-bar UI layer with a title, one currency container per requested
 * currency and an optional native share button, and can slide the bar in from above. OnEnter
 * stores the UITopBarParams it receives, sets the title and calls RebuildCurrencies, then records
 * the bar and table positions that tweenInFromTop eases back to. RebuildCurrencies clears the
 * Containers map and the table's children before recreating them, so it can be called again later
 * with new params. Containers maps each shown currency key, plus "nativeShare", to its transform
 * so other code can find where a currency is drawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITopBarHub : UIElement
{
	public static readonly string UIKey = "topbar";
    public UILabel _topBarName;
	public UITable CurrencyTable;
	public CurrencyContainerController CurrencyTemplate;
	public UITopBarHub.UITopBarParams Params { get; private set; }
	public GameObject topBar;
	public GameObject infoBar;
	// default positions of topbar and currency table so we can ease from off screen to these starting positions
	public UnityEngine.Vector3 topBarDefaultPos;
	public UnityEngine.Vector3 topBarTableDefaultPos;
    public static readonly int CurrencyNumSoftMax = 5;

	/// <summary>
	/// Run by OnHomeButtonClicked before it returns to the watchtower UI; when it is null, nothing
	/// extra runs.
	/// </summary>
	public Action OnHomePreFunction; 

	public class UITopBarParams
	{
		public string name;
		public bool includeNativeShare;
		public List<string> currencies;
	}

	/// <summary>
	/// Filled by RebuildCurrencies and AddNativeShareButtonIfNecessary, and emptied at the start of
	/// each rebuild, so it only holds entries from the latest build.
	/// </summary>
	Dictionary<string, UnityEngine.Transform> Containers = new Dictionary<string, UnityEngine.Transform>();

	/// <summary>
	/// Returns false with a null transform when the currency was not part of the latest rebuild.
	/// </summary>
	public bool TryGetCurrencyTransform(string currency, out UnityEngine.Transform t)
	{
		return this.Containers.TryGetValue(currency, out t);
	}

	/// <summary>
	/// Asks the UI manager to replace the top-bar layer's content with the "topbar" element. The
	/// result is null if no GameObject comes back or if that object has no UITopBarHub component.
	/// </summary>
	public static UITopBarHub Show(UITopBarParams topBarParams)
	{
		UIManager manager = RalveRen.Instance.GetUIManager();
		GameObject go = manager.ReplaceLayer((int)UILayerEnums.TopBarLayer, UITopBarHub.UIKey, topBarParams, null);
		UITopBarHub topBarHub = null;
		if( go != null )
		{
			topBarHub = go.GetComponent<UITopBarHub>();
		}
		
		return topBarHub;
	}

	public void Remove()
	{
		// Does nothing when no RalveRen instance exists.
		if( RalveRen.Instance != null )
		{
			RalveRen.Instance.GetUIManager().RemoveFromLayer((int)UILayerEnums.TopBarLayer, this.gameObject);
		}
	}

	protected override void OnEnter(int direction, object param)
	{
		// Any param that is not a UITopBarParams becomes null here; the assert reports it, and the
		// block below then skips all setup.
		this.Params = (param as UITopBarHub.UITopBarParams);
		DebugUtils.Assert(Params != null, "Tried to open UITopBarHub without params");

		if (Params != null)
		{
			if (_topBarName != null)
			{
				_topBarName.text = Params.name;
			}
			
			RalveRen app = RalveRen.Instance;
			// Returning here also skips recording the default positions below, so tweenInFromTop
			// would ease toward zero vectors.
			if (app == null){
				return;
			}
            RebuildCurrencies(app, Params);
        }

		// These positions are read after the rebuild, and tweenInFromTop uses them as its end
		// points, so a tween should only start after OnEnter.
		if (topBar != null && CurrencyTable != null) {
			topBarDefaultPos = topBar.gameObject.transform.localPosition;
			topBarTableDefaultPos = CurrencyTable.gameObject.transform.localPosition;
		}
	}

	public void RebuildCurrencies(RalveRen app, UITopBarParams p)
	{
		ProtoDBManager protoDB = app.GetProtoDB();
		CharacterAttributeIndex characterAttributeIndex = app.GetCharacterAttributeIndex();
		Profile profile = app.GetProfile();

		// The title is only overwritten when the new name is non-empty, unlike OnEnter, which sets
		// it even when the name is empty.
		if (_topBarName != null && !string.IsNullOrEmpty(p.name))
		{
			_topBarName.text = p.name;
		}
		
        // Clearing both the map and the table's children first is what makes the rebuild
        // repeatable without leaving stale containers behind.
        Containers.Clear();
        FrameworkHelpers.ClearChildrenUnderRootObject(this.CurrencyTable.transform);
		for (int i = 0, count = p.currencies.Count; i < count; i++)
		{
			string currency = p.currencies[i];
            
			// If the assert does not halt execution, a duplicate still gets its own container, and
			// the map keeps only the later one.
			DebugUtils.Assert(!Containers.ContainsKey(currency), "Currency ", currency, " already displayed in Top Bar");

			CurrencyPrototype currencyProto = CurrencyPrototype.GetCurrency(characterAttributeIndex, protoDB, currency);
			// The amount is the raw profile value, and animation is suppressed so the starting
			// figure shows at once.
			CurrencyContainerController.CurrencyContainerParams currencyParams = new CurrencyContainerController.CurrencyContainerParams
			{
				currencyProto = currencyProto, 
				suppressAnimation = true,
				amount = profile.ProfileData.GetCurrencyRaw(currency)
			};

			CurrencyContainerController currencyController = UnityEngine.GameObject.Instantiate(this.CurrencyTemplate.gameObject).GetComponent<CurrencyContainerController>();

			// Activating the clone means it is visible even when the template object itself is
			// inactive.
			currencyController.gameObject.SetActive(true);

			UnityEngine.Transform t = currencyController.transform;
			// After reparenting, the local transform is reset so each container starts at the
			// table origin with unit scale; the table's Reposition lays them out afterwards.
			t.parent = this.CurrencyTable.transform;
			t.localPosition = UnityEngine.Vector3.zero;
			t.localRotation = UnityEngine.Quaternion.identity;
			t.localScale = UnityEngine.Vector3.one;

			currencyController.InvokeOnEnter(1, currencyParams);
			ProfileDataViewCurrencyElement pdve = currencyController.GetComponentInChildren<ProfileDataViewCurrencyElement>();
			pdve._type = currency;

			Containers[currency] = currencyController.gameObject.transform;
		}

		// The share button is added after the currency loop, and a single Reposition then lays out
		// every child together.
		AddNativeShareButtonIfNecessary();

		this.CurrencyTable.Reposition();
	}

	/// <summary>
	/// A button is only added when both the global config and this.Params ask for it. It reads the
	/// stored Params rather than the params given to RebuildCurrencies, so its flag and name come
	/// from the last OnEnter.
	/// </summary>
	void AddNativeShareButtonIfNecessary()
	{
		// if the game config doesnt have it enabled, dont add the button
        if(!RalveRen.Instance.GetGlobalConfig().enableNativeShare )
        {
            return;
        }

		// if the ui screen wants it added
		if (Params.includeNativeShare)
		{
			// If the prefab cannot be loaded, no button is added and no error is raised.
			GameObject prefab = Resources.Load("Prefabs/UI/NativeShareButton") as GameObject;
			
			if(prefab != null){
				GameObject button = GameObject.Instantiate(prefab);
				if(button != null){
					Transform t = button.transform;
					t.SetParent(CurrencyTable.transform);
					t.localPosition = UnityEngine.Vector3.zero;
					t.localRotation = UnityEngine.Quaternion.identity;
					t.localScale = UnityEngine.Vector3.one;
					Containers["nativeShare"] = t;
					NativeShareController nsc = button.GetComponent<NativeShareController>();
					if(nsc != null){
						nsc.SetName(Params.name);
					}
				}
			}
		}
	}
	
	protected override void OnExit(int direction)
	{
	}

	public void OnOptionsClicked()
    {
		// Options only open when the current game state is a WatchtowerState; in any other state
		// the click does nothing.
		WatchtowerState state = (RalveRen.Instance.GetGameStateManager().GetCurrentState() as WatchtowerState);
	    if (state != null) {
            state.OpenOptions();
        }
    }

	public void OnHomeButtonClicked()
    {
		if (this.OnHomePreFunction != null) {
            this.OnHomePreFunction();
        }

		WatchtowerState.ReturnToWatchtowerUI();
    }

	/// <summary>
	/// Moves the table and the bar 100 units up from where they are now, then tweens them back to
	/// the recorded defaults. For example, with a default y of 0, each starts at y 100 and moves to
	/// 0 over the given time.
	/// </summary>
	public void tweenInFromTop(float time){
		Transform currencyTableTransform = CurrencyTable.transform;
		currencyTableTransform.localPosition = currencyTableTransform.localPosition + new Vector3 (0, 100);
		topBar.transform.localPosition = topBar.transform.localPosition + new Vector3 (0, 100);

		TweenPosition.Begin (CurrencyTable.gameObject, time, topBarTableDefaultPos);
		TweenPosition.Begin (topBar, time, topBarDefaultPos);
	}

	public void hideInfo(){
		infoBar.SetActive(false);
	}

}
