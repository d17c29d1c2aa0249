/*
 * Level-up celebration screen. OnEnter shows the new level, requests two effects and starts
 * PlayAnimations. That sequence waits until both effect callbacks have fired, plays the main
 * burst, reveals the texts, builds the reward cards and tweens their numbers. Outside the tutorial
 * flow it also tweens the card buttons. The backdrop collider stays off until the sequence ends.
 * OnExit stops the coroutines by name, ends the effects and removes this UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerLevelUpPopupHub : UIElement
{
	public static readonly string UIKey = "playerLevelUpPopup";
	
	private RalveRen _app;

	public string levelUpAnimationVfx;
	public string levelUpBackgroundVfx;
	public UILabel levelUpText;
	public UILabel levelUpNumber;
	public UILabel continueText;
	public UISprite cardBG;
	public UIWidget scrimm;
	public UIWidget textVFXCenter;
	[SerializeField] private GameObject cardTemplate;
	[SerializeField] private UIGrid cardGrid;
	[SerializeField] private UIScrollView scrollView;
	
	private VFXBase _levelUpVfx;
	private bool _levelUpVfxLoaded;
	private VFXBase _levelUpBackgroundVfx;
	private bool _levelUpBackgroundVfxLoaded;

	private List<PlayerLevelUpCard> _cardList = new List<PlayerLevelUpCard>();
	
	/// <summary>
	/// Opens this screen through the URL handler with a safe rollback, a long fade through black
	/// and UI layer 185.
	/// </summary>
	public static void Show()
	{
		RalveRen.Instance.GetURLHandler().HandleURL(
			string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}",
				UIKey, UITransitionManager.Transition.FadeOutInViaBlackLong, 185));
	}
	
	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		
		levelUpNumber.text = _app.GetProfile().ProfileData.Level.ToString();
		
		LoadVFX();
		
		////Disable collider for easy button closing
		scrimm.gameObject.GetComponent<BoxCollider>().enabled = false;
		
		// Started by name because OnExit can only stop it with the string overload of
		// StopCoroutine.
		StartCoroutine("PlayAnimations");
	}
	
	/// <summary>
	/// Goes back past this screen with a destructive rollback.
	/// </summary>
	public override void OnBack()
	{
		_app.GetURLHandler().HandleURL(
			string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}",
				UIKey,
				UITransitionManager.Transition.FadeOutInViaBlack));
	}
	
	protected override void OnExit(int direction)
	{
		//Kill coroutines
		StopCoroutine("PlayAnimations");
		// The nested steps were also started by name. Stopping PlayAnimations alone would leave a
		// running child coroutine alive, so each is stopped separately.
		StopCoroutine("WaitForVFX");
		StopCoroutine("StartEffect");
		
		//Unload vfx
		UnLoadVFX();
		
		if (_app != null)
		{
			//Kill ui
			_app.GetUIManager().KillLastUI(UIKey);
		}
		
		//Null out variables
		_app = null;
	}
	
	public void SetupCards()
	{
		// The list and the grid children are cleared first, so a repeated call does not duplicate
		// cards.
		_cardList.Clear();
		
		//Clear existing cards
		FrameworkHelpers.ClearChildrenUnderRootObject(cardGrid.transform);
		
		//Add energy refill
		SetupCard(PlayerLevelUpCard.LevelUpCardType.EnergyRefill);
		
		//Add max energy increase
		SetupCard(PlayerLevelUpCard.LevelUpCardType.MaxEnergyIncrease);
		
		//Add level cap increase
		SetupCard(PlayerLevelUpCard.LevelUpCardType.LevelCapIncrease, GoToHeroLibrary);
		
		//Add watchtower unlock
		int level = _app.GetProfile().ProfileData.Level;
		UnlockableObjectsData unlockableObjects = _app.GetProgressionDataManager().UnlockableObjectsData;
		// Adds one unlock card per entry whose UnlockLevel equals the current level and which has
		// an icon. Entries without an icon get no card.
		for (int i = 0; i < unlockableObjects.getUnlockableObjects().Count; i++)
		{
			UnlockableObjectsData.UnlockableObjectEntry entry = unlockableObjects.getUnlockableObjects()[i];
            if (entry.UnlockLevel == level && !string.IsNullOrEmpty(entry.Icon))
            {
	            SetupCard(PlayerLevelUpCard.LevelUpCardType.WatchtowerUnlock, ReturnToWatchtower, entry);
            }
		}
		
		//Refresh table
		cardGrid.Reposition();
		// The grid is repositioned before the scroll view reset, so the new cards are laid out
		// when the scroll position is computed.
		scrollView.ResetPosition();
	}
	
	private IEnumerator WaitForVFX()
	{
		// Hides the texts and the card background until both effects are ready. The loop below
		// polls once per frame.
		levelUpText.gameObject.SetActive(false);
		levelUpNumber.gameObject.SetActive(false);
		continueText.gameObject.SetActive(false);
		cardBG.gameObject.SetActive(false);

		while (!VfxLoaded())
		{
			yield return null;
		}
	}

	private IEnumerator StartEffect()
	{
		_levelUpVfx.StartEffect(this.gameObject.transform.position);
		// The background effect is hidden while the main burst plays. PlayAnimations shows it
		// again after the 1.4 second wait.
		_levelUpBackgroundVfx.gameObject.SetActive(false);
		
		//Sound
		_app.GetUISoundManager().PlaySound("PlayerLevelUp");
		
		yield return TimeCache.WaitForSeconds(1.4f);
	}
	
	private IEnumerator PlayAnimations()
	{		
		yield return StartCoroutine("WaitForVFX");
		yield return StartCoroutine("StartEffect");
		
		_levelUpBackgroundVfx.gameObject.SetActive(true);
		
		yield return TimeCache.WaitForSeconds(0.5f);
		
		levelUpText.gameObject.SetActive(true);
		
		yield return TimeCache.WaitForSeconds(0.2f);
		
		levelUpNumber.gameObject.SetActive(true);
		// Pops the number to 1.2 scale in 0.1 s, then back to 1 in another 0.1 s.
		var tween = TweenScale.Begin(levelUpNumber.gameObject, 0.1f, new Vector3(1.2f, 1.2f));
		tween.AddOnFinished(() => { TweenScale.Begin(levelUpNumber.gameObject, 0.1f, Vector3.one); });
		
		yield return TimeCache.WaitForSeconds(0.2f);
		
		continueText.gameObject.SetActive(true);
		
		yield return TimeCache.WaitForSeconds(0.2f);
		
		cardBG.gameObject.SetActive(true);
		
		yield return TimeCache.WaitForSeconds(0.2f);

		SetupCards();

		if (_cardList != null)
		{
			// SetupCard passes each card 0.2 s times its position, giving 0, 0.2, 0.4 and so on.
			// With four cards this waits 0.8 s before the numbers tween.
			yield return TimeCache.WaitForSeconds(_cardList.Count * 0.2f);
		}
		
		TweenCardNumbers();
		
		yield return TimeCache.WaitForSeconds(0.22f);

		if (_app != null)
		{
			var ftueManager = _app.GetFTUEManager();
			// Card buttons appear only once the tutorial is complete and not in its
			// post-completion steps.
			var isInFTUE = !ftueManager.IsFTUEComplete() || ftueManager.IsInPostFTUEStepsAfterFTUEEndFlag();
			if (!isInFTUE)
			{
				TweenCardButtons();
			}
		}
		
		// The collider is re-enabled only here, so the backdrop cannot be tapped until the
		// sequence has run.
		scrimm.gameObject.GetComponent<BoxCollider>().enabled = true;
	}

	/// <summary>
	/// Clones the template under the grid at zero local position and unit scale. _cardList.Count is
	/// read before the card is added, so the first card gets a value of 0.
	/// </summary>
	public void SetupCard(PlayerLevelUpCard.LevelUpCardType cardType, Action onClickAction = null, UnlockableObjectsData.UnlockableObjectEntry unlockData = null)
	{
		GameObject card = Instantiate(cardTemplate);
		card.SetActive(true);
		card.transform.SetParent(cardGrid.transform);
		card.transform.localPosition = Vector3.zero;
		card.transform.localScale = Vector3.one;
		
		PlayerLevelUpCard cardComponent = card.GetComponent<PlayerLevelUpCard>();
		cardComponent.Setup(_app, cardType, onClickAction, _cardList.Count * 0.2f, unlockData);
		
		_cardList.Add(cardComponent);
	}

	public void TweenCardNumbers()
	{
		for (int i = 0; i < _cardList.Count; i++)
		{
			_cardList[i].TweenInNumbers();
		}
	}

	public void TweenCardButtons()
	{
		for (int i = 0; i < _cardList.Count; i++)
		{
			_cardList[i].TweenInButton();
		}
	}

	public void ReturnToWatchtower()
	{
		WatchtowerState.ReturnToWatchtowerUI();
	}

	/// <summary>
	/// Without an active watchtower state, this switches into one with the hero library as its
	/// starting room. Otherwise it opens the hero library directly.
	/// </summary>
	public void GoToHeroLibrary()
	{
		if (BaseRoomUIController.GetWatchtowerState() == null)
		{
			var heroWatchtowerRoomParams = new HeroesWatchtowerRoomParams();
			var watchtowerParams = new WatchtowerStateParams
			{
				startingRoomUI = HeroLibraryHub.UIKey,
				startingRoomUIParam = heroWatchtowerRoomParams.ToJsonObject(),
				UnlockNewChapter = false,
			};
            
			_app.SwitchToState(WatchtowerState.StateKey, watchtowerParams, false);
		}
		else
		{
			HeroLibraryHub.Show(_app.GetProfile());
		}
	}
	
	/// <summary>
	/// Both flags are reset before the requests, so WaitForVFX waits for the two callbacks of this
	/// load.
	/// </summary>
	private void LoadVFX()
	{
		_levelUpVfxLoaded = false;
		_levelUpBackgroundVfxLoaded = false;

		VFXManager vfxManager = _app.GetVFXManager();

		vfxManager.CreateEffect<VFXBase>(levelUpAnimationVfx, OnVfxLoaded);
		
		vfxManager.CreateEffect<VFXBase>(levelUpBackgroundVfx, OnBackgroundVfxLoaded);

	}

	/// <summary>
	/// Ends and drops each effect that arrived. The flags are cleared so VfxLoaded reads false.
	/// </summary>
	private void UnLoadVFX()
	{
		if (_levelUpVfx != null)
		{
			_levelUpVfx.EndEffect();
			_levelUpVfx = null;
		}
		
		_levelUpVfxLoaded = false;

		if (_levelUpBackgroundVfx != null)
		{
			_levelUpBackgroundVfx.EndEffect();
			_levelUpBackgroundVfx = null;
		}
		
		_levelUpBackgroundVfxLoaded = false;
	}

	private bool VfxLoaded()
	{
		return _levelUpVfxLoaded && _levelUpBackgroundVfxLoaded;
	}

	/// <summary>
	/// Keeps the background effect and places it behind textVFXCenter. Unity's overloaded == makes
	/// this == null true once this component is destroyed.
	/// </summary>
	void OnBackgroundVfxLoaded(VFXBase v, object param)
	{
		//if the object or the vfx instantiated has been destroyed very shortly sfter we started it, kill ourself
		if (this == null || v == null || v.gameObject == null)
			return;

		_levelUpBackgroundVfxLoaded = true;
		_levelUpBackgroundVfx = v;
		AttachVFX(v, textVFXCenter, UIParticleSorter.Position.Behind);
	}

	/// <summary>
	/// The main burst is placed in front of the scrimm widget. It also bails out if cardBG is gone.
	/// </summary>
	void OnVfxLoaded(VFXBase v, object param)
	{
		//if the object or the vfx instantiated has been destroyed very shortly sfter we started it, kill ourself
		if (this == null || v == null || v.gameObject == null || cardBG == null)
			return;

		_levelUpVfx = v;
		_levelUpVfxLoaded = true;
		AttachVFX(v, scrimm, UIParticleSorter.Position.InFront);
	}

	/// <summary>
	/// Moves the effect into the UI, starts it at the origin and parents it to the widget. It then
	/// adds a continuous particle sorter so the effect draws behind or in front of that widget.
	/// When the widget already has a draw call, its render queue is applied at once.
	/// </summary>
	private void AttachVFX(VFXBase v, UIWidget vfxBase, UIParticleSorter.Position pos)
	{
		Helpers.MoveVFXToUI(v);
		v.SetAttactmentPoints(null, null);
		v.StartEffect(Vector3.zero, Vector3.zero);
		v.transform.parent = vfxBase.transform;
		v.transform.position = vfxBase.transform.position;

		var sorter = NGUITools.AddMissingComponent<UIParticleSorter>(v.gameObject);
		sorter.position = pos;
		sorter.continuous = true;
		sorter.targetToSortOn = vfxBase;
		if (vfxBase.drawCall != null)
		{
			sorter.ForceParticleSort(vfxBase.drawCall.renderQueue);
		}
	}
}
