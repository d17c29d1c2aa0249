using UnityEngine;
using System.Collections.Generic;
using Json;

public class FindFrameHub : UIElement, IEventListener
{
	/// <summary>
	/// The same key goes into the show URL and into KillLastUI, so both refer to this screen.
	/// </summary>
	public static readonly string UIKey = "find.ui";
	/// <summary>
	/// Resources path of the prefab that CreateElementHub clones once per find entry; OnEnter loads
	/// it.
	/// </summary>
	private static readonly string ElementHubTemplateName = "Prefabs/UI/FindElementFragment";

	public UIScrollView scrollView;
	public UIGrid grid;
	[SerializeField] private HeroAbilitiesHub abilitiesHub;
	public UIButton bioButton;
	public FindShardHub shardHub;
	public FindMaterialHub materialHub;
	public Transform FindUnavailableTextTransform;

	private RalveRen _app;
	private FindFrameHubParam _param;
	private GameObject _elementHubTemplate;
	private UITopBarHub _topBar;

	// This is the actual json params being used to set state.
	// Not a typed FindFrameHubParam
	private Json.Value _jsonParams;



	public FindFrameHubParam Param
	{
		get { return _param; }
	}



	public void OnEnable()
	{
		// Any top bar left from an earlier enable is removed first, so each enable cycle holds
		// exactly one.
		if (_topBar != null)
		{
			_topBar.Remove();
			_topBar = null;
		}
		UITopBarHub.UITopBarParams topBarParams = new UITopBarHub.UITopBarParams
		{
			name = string.Empty,
			currencies = new List<string> { Currency.Tempus, Currency.HeroPoints, Currency.Energy },
		};
		_topBar = UITopBarHub.Show(topBarParams);
		_topBar.gameObject.name += " (Find)";
	}

	
	
	public void OnDisable()
	{
		// Mirrors OnEnable so the top bar never outlives the screen being active.
		if (_topBar != null)
		{
			_topBar.Remove();
			_topBar = null;
		}
	}


	
	public static void Show(FindFrameHubParam param)
	{
		// Each param field travels as a query parameter. Rollback, flags, layer and transition are
		// fixed for this screen.
		RalveRen.Instance.GetURLHandler().HandleURL(
			string.Format(
				"ui://show?uikey={0}&uirollback=safe&uiflags=None&uilayer={1}&uitransition={2}&findType={3}&findId={4}&findRank={5}&findAmount={6}&findCharId={7}&findScrollIndex={8}",
				UIKey,
				UILayerEnums.FindFrameLayer,
				UITransitionManager.Transition.FadeOutInViaBlack,
				param.findType,
				param.findId,
				param.findRank,
				param.findAmount,
				param.findCharId,
				param.findScrollIndex));
	}


	
	protected override void  OnEnter(int direction, object param)
	{
		// Grab all of the external data that will be needed
		_app = RalveRen.Instance;
		Json.Value paramObj = param as Json.Value;
		// Any param that is not a Json.Value becomes null through the as cast and trips this
		// assert.
		DebugUtils.Assert(paramObj != null, "Find UI Needs Params");
		// The untyped object is kept so UpdateFindData can write a new scroll index into it later.
		_jsonParams = paramObj;
		_param = new FindFrameHubParam(paramObj);
		_elementHubTemplate = Resources.Load<GameObject>(ElementHubTemplateName);

		// Set UI State Based off of the params
		SetupFindState();
		// Lookup by id, rank and amount. A null entry, or one without find data, shows the
		// localized unavailable label instead of a list.
		UserFindDataEntry entry = _app.GetFindDataManager().Find(_param.findId, _param.findRank, _param.findAmount);
		if (entry != null && entry.HasFindData)
		{
			GenerateFindElements(entry);
			FindUnavailableTextTransform.gameObject.SetActive(false);
		}
		else
		{
			UILabel UIFindText = FindUnavailableTextTransform.gameObject.GetComponent<UILabel>();
			if(UIFindText != null)
			{
				UIFindText.text = _app.GetLocalizationManager().T ("tf_Find_Unavailable");
			}
			FindUnavailableTextTransform.gameObject.SetActive(true);
		}

		// Bio button & Abilities menu
		if (!string.IsNullOrEmpty(_param.findCharId))
		{
			// The bio button and abilities panel appear only for a character the player does not
			// own. An owned character, or an empty findCharId, hides both.
			CharacterInstance charInstance = _app.GetProfile().CharacterManager.GetCharacterByProtoId(_param.findCharId);
			if(!_app.GetProfile().CharacterManager.OwnsCharacter(_param.findCharId))
			{
				// Teardown runs before Setup so whatever the abilities hub held from an earlier
				// entry is cleared.
				abilitiesHub.Teardown();
				abilitiesHub.Setup(_app, charInstance);
				bioButton.gameObject.SetActive(true);
				abilitiesHub.gameObject.SetActive(true);
			}
			else
			{
				bioButton.gameObject.SetActive(false);
				abilitiesHub.gameObject.SetActive(false);
			}
		}
		else
		{
			bioButton.gameObject.SetActive(false);
			abilitiesHub.gameObject.SetActive(false);
		}
		// Added on every OnEnter but detached only by RemoveListeners, which Close and Kill call.
		// OnExit does not detach it.
		_app.GetEventManager().AddListener(this, WatchtowerUIController.WatchtowerUICreatedEvent);
	}



