/*
 * Base controller for a PvP map node panel. Setup must run first: it stores the app, map and node,
 * finds the node's PvP instance through its campaign and takes the tracking id from the first
 * battle. Retreat goes through a confirmation popup that calls OnRetreatConfirmed, which starts
 * listening for the retreat event before asking the node manager to retreat. Previews fetched from
 * the battle preview manager arrive in OnPvPBattlePreview, which subclasses override, and OnExit
 * drops the listener and the stored references.
 */
using System.Collections.Generic;

using UnityEngine;

public class MapPanelPvPBaseUIController : UIElement, IEventListener {
	public UILabel titleLabel;

	protected RalveRen _app;
	protected MapManager _mapManager;
	protected MapPrototype _mapProto;
	protected string _nodeID;
	protected string[] _battles;

	protected string trackingId = string.Empty;

	private PvPNodeInstance _pvpNode;
	public PvPNodeInstance PvPNode {
		get { return _pvpNode; }
	}

	protected BattlePreviewInstance _currentBattlePreview;

	public virtual void Setup(RalveRen app, MapManager mapManager, MapPrototype mapProto, string nodeID, string[] battles) {
		_app = app;
		_mapManager = mapManager;
		_mapProto = mapProto;
		_nodeID = nodeID;
		_battles = battles;

		CampaignPrototype campaignProto = Helpers.GetCampaignForMapId(app.GetProtoDB(), app.GetCampaignManager(), _mapProto.ProtoID);
		_pvpNode = app.GetProfile().PvPNodeManager.FindNode(campaignProto.ProtoID, _mapProto.ProtoID, _nodeID);

		// battles must hold at least one id, since the first one supplies the tracking id.
		ScriptedBattlePrototype firstBattleProto = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battles[0]);
		trackingId = firstBattleProto.ReplacementBattleId;
	}

	/// <summary>
	/// Detaches the retreat listener added in OnRetreatConfirmed; afterwards _app is null, so the
	/// panel needs Setup again before further use.
	/// </summary>
	protected override void OnExit(int direction) {
		_app.GetEventManager().DetachListener(this, PvPNodeManager.RetreatNodeEventName);		

		_currentBattlePreview = null;
		
		_app = null;
		_mapManager = null;
		_mapProto = null;
	}

	public void SetupTitle(LocalizationManager loc, ScriptedBattlePrototype scriptedBattle) {
		ArenaPrototype arena =  _app.GetProtoDB().GetPrototype<ArenaPrototype>(scriptedBattle.Arena);
		titleLabel.text = ArenaPrototype.GetFullArenaName(loc, arena);
	}

	public void SetupRewards(UIGrid grid, ProtoDBManager protoDB, List<Reward> rewards) {
		//Clear rewards
		FrameworkHelpers.ClearChildrenUnderRootObject(grid.transform, null);	
		grid.Reposition();
	}

	public void SetupDefendingTeam(UIGrid grid, LocalizationManager loc, int superteamIndex) {
		List<CharacterInstance> chars = _app.GetProfile().CharacterManager.OwnedCharacters;
		SuperteamInstance superteam = _app.GetProfile().SuperteamManager.GetSuperteamInstanceByIndex(superteamIndex);
		// Walks every superteam slot and adds a character card only for slots that hold a
		// character.
		for(int i=0; i<SuperteamManager.CharactersPerSuperteam; i++) {
			CharacterInstance character = superteam.GetCharacter(chars, i);
			if(character != null) {
				Helpers.AddCharacterUItoComponent(chars, _app.GetProtoDB(), grid, character.ProtoID, character.Rank, true, true);
			}
		}
		grid.Reposition();
	}

	public void OnRetreat() {  
		_app.GetTrackingManager().PvpAbandon(trackingId);
		// Passes this panel as the popup's parameter; the popup casts it back in order to call
		// OnRetreatConfirmed.
		_app.GetUIManager().QueueAppendToLayer((int)UILayerEnums.DefaultPopupLayer, MapPanelPopupRetreatConfirmUIController.UIKey, this);
	}

	public void OnRetreatConfirmed() {
		// The listener is added before RetreatNode is called, so a retreat event sent in response
		// is already heard by HandleEvent.
		_app.GetEventManager().AddListener(this, PvPNodeManager.RetreatNodeEventName);				

		CampaignPrototype campaignProto = Helpers.GetCampaignForMapId(_app.GetProtoDB(), _app.GetCampaignManager(), _mapProto.ProtoID);
		_app.GetProfile().PvPNodeManager.RetreatNode(campaignProto.ProtoID, _mapProto.ProtoID, _nodeID);
	}

	public virtual bool HandleEvent(IEvent evt) {
		return false;
	}

	public void PreviewConquest(PvPNodeInstance pvpNode) {
		_app.GetProfile().BattlePreviewManager.FetchPvPHarvestRewardsPreview(pvpNode.ConquestStateID, OnPreviewBattleSuccess);
	}

	public void PreviewBattle(BattleInstance battle) {
		_app.GetProfile().BattlePreviewManager.FetchPvPBattlePreview(battle.ID, OnPreviewBattleSuccess);
	}

	protected void OnPreviewBattleSuccess(BattlePreviewInstance preview) {
		// The preview callback can arrive after the component was destroyed, and Unity's
		// overloaded equality makes a destroyed object compare equal to null.
		if(this == null) {
			return;
		}
		
		_currentBattlePreview = preview;
		OnPvPBattlePreview();
	}
	protected virtual void OnPvPBattlePreview() {
	}
}