	public void OnBioClicked()
	{
		HeroProfileBioHub.Show(_param.findCharId);
	}


	
	/// <summary>
	/// Only the template and typed param are cleared here; _jsonParams and the event listener stay.
	/// With _param null, ScrollToElement does nothing.
	/// </summary>
	protected override void OnExit(int direction)
	{
		// Dump all external data references
		_elementHubTemplate = null;

		// Dump all Internal State
		_param = null;
	}
	


	public void Close(bool instant)
	{
		// Goes back one UI step. Passing instant selects no transition instead of the black fade.
		_app.GetURLHandler().HandleURL(string.Format("ui://gobackby?n=1&uitransition={0}", instant ? UITransitionManager.Transition.None : UITransitionManager.Transition.FadeOutInViaBlack));
		RemoveListeners();
	}

	public void Kill()
	{
		_app.GetUIManager().KillLastUI(UIKey, null, true);
		RemoveListeners();
	}

	public void RemoveListeners()
	{
		_app.GetEventManager().DetachListener(this, WatchtowerUIController.WatchtowerUICreatedEvent);
	}

	public void OnBackClicked()
	{
		OnBack();
	}


	
	public override void OnBack()
	{
		Close(false);
	}



	private void SetupFindState()
	{
		// Title
		if (shardHub.Setup(_app, _param) && _topBar != null)
		{
			_topBar._topBarName.text = _app.GetLocalizationManager().T("tf_FindShards");
		}
		if (materialHub.Setup(_app, _param) && _topBar != null)
		{
			_topBar._topBarName.text = _app.GetLocalizationManager().T("tf_FindMaterials");
		}
	}


	
	private void GenerateFindElements(UserFindDataEntry entry)
	{
		// The second Reposition and ResetPosition after the loop lay out the new children and
		// reset the scroll before ScrollToElement offsets it.
		grid.Reposition();
		scrollView.ResetPosition();
		Transform parent = grid.transform;
		List<IUserFindData> findElements = entry.FindData;
		for (int ix = 0, len = findElements.Count; ix < len; ++ix)
		{
			IUserFindData findData = findElements[ix];
			// Types other than Store, Battle and Mission add no element, but ix still advances.
			// Element indices therefore match positions in entry.FindData, not positions in the
			// grid.
			switch (findData.Type)
			{
			case UserFindDataType.Store:
				GenerateFindStoreElement(ix, parent, findData as UserFindStoreData);
				break;
			case UserFindDataType.Battle:
				GenerateFindBattleElement(ix, parent, findData as UserFindBattleData);
				break;
			case UserFindDataType.Mission:
				GenerateFindMissionElement(ix, parent, findData as UserFindMissionData);
				break;
			}
		}
		grid.Reposition();
		scrollView.ResetPosition();
		ScrollToElement();
	}
	
	
	private void ScrollToElement()
	{
		// A negative findScrollIndex turns scrolling off. The null check also skips it after
		// OnExit.
		if (_param != null && _param.findScrollIndex >= 0)
		{
			// Adjust for the potential MoveRelative call needing to shift the scrollview to the left
			if(!scrollView.disableDragIfFits || scrollView.shouldMoveHorizontally)
			{
				Vector3 offset = Vector3.zero;
				// Shifts content left by index cells, then back right by half the panel minus half
				// a cell. For example, a panel of 800, cells of 200 and index 3 give -600 + 300 =
				// -300 on x.
				offset.x += (scrollView.panel.width * 0.5f) - (grid.cellWidth * 0.5f);
				Vector3 shiftAmount = Vector3.left * grid.cellWidth * (float)_param.findScrollIndex + offset;
				scrollView.MoveRelative(shiftAmount);
				if (scrollView.restrictWithinPanel)
				{
					// Clamps the moved content back inside the panel when the view restricts
					// within it.
					scrollView.RestrictWithinBounds(true);
				}
			}
		}
	}


	
	private FindElementHub GenerateFindBattleElement(int index, Transform parent, UserFindBattleData battleData)
	{
		FindElementHub hub = CreateElementHub(parent);
		hub.SetupBattle(this, index, battleData);
		return hub;
	}


	
	private FindElementHub GenerateFindMissionElement(int index, Transform parent, UserFindMissionData missionData)
	{
		FindElementHub hub = CreateElementHub(parent);
		hub.SetupMission(this, index, missionData);
		return hub;
	}


	
	private FindElementHub GenerateFindStoreElement(int index, Transform parent, UserFindStoreData storeData)
	{
		FindElementHub hub = CreateElementHub(parent);
		hub.SetupStore(this, index, storeData);
		return hub;
	}
	


	private FindElementHub CreateElementHub(Transform parent)
	{
		// Each clone gets a UIDragScrollView so dragging an element scrolls the list. Its local
		// transform is reset so the grid alone decides where it sits.
		GameObject go = GameObject.Instantiate(_elementHubTemplate);
		go.AddComponent<UIDragScrollView>();
		Transform elementTransform = go.transform;
		elementTransform.SetParent(parent);
		elementTransform.localPosition = Vector3.zero;
		elementTransform.localRotation = Quaternion.identity;
		elementTransform.localScale = Vector3.one;
		FindElementHub hub = go.GetComponent<FindElementHub>();
		// Registers OnElementExpired as the hub's expiry callback.
		hub.Setup(OnElementExpired);
		return hub;
	}
	


	private void OnElementExpired(FindElementHub hub)
	{
		// Remove the hub from the visuals
		hub.gameObject.SetActive(false);
		// Destroy takes effect only after the current frame, so the element is deactivated first,
		// before the immediate Reposition.
		GameObject.Destroy(hub.gameObject);
		// Reposition the elements
		grid.Reposition();
		scrollView.ResetPosition();
	}


	
	public bool HandleEvent(IEvent evt)
	{
		// The watchtower event clears the proto id being searched for. Every event, known or not,
		// returns false.
		if(evt.GetName().Equals(WatchtowerUIController.WatchtowerUICreatedEvent))
		{
			_app.GetFindDataManager().ClearCurrentProtoIdSearchingFor();
		}
		else
		{
			LoggingManager.Log("FindFrameHub encountered an unknown event: " + evt.GetName());
		}
		return false;
	}

	public void UpdateFindData(int index)
	{
		// Writes the index into the Json object received in OnEnter, replacing its findScrollIndex
		// value.
		_jsonParams["findScrollIndex"] = Factory.CreateInt(index);
	}
}
