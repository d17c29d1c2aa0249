/*
 * Drives one node on a campaign map: it builds the node's parts from prefabs, shows saved progress
 * and PvP status through two state slots, and plays choreographed sequences when progress changes.
 * Setup stores the references, and LoadAssets instantiates each part from MapManager's handles and
 * ends in Init, which applies the previous saved state so ShowStateChangeAnimation can later move
 * to the current one. State objects live per node in _allStates; switching calls Leave on the old
 * one before Enter on the new, and entering UnlockedState re-derives the PvP slot. A bound floater
 * (shard icon or cooldown timer) blocks the diorama hologram. Teardown, also run from OnDestroy,
 * undoes all of it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MapNodeItem : MonoBehaviour 
{
    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////
    protected abstract class AbstractMapNodeItemState : IMapNodeItemState
    {
        /// <summary>
        /// Base for every node state: Enter, Update and Leave are fixed templates that run the
        /// subclass hooks and then drive the platform animations named by the three animation
        /// properties, which default to None. _item is set by Enter and cleared at the end of
        /// Leave, and the asynchronous effect callbacks in the subclasses test it for null to tell
        /// whether the state is still active on a node.
        /// </summary>
        protected MapNodeItem _item;

        /// <summary>
        /// Key under which the state is stored in _allStates; SwitchToState compares it against
        /// SelectedState.StateName to choose the tint.
        /// </summary>
        public abstract string Name { get; }

        public virtual MapNodeAnimation EnterAnimation { get { return MapNodeAnimation.None; } }
        public virtual MapNodeAnimation IdleAnimation { get { return MapNodeAnimation.None; } }
        public virtual MapNodeAnimation LeaveAnimation { get { return MapNodeAnimation.None; } }

        /// <summary>
        /// When true, any running platform animation is stopped before the enter or leave animation
        /// plays; none of the states in this file override these, so both stay false.
        /// </summary>
        protected virtual bool StopAnimationOnStateEnter { get { return false; } }
        protected virtual bool StopAnimationOnStateLeave { get { return false; } }

        
        /// <summary>
        /// _item is assigned before OnEnter so the hook can reach the node, and OnEnter runs before
        /// the animations so its visibility changes are in place when EnterAnimation starts.
        /// IdleAnimation is queued rather than played, so it follows the enter animation; for
        /// example LockedState plays IdleLocked and queues None, while UnlockedState plays None and
        /// queues IdleUnlocked.
        /// </summary>
        public void Enter(MapNodeItem item)
        {
            _item = item;

            OnEnter();

            if (StopAnimationOnStateEnter == true)
            {
                item.StopAnimation();
            }

            item.PlayAnimation(EnterAnimation);
            item.PlayQueuedAnimation(IdleAnimation);
        }

        public void Update()
        {
            OnUpdate();
        }

        /// <summary>
        /// Runs OnLeave while _item is still set, plays LeaveAnimation on the node, and only then
        /// clears _item, so Enter must have been called first.
        /// </summary>
        public void Leave()
        {
            OnLeave();

            if (StopAnimationOnStateLeave == true)
            {
                _item.StopAnimation();
            }

            _item.PlayAnimation(LeaveAnimation);
            _item = null;
        }

        protected virtual void OnEnter() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnLeave() { }
    }

    /// <summary>
    /// Locked node: the collider is turned off so it cannot be clicked, the lock model is shown and
    /// the star base, light cone, flag, swords and shield are hidden. Its LeaveAnimation, Unlock,
    /// plays whenever another state replaces it, so the switch to EmptyState in
    /// ShowNodeUnlockAnimation plays it.
    /// </summary>
    protected class LockedState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "LockedState";
        public override string Name { get { return StateName; } }

        public override MapNodeAnimation EnterAnimation { get { return MapNodeAnimation.IdleLocked; } }
        public override MapNodeAnimation LeaveAnimation { get { return MapNodeAnimation.Unlock; } }


        protected override void OnEnter()
        {
            _item.GetComponent<Collider>().enabled = false;

            if (_item.locked != null)
            {
                _item.locked.gameObject.SetActive(true);
            }

            if (_item._nodeStars != null)
            {
                _item._nodeStars.starBase.gameObject.SetActive(false);
            }

            if (_item._lightCone != null)
            {
                _item._lightCone.SetActive(false);
            }

            if (_item.flag != null)
            {
                _item.flag.gameObject.SetActive(false);
            }

            if (_item.swords != null)
            {
                _item.swords.gameObject.SetActive(false);
            }

            if (_item.shield != null)
            {
                _item.shield.gameObject.SetActive(false);
            }
        }
    }

    
    /// <summary>
    /// Default state of a reachable node: collider on, lock hidden, star base shown, light cone
    /// off. OnEnter then re-derives the PvP slot, so every entry into this state, a deselect
    /// included, refreshes the flag, swords and shield for PvP nodes and hides them for other nodes
    /// through PvPEmptyState.
    /// </summary>
    protected class UnlockedState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "UnlockedState";
        public override string Name { get { return StateName; } }
        public override MapNodeAnimation IdleAnimation { get { return MapNodeAnimation.IdleUnlocked; } }


        protected override void OnEnter()
        {
            _item.GetComponent<Collider>().enabled = true;

            if (_item.locked != null)
            {
                _item.locked.gameObject.SetActive(false);
            }

            if (_item._nodeStars != null)
            {
                _item._nodeStars.starBase.gameObject.SetActive(true);
            }

            if (_item._lightCone != null)
            {
                _item._lightCone.SetActive(false);
            }
            // This runs inside SwitchToState before that method calls SwitchColor, so the PvP
            // switch may set the tint first and the main slot's tint then overwrites it.
            _item.RefreshPvPToCurrentState();
        }
    }

    
    /// <summary>
    /// Selected node: plays the select animations, spawns the selection effect, plays the select
    /// sound and shows the light cone unless a floater is bound.
    /// </summary>
    protected class SelectedState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "SelectedState";
        public override string Name { get { return StateName; } }

        public override MapNodeAnimation EnterAnimation { get { return MapNodeAnimation.Selected; } }
        public override MapNodeAnimation IdleAnimation { get { return MapNodeAnimation.IdleSelected; } }
        public override MapNodeAnimation LeaveAnimation { get { return MapNodeAnimation.Deselected; } }
        
        /// <summary>
        /// Effect spawned on entry; it stays null until the asynchronous load finishes, so a Leave
        /// that comes first has nothing to end.
        /// </summary>
        private VFXBase _vfx = null;

        protected override void OnEnter()
        {
            _item._app.GetVFXManager().CreateEffect<VFXBase>(_item.nodeSelectedVFX, OnVFXLoaded);
            _item._app.GetUISoundManager().PlaySound("NodeSelect");

            // A bound floater suppresses the light cone; for example a node whose first battle
            // awards a shard never shows the cone when selected.
            bool hasFloater = _item.HasFloater;

            if (_item._lightCone != null)
            {
                _item._lightCone.SetActive(!hasFloater);
            }
        }

        /// <summary>
        /// The effect may load after the state has been left; _item is then null and the effect is
        /// neither attached nor stored.
        /// </summary>
        private void OnVFXLoaded(VFXBase v, object param)
        {
            if (_item != null && v != null)
            {
                v.SetAttactmentPoints(_item.transform, null);
                v.StartEffect(_item.transform.position);
                _vfx = v;
            }
        }

        /// <summary>
        /// Ends the effect with a fade-out, plays the deselect sound and hides the light cone. The
        /// field is cleared because the same instance is reused for every later selection of this
        /// node.
        /// </summary>
        protected override void OnLeave()
        {
            if (_vfx != null)
            {
                _vfx.fadeOutWhenDead = true;
                _vfx.EndEffect();
            }

            _vfx = null;

            _item._app.GetUISoundManager().PlaySound("NodeUnselect");
            
            if (_item._lightCone != null)
            {
                _item._lightCone.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Has no hooks and only None animations; ShowNodeUnlockAnimation passes through it so that
    /// leaving LockedState plays Unlock before UnlockedState is entered.
    /// </summary>
    protected class EmptyState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "EmptyState";
        public override string Name { get { return StateName; } }
    }


    /// <summary>
    /// PvP slot for a node with no live PvP instance, and for every non-PvP node: hides the light
    /// cone, flag, swords and shield.
    /// </summary>
    protected class PvPEmptyState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "PvPEmptyState";
        public override string Name { get { return StateName; } }

        protected override void OnEnter()
        {
            if (_item._lightCone != null)
            {
                _item._lightCone.SetActive(false);
            }

            if (_item.flag != null)
            {
                _item.flag.gameObject.SetActive(false);
            }

            if (_item.swords != null)
            {
                _item.swords.gameObject.SetActive(false);
            }

            if (_item.shield != null)
            {
                _item.shield.gameObject.SetActive(false);
            }
        }
    }

    
    /// <summary>
    /// Shows the flag and hides the diorama parent while the node is being conquered; OnLeave
    /// reverses both, and it is the only state that touches the diorama transform.
    /// </summary>
    protected class PvPConquestingState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "PvPConquestingState";
        public override string Name { get { return StateName; } }

		protected override void OnEnter()
        {
            if (_item._lightCone != null)
            {
                _item._lightCone.SetActive(false);
            }

            if (_item.flag != null)
            {
                _item.flag.gameObject.SetActive(true);
            }

            if (_item.swords != null)
            {
                _item.swords.gameObject.SetActive(false);
            }

            if (_item.shield != null)
            {
                _item.shield.gameObject.SetActive(false);
            }

            if (_item.diorama != null)
            {
                _item.diorama.gameObject.SetActive(false);
            }
        }

		protected override void OnLeave()
		{
			if (_item.flag != null)
			{
				_item.flag.gameObject.SetActive(false);
			}

			if (_item.diorama != null)
			{
				_item.diorama.gameObject.SetActive(true);
			}
		}
	}


    /// <summary>
    /// Shows the swords and spawns the attacked effect; OnLeave hides the swords and fades the
    /// effect out.
    /// </summary>
    protected class PvPPausedState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "PvPPausedState";
        public override string Name { get { return StateName; } }
		private VFXBase _vfx = null;
        protected override void OnEnter()
        {
			if (_item._lightCone != null)
			{
				_item._lightCone.SetActive(false);
			}

			if (_item.flag != null)
			{
				_item.flag.gameObject.SetActive(false);
			}

			if (_item.swords != null)
			{
				_item.swords.gameObject.SetActive(true);
			}

			if (_item.shield != null)
			{
				_item.shield.gameObject.SetActive(false);
			}
			
			_item._app.GetVFXManager().CreateEffect<VFXBase>(_item.nodePvPAttackedVFX, OnVFXLoaded);
		}

        /// <summary>
        /// As in SelectedState, an effect that arrives after Leave finds _item null and is not
        /// attached.
        /// </summary>
        private void OnVFXLoaded(VFXBase v, object param)
        {
            if (_item != null)
            {
                v.SetAttactmentPoints(_item.transform, null);
                v.StartEffect(_item.transform.position);
                _vfx = v;
            }
        }

		protected override void OnLeave()
		{
			if (_item.swords != null)
			{
				_item.swords.gameObject.SetActive(false);
			}

			if (_vfx != null)
			{
				_vfx.fadeOutWhenDead = true;
				_vfx.EndEffect();
			}

			_vfx = null;
		}
    }

    
    /// <summary>
    /// Shows the shield and spawns the protected effect while the grace period lasts, undoing both
    /// on leave.
    /// </summary>
    protected class PvPGracePeriodState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "PvPGracePeriodState";
        public override string Name { get { return StateName; } }
        private VFXBase _vfx = null;

        protected override void OnEnter()
        {
			if (_item._lightCone != null)
			{
				_item._lightCone.SetActive(false);
			}

			if (_item.flag != null)
			{
				_item.flag.gameObject.SetActive(false);
			}

			if (_item.swords != null)
			{
				_item.swords.gameObject.SetActive(false);
			}

			if (_item.shield != null)
			{
				_item.shield.gameObject.SetActive(true);
			}
			
			_item._app.GetVFXManager().CreateEffect<VFXBase>(_item.nodePvPProtectedVFX, OnVFXLoaded);
		}

        /// <summary>
        /// Same late-arrival check as the other states: once Leave has cleared _item the loaded
        /// effect is dropped.
        /// </summary>
        private void OnVFXLoaded(VFXBase v, object param)
        {
            if (_item != null)
            {
                v.SetAttactmentPoints(_item.transform, null);
                v.StartEffect(_item.transform.position);
                _vfx = v;
            }
        }

		protected override void OnLeave()
		{
			if (_item.shield != null)
			{
				_item.shield.gameObject.SetActive(false);
			}

			if (_vfx != null)
			{
				_vfx.fadeOutWhenDead = true;
				_vfx.EndEffect();
			}

			_vfx = null;
		}
    }

    
    /// <summary>
    /// Harvestable PvP node: besides its effect, it listens for the harvest event only while it is
    /// the active PvP state, registering in OnEnter and detaching in OnLeave, so a left state
    /// receives no events.
    /// </summary>
    protected class PvPHarvestableState : AbstractMapNodeItemState, IEventListener
    {
        
        public static readonly string StateName = "PvPHarvestableState";
        public override string Name { get { return StateName; } }

        private VFXBase _vfx = null;

        protected override void OnEnter()
        {
			if (_item._lightCone != null)
			{
				_item._lightCone.SetActive(false);
			}

			if (_item.flag != null)
			{
				_item.flag.gameObject.SetActive(false);
			}

			if (_item.swords != null)
			{
				_item.swords.gameObject.SetActive(false);
			}

			if (_item.shield != null)
			{
				_item.shield.gameObject.SetActive(false);
			}
			
			
		    _item._app.GetEventManager().AddListener(this, PvPNodeManager.HarvestNodeEventName);
		    _item._app.GetVFXManager().CreateEffect<VFXBase>(_item.nodePvPHarvestableVFX, OnEnterVFXLoaded);
	    }

        private void OnEnterVFXLoaded(VFXBase v, object param)
        {
            if (_item != null)
            {
                v.SetAttactmentPoints(_item.transform, null);
                v.StartEffect(_item.transform.position);
                _vfx = v;
            }
        }

		protected override void OnLeave()
        {
            _item._app.GetEventManager().DetachListener(this, PvPNodeManager.HarvestNodeEventName);

            if (_vfx != null)
            {
                _vfx.fadeOutWhenDead = true;
                _vfx.EndEffect();
            }
            _vfx = null;
        }
        #region Event Listener implementation
        
        /// <summary>
        /// The event name is the only filter here, so every node currently in this state reacts to
        /// any harvest event; each then re-reads its own PvP state, and a node whose state did not
        /// change returns early from SwitchToPvPState.
        /// </summary>
        public bool HandleEvent(IEvent evt)
        {
            if (evt.GetName().Equals(PvPNodeManager.HarvestNodeEventName))
            {
                // With a completion effect configured, the sound and the refresh wait for that
                // effect to load; without one they happen at once.
                if (!string.IsNullOrEmpty(_item.nodePvPHarvestCompleteVFX))
                {
                    _item._app.GetVFXManager().CreateEffect<VFXBase>(_item.nodePvPHarvestCompleteVFX, OnHarvestVFXLoaded);
                }
                else
                {
                    _item._app.GetUISoundManager().PlaySound("NodeHarvest");
                    _item.RefreshPvPToCurrentState();
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// If the node has already left this state, _item is null and the harvest sound and refresh
        /// are skipped along with the effect.
        /// </summary>
        private void OnHarvestVFXLoaded(VFXBase v, object param)
        {
            if (_item == null)
            {
                return;
            }
            v.SetAttactmentPoints(_item.transform, null);
            v.StartEffect(_item.transform.position);
            _item._app.GetUISoundManager().PlaySound("NodeHarvest");
            _item.RefreshPvPToCurrentState();
        }
    }

    
    /// <summary>
    /// Cooldown PvP node: entry binds a countdown timer floater and schedules the next PvP refresh,
    /// and leave removes both.
    /// </summary>
    protected class PvPOnCooldownState : AbstractMapNodeItemState
    {
        public static readonly string StateName = "PvPOnCooldownState";
        public override string Name { get { return StateName; } }
        protected override void OnEnter()
        {
			if (_item._lightCone != null)
			{
				_item._lightCone.SetActive(false);
			}

			if (_item.flag != null)
			{
				_item.flag.gameObject.SetActive(false);
			}

			if (_item.swords != null)
			{
				_item.swords.gameObject.SetActive(false);
			}

			if (_item.shield != null)
			{
				_item.shield.gameObject.SetActive(false);
			}
			
			_item.AddPvpCooldownTimer();
		}
        protected override void OnLeave()
        {
            _item.RemovePvpCooldownTimer();
        }
    }
    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////
	public string NodeId { get { return _nodeId; } }
	public MapPrototype Map { get { return _map; } }
    /// <summary>
    /// Looked up in the map's node collection on every access rather than cached.
    /// </summary>
    public MapNode Node { get { return _map.Nodes[_nodeId]; } }
    public MapNodeState PreviousNodeState { get { return _previousNodeState; } }
    public MapNodeState CurrentNodeState { get { return _currentNodeState; } }
    /// <summary>
    /// _floaterID is -1 when nothing is bound; LoadShard and AddPvpCooldownTimer set it,
    /// RemovePvpCooldownTimer and Teardown reset it.
    /// </summary>
    public bool HasFloater { get { return _floaterID != -1; } }
	
	
	/// <summary>
	/// Returns true only for a PvP node whose instance PvPNodeManager finds for this campaign, map
	/// and node, with the manager's verdict in state. Otherwise it returns false with state left at
	/// Empty, and RefreshPvPToCurrentState maps that to PvPEmptyState, as it does a found Empty.
	/// </summary>
	public bool TryGetCurrentPvPNodeState(out PvPNodeState state)
	{
		state = PvPNodeState.Empty;
		
		if (Node.Type == MapNodeType.PvP)
		{
			PvPNodeManager manager = _app.GetProfile().PvPNodeManager;
			CampaignPrototype campaign = Helpers.GetCampaignForMapId(_app.GetProtoDB(), _app.GetCampaignManager(),  _map.ProtoID);
			PvPNodeInstance node = manager.FindNode(campaign.ProtoID,  _map.ProtoID, _nodeId);

			if (node != null)
			{
				state = manager.DetermineNodeState(campaign.ProtoID,  _map.ProtoID, _nodeId, node);
				return true;
			}
		}
		return false;
	}

	//////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////
    public Vector3 BaseScale { get { return _baseScale; } }
	
    /// <summary>
    /// Must run before anything else on the node: it stores the references the other methods read,
    /// prepares the property block and tracking lists, places the node and loads its parts. Loading
    /// ends in Init, which invokes loadComplete, so the callback fires before Setup returns.
    /// </summary>
    public void Setup(Transform mapRoot, MapPrototype map, string nodeId, RalveRen app, MapManager manager, Action loadComplete = null)
    {
        enabled = true;

        // Cached shader property ID so SwitchColor sets the tint without a string lookup each
        // time.
        _Color = Shader.PropertyToID("_Color");

        _app = app;
        _manager = manager;
        _map = map;
        _nodeId = nodeId;

        // Fixed uniform scale of 3 for every node, exposed as BaseScale.
        _baseScale = Vector3.one * 3.0f;

        _prop = new MaterialPropertyBlock();
        _prop.SetColor(_Color, unselectedColor);

        // Both lists exist from here until Teardown nulls them; CreateNodePart treats a null
        // _trackedHandles as a torn-down node and releases the handle instead of instantiating.
        _trackedVFX = new List<VFXBase>();
        _trackedHandles = new List<AssetHandle<UnityEngine.Object>>();

        // Both states are captured once here; later refreshes read MapStateManager directly and do
        // not update these fields.
        _previousNodeState = _app.GetProfile().MapStateManager.GetPreviousNodeState(_map, _nodeId);
        _currentNodeState = _app.GetProfile().MapStateManager.GetNodeState(_map, _nodeId);

        MapNode mapNode = map.Nodes[nodeId];

        // MapManager converts the node's map position into a local position under mapRoot;
        // rotation is reset here and set by FaceCamera in Init.
        Vector3 pos = manager.GetNodePositionOnMap(mapNode.Position);
        Transform t = transform;
        t.parent = mapRoot;
        t.localPosition = pos;
        t.localScale = _baseScale;
        t.localRotation = Quaternion.identity;

        _choreography = new MapNodeChoreography();
        _choreography.Setup(app.CoroutineRunner);

        _loadComplete = loadComplete;

        // Reset before LoadAssets because loading runs Init synchronously, and Init can reach
        // AddPvpCooldownTimer through UnlockedState entry, which assigns a new floater ID.
        _floaterID = -1;

        LoadAssets(manager);
    }

    
    /// <summary>
    /// OnClick, OnDrag and OnDragEnd receive NGUI UICamera messages: a click selects this node, and
    /// drags are passed to MapManager with the current touch position.
    /// </summary>
    private void OnClick()
    {
        if (_manager != null)
        {
            _manager.SelectNode(this);
        }
    }

    private void OnDrag(Vector2 delta)
    {
        if (_manager != null)
        {
            UICamera.MouseOrTouch touch = UICamera.currentTouch;
            _manager.Drag(touch.pos);
        }
    }

    private void OnDragEnd()
    {
        if (_manager != null)
        {
            UICamera.MouseOrTouch touch = UICamera.currentTouch;
            _manager.EndDrag(touch.pos);
        }
    }

    /// <summary>
    /// Binds a shard icon above the node when its first battle awards a shard, replacing any
    /// floater already held. SetEnableState receives false only for a Locked node. The icon's
    /// BoxCollider is removed and a UIButton added whose click selects this node, as a click on the
    /// node itself does.
    /// </summary>
    private void LoadShard(string shardID, MapNodeState state)
    {

        if (!string.IsNullOrEmpty(shardID))
        {
            ProtoDBManager protoDBManager = _app.GetProtoDB();
            ShardPrototype proto = protoDBManager.GetPrototype<ShardPrototype>(shardID);
            ItemRewardIconHub itemUIHub = Helpers.CreateShardItemUIElement(
                _app,
                null,
                proto,
                0,
                Helpers.ElementFragmentSize._95,
                false,
                null
            );
            
            itemUIHub.SetEnableState(state != MapNodeState.Locked);

            var collider = itemUIHub.GetComponentInChildren<BoxCollider>();
            // DestroyImmediate removes the collider in this frame, before the UIButton is added to
            // the same object.
            DestroyImmediate(collider);

            var uiDelegate = itemUIHub.gameObject.AddComponent<UIButton>();
            EventDelegate.Add(uiDelegate.onClick, ()=>{ _manager.SelectNode(this); });

            // The previous floater, which may be a cooldown timer, is unbound and destroyed before
            // the new one takes its ID.
            if (_floaterID != -1 && _floaterGameObject != null)
            {
                _manager.FloatersUI.UnbindFloater(_floaterID);
                GameObject.Destroy(_floaterGameObject);
                _floaterGameObject = null;
            }
            // Binding to the shard transform sets _floaterID, so HasFloater becomes true and
            // RefreshDioramaToCurrentState creates no hologram for this node.
            _manager.FloatersUI.BindFloaterToObject(shard, itemUIHub.gameObject, 4, out _floaterID);
            _floaterGameObject = itemUIHub.gameObject;
        }
        else
        {
            // Without a shard the lock model is reset to its parent's origin and orientation.
            locked.localPosition = Vector3.zero;
            locked.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Second half of loading, called at the end of LoadAssets; it returns at once if Setup never
    /// ran. The node gets its previous saved state, not the current one, so
    /// ShowStateChangeAnimation later has a change to compare. Then the node is turned toward the
    /// map camera, its ambient effects are requested, its preload task is disposed and the one-shot
    /// loadComplete is fired and cleared.
    /// </summary>
    private void Init()
    {
        if (_app == null)
            return;

        InitializeNodeToPreviousState();

        FaceCamera(_manager.MapCamera, transform);

        // The light cone is always requested, the idle platform effect only when its name is set.
        _app.GetVFXManager().CreateEffect<VFXBase>(nodeLightConeVFX, OnLightConeVFXLoaded);

        if (!string.IsNullOrEmpty(nodeIdleVFX))
        {
            _app.GetVFXManager().CreateEffect<VFXBase>(nodeIdleVFX, OnNodePlatformVFXLoaded);
        }

        _app.GetPreloadManager().DestroyTask(ref _preloadNodePartsTask);

        if (_loadComplete != null)
        {
            _loadComplete();
            _loadComplete = null;
        }
    }

    /// <summary>
    /// The effect is attached to the platform and tracked for cleanup only while _app is set,
    /// before Teardown. It starts hidden whatever the current state; only SelectedState shows it,
    /// and until this callback runs _lightCone is null and every state skips it.
    /// </summary>
    private void OnLightConeVFXLoaded(VFXBase v, object param)
    {
        if (_app != null)
        {
            v.SetAttactmentPoints(_nodePlatform.transform, null);
            v.StartEffect(_nodePlatform.transform.position);
            _trackedVFX.Add(v);
        }

        _lightCone = v.gameObject;
        _lightCone.SetActive(false);
    }

    /// <summary>
    /// Attaches the idle effect to the platform and tracks it so Teardown ends it.
    /// </summary>
    private void OnNodePlatformVFXLoaded(VFXBase v, object param)
    {
        if (_app != null)
        {
            v.SetAttactmentPoints(_nodePlatform.transform, null);
            v.StartEffect(_nodePlatform.transform.position);
            _trackedVFX.Add(v);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////

    public void GetMapNodeItemAssets(HashSet<string> assetsToLoad)
    {
        // Adds the same six prefab names that LoadAssets later requests from MapManager, skipping
        // empty ones; the HashSet collapses names shared between nodes.
        if (string.IsNullOrEmpty(platformPrefabName) == false)
        {
            assetsToLoad.Add(platformPrefabName);
        }

        if (string.IsNullOrEmpty(starsPrefabName) == false)
        {
            assetsToLoad.Add(starsPrefabName);
        }

        if (string.IsNullOrEmpty(lockPrefabName) == false)
        {
            assetsToLoad.Add(lockPrefabName);
        }

        if (string.IsNullOrEmpty(flagPrefabName) == false)
        {
            assetsToLoad.Add(flagPrefabName);
        }

        if (string.IsNullOrEmpty(sheildPrefabName) == false)
        {
            assetsToLoad.Add(sheildPrefabName);
        }

        if (string.IsNullOrEmpty(swordsPrefabName) == false)
        {
            assetsToLoad.Add(swordsPrefabName);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////

    private void LoadAssets(MapManager mapManager)
    {
        // Each part is built synchronously from the handle MapManager returns. The platform comes
        // first so later steps can use _nodePlatform, and the stars next so Init's star setup
        // finds _nodeStars; the lock, flag, shield and swords are parented under their public
        // transforms.
        AssetHandle<UnityEngine.Object> ah;

        if (string.IsNullOrEmpty(platformPrefabName) == false)
        {
            mapManager.TryGetAssetHandle(platformPrefabName, out ah);
            OnNodePlatformLoaded(ah, transform);
        }

        if (string.IsNullOrEmpty(starsPrefabName) == false)
        {
            mapManager.TryGetAssetHandle(starsPrefabName, out ah);
            OnNodeStarsLoaded(ah, transform);
        }

        if (string.IsNullOrEmpty(lockPrefabName) == false)
        {
            mapManager.TryGetAssetHandle(lockPrefabName, out ah);
            OnNodePartLoaded(ah, locked);
        }

        if (string.IsNullOrEmpty(flagPrefabName) == false)
        {
            mapManager.TryGetAssetHandle(flagPrefabName, out ah);
            OnNodePartLoaded(ah, flag);
        }

        if (string.IsNullOrEmpty(sheildPrefabName) == false)
        {
            mapManager.TryGetAssetHandle(sheildPrefabName, out ah);
            OnNodePartLoaded(ah, shield);
        }

        if (string.IsNullOrEmpty(swordsPrefabName) == false)
        {
            mapManager.TryGetAssetHandle(swordsPrefabName, out ah);
            OnNodePartLoaded(ah, swords);
        }

        // Init runs only after every part exists, since state entry toggles those parts.
        Init();
    }

    /// <summary>
    /// Instantiates the handle's asset under the Transform passed as param with identity local
    /// position, rotation and scale, and keeps the handle so Teardown can release it. After
    /// Teardown the list is null, so a late load such as a hologram is released at once and null is
    /// returned; the callers that use the object check for null.
    /// </summary>
    private GameObject CreateNodePart(AssetHandle<UnityEngine.Object> handle, object param)
    {
        GameObject obj = null;

        if (_trackedHandles != null)
        {
            obj = UnityEngine.Object.Instantiate(handle.asset) as GameObject;
            var parentTransform = param as Transform;
            Transform t = obj.transform;
            t.parent = parentTransform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            _trackedHandles.Add(handle);
        }
        else
        {
            handle.Release();
        }
        return obj;
    }

    /// <summary>
    /// Caches the platform component, through which every animation call goes, and tints it with
    /// the current property block.
    /// </summary>
    private void OnNodePlatformLoaded(AssetHandle<UnityEngine.Object> handle, object param)
    {
        GameObject obj = CreateNodePart(handle, param);

        if (obj != null)
        {
            _nodePlatform = obj.GetComponent<MapNodePlatform>();
            if (_nodePlatform != null)
            {
                SetMaterialPropertyBlock(_nodePlatform.gameObject);
            }
        }
    }

    /// <summary>
    /// Caches the stars component used by SetupNodeStars, the star sequences and the Locked and
    /// Unlocked states.
    /// </summary>
    private void OnNodeStarsLoaded(AssetHandle<UnityEngine.Object> handle, object param)
    {
        GameObject obj = CreateNodePart(handle, param);

        if (obj != null)
        {
            _nodeStars = obj.GetComponent<MapNodeStars>();
        }

    }
    
    private void OnNodePartLoaded(AssetHandle<UnityEngine.Object> handle, object param)
    {
        CreateNodePart(handle, param);
    }
    
    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////

    public void SwitchToState(string state)
    {
        // Main-slot transition. A name missing from _allStates yields null, so the current state
        // is left and the slot emptied. Switching to the state already active returns before any
        // Leave or Enter, so no animation or sound repeats. Afterwards the tint is selectedColor
        // for SelectedState and also when the slot is null; every other state gets
        // unselectedColor.
        IMapNodeItemState newState;
        bool ok = _allStates.TryGetValue(state, out newState);
        DebugUtils.Warn(ok, "Unable to find map node state ", state);

        if (_currentState == newState)
        {
            return;
        }

        if (_currentState != null)
        {
            _currentState.Leave();
        }

        _currentState = newState;


        if (_currentState != null)
        {
            _currentState.Enter(this);
        }

        bool isSelected = (_currentState == null || _currentState.Name == SelectedState.StateName);

        SwitchColor(isSelected);
    }

    /// <summary>
    /// Same transition for the separate PvP slot, drawing on the same state instances. Because it
    /// also calls SwitchColor, a PvP change can reset the tint while the main slot is
    /// SelectedState; for example a harvest event that moves a selected node into another PvP state
    /// leaves it with unselectedColor.
    /// </summary>
    public void SwitchToPvPState(string state)
    {
        IMapNodeItemState newState;
        bool ok = _allStates.TryGetValue(state, out newState);
        DebugUtils.Warn(ok, "Unable to find map node pvp state ", state);

        if (_currentPvPState == newState)
        {
            return;
        }

        if (_currentPvPState != null)
        {
            _currentPvPState.Leave();
        }


        _currentPvPState = newState;


        if (_currentPvPState != null)
        {
            _currentPvPState.Enter(this);
        }

        bool isSelected = (_currentPvPState == null || _currentPvPState.Name == SelectedState.StateName);

        SwitchColor(isSelected);
    }

    /// <summary>
    /// Updates the shared property block and pushes it to the diorama and platform renderers; the
    /// stars, lock and other parts are not tinted.
    /// </summary>
    private void SwitchColor(bool isSelected)
    {
        _prop.SetColor(_Color, isSelected ? selectedColor : unselectedColor);

        if (_diorama != null)
        {
            SetMaterialPropertyBlock(_diorama);
        }

        if (_nodePlatform != null)
        {
            SetMaterialPropertyBlock(_nodePlatform.gameObject);
        }
    }
    /// <summary>
    /// Applies the block to each MeshRenderer on obj and its active children;
    /// GetComponentsInChildren is called without includeInactive, so inactive children keep their
    /// old block.
    /// </summary>
    private void SetMaterialPropertyBlock(GameObject obj)
    {
        var meshRenderers = obj.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0, count = meshRenderers.Length; i < count; ++i)
        {
            var r = meshRenderers[i];
            r.SetPropertyBlock(_prop);
        }
    }
    /// <summary>
    /// Uses the previous ratings and previous state from MapStateManager, so the stars and the lock
    /// reflect the previous record rather than the current one.
    /// </summary>
    private void InitializeNodeToPreviousState()
    {
        MapNode node = _map.Nodes[_nodeId];

        MapStateManager manager = _app.GetProfile().MapStateManager;
        MapNodeState previousNodeState = manager.GetPreviousNodeState(_map, _nodeId);
        Dictionary<string, int> ratingForPreviousBattles = manager.GetPreviousRatingForBattlesOnNode(_map, _nodeId);

        SetupNode(node, ratingForPreviousBattles);
        SetupState(previousNodeState, node);
    }


    /// <summary>
    /// Node first, diorama second: the node refresh may bind a shard floater, which then stops the
    /// hologram from being created.
    /// </summary>
    public void RefreshToCurrentState()
    {
        RefreshNodeToCurrentState();
        RefreshDioramaToCurrentState();
    }
    public void RefreshDioramaToCurrentState()
    {
        // Creates the hologram only when none exists and no floater is bound; the PvP flag chooses
        // which prefab name the node returns, and a Locked node or an empty name gets nothing from
        // CreateDiorama.
        if(_diorama == null && !HasFloater) {//if the diorama already exists and not dirty for some reason, leave it alone
            MapNode node = _map.Nodes[_nodeId];

            MapStateManager manager = _app.GetProfile().MapStateManager;
            MapNodeState state = manager.GetNodeState(_map, _nodeId);

            CreateDiorama(node.GetDioramaPrefabName(_app.GetProtoDB(), node.Type == MapNodeType.PvP), state);
        }
    }
    /// <summary>
    /// Re-applies stars, lock state and shard floater from the current record. SetupState switches
    /// the main slot to LockedState or UnlockedState, so refreshing a selected node drops it out of
    /// SelectedState with the deselect animation and sound.
    /// </summary>
    public void RefreshNodeToCurrentState()
    {
        MapNode node = _map.Nodes[_nodeId];

        MapStateManager manager = _app.GetProfile().MapStateManager;
        MapNodeState state = manager.GetNodeState(_map, _nodeId);
        Dictionary<string, int> ratingForBattles = manager.GetRatingForBattlesOnNode(_map, _nodeId);

        SetupNode(node, ratingForBattles);
        SetupState(state, node);

        // Only the node's first battle is checked for a shard; Battles must hold at least one
        // entry.
        string shard = _app.GetProgressionDataManager().BattleShardData.GetShardForBattle(node.Battles[0]);
        LoadShard(shard, state);
    }

    /// <summary>
    /// Uses the same floater slot as the shard icon, assigning _floaterID and _floaterGameObject,
    /// so the hologram stays suppressed while the timer shows. The timer polls the remaining
    /// cooldown through the closure, and a PvP refresh is scheduled one unit past it; for example
    /// 30 left gives a task at 31, so the state is re-read after the cooldown has run out.
    /// </summary>
    protected void AddPvpCooldownTimer()
    {
        GameObject nodeTimerPrefab = Resources.Load<GameObject>(Files.nodeTimer);
        TimerUI uiTimer = FrameworkUIHelpers.InstantiateUIPrefab<TimerUI>(nodeTimerPrefab);
        _manager.FloatersUI.BindFloaterToObject(shard, uiTimer.gameObject, 4, out _floaterID);
        _floaterGameObject = uiTimer.gameObject;
        PvPNodeInstance _pvpNode = _app.GetProfile().PvPNodeManager.FindNode(_app.GetCampaignManager().GetCampaignForMap(_map.ProtoID).ProtoID,
          _map.ProtoID, _nodeId);
        uiTimer.Setup(() => {
            return _pvpNode.GetCooldownLeft();
        });
        // Any earlier scheduled refresh is cancelled first, so only one is pending at a time.
        if (_updateTask != -1)
        {
          _app.CancelTask(_updateTask);
          _updateTask = -1;
        }

        _updateTask = _app.AddTask(RefreshPvPToCurrentState, _pvpNode.GetCooldownLeft() + 1, false);
    }

    /// <summary>
    /// Only acts when a floater is bound, which covers a shard icon as well as the timer. After
    /// unbinding it clears _floaterID and calls RefreshDioramaToCurrentState, which can now create
    /// the hologram because HasFloater is false.
    /// </summary>
    protected void RemovePvpCooldownTimer()
    {
        if (_floaterID != -1)
        {
            if (_updateTask != -1)
            {
                _app.CancelTask(_updateTask);
                _updateTask = -1;
            }
            _manager.FloatersUI.UnbindFloater(_floaterID);
            if (_floaterGameObject != null)
            {
                GameObject.Destroy(_floaterGameObject);
                _floaterGameObject = null;
            }
            _floaterID = -1;
            RefreshDioramaToCurrentState();
        }
    }

    /// <summary>
    /// Maps the manager's PvP verdict to one of the six PvP states; a non-PvP node or one without
    /// an instance lands in PvPEmptyState. Called from UnlockedState entry, the harvest handler and
    /// the cooldown task.
    /// </summary>
    public void RefreshPvPToCurrentState()
    {
		PvPNodeState state;

		if (TryGetCurrentPvPNodeState(out state))
		{
			switch(state)
			{
			case PvPNodeState.Empty:
				SwitchToPvPState(PvPEmptyState.StateName);
				break;

			case PvPNodeState.Conquesting:
				SwitchToPvPState(PvPConquestingState.StateName);
				break;

			case PvPNodeState.Paused:
				SwitchToPvPState(PvPPausedState.StateName);
				break;

			case PvPNodeState.GracePeriod:
				SwitchToPvPState(PvPGracePeriodState.StateName);
				break;

			case PvPNodeState.Harvestable:
				SwitchToPvPState(PvPHarvestableState.StateName);
				break;

			case PvPNodeState.OnCooldown:
				SwitchToPvPState(PvPOnCooldownState.StateName);
				break;
			}
		}
		else
		{
			SwitchToPvPState(PvPEmptyState.StateName);
		}
    }

    
    /// <summary>
    /// Replaces any existing hologram and loads the new one asynchronously with the diorama
    /// transform as parent, where OnHologramLoaded instantiates and tints it. For an empty name or
    /// a Locked node nothing happens and an existing hologram is kept.
    /// </summary>
    public void CreateDiorama(string hologram, MapNodeState state)
    {
        if (string.IsNullOrEmpty(hologram) == false && state != MapNodeState.Locked)
        {
            if (_diorama != null)
            {
                UnityEngine.GameObject.Destroy(_diorama);
                _diorama = null;
            }

            _app.GetAssetManager().LoadAssetAsync<UnityEngine.Object>(hologram, OnHologramLoaded, diorama);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////

    public void ShowStateChangeAnimation()
    {
        // PvP nodes only restore the selection; other nodes compare current and previous records
        // to pick a sequence.
        if (_map.Nodes[_nodeId].Type == MapNodeType.PvP)
        {
            ShowPvPStateChangeAnimation();
        }
        else
        {
            ShowPvEStateChangeAnimation();
        }
    }

    /// <summary>
    /// Three forward transitions have handlers: Locked to Available fires the FTUE NodeActivated
    /// event, Available to Complete or FullyComplete plays the first-battle sequence with that
    /// battle's rating, and Complete to FullyComplete plays the node-complete sequence. With the
    /// state unchanged, a different first-battle rating plays the star sequence from the old rating
    /// to the new one.
    /// </summary>
    private void ShowPvEStateChangeAnimation()
    {
        MapStateManager manager = _app.GetProfile().MapStateManager;
        MapNodeState state = manager.GetNodeState(_map, _nodeId);
        MapNodeState oldState = manager.GetPreviousNodeState(_map, _nodeId);
        bool animationPlayed = false;

        if (state != oldState)
        {
            // we can only go forward in states
            if (oldState == MapNodeState.Locked && state == MapNodeState.Available)
            {
                // On this path the method itself neither refreshes nor animates the node; it only
                // raises the FTUE event with the campaign, map and node IDs.
                animationPlayed = true;

                FTUEManager ftueMgr = _app.GetFTUEManager();
                CampaignPrototype campaignData = Helpers.GetCampaignForMapId(_app.GetProtoDB(), _app.GetCampaignManager(), _map.ProtoID);
                ftueMgr.TriggerEvent("NodeActivated", new FTUENodeActivationParam() { mapManager = _manager, CampaignId = campaignData.ProtoID, NodeId = _nodeId, MapId = _map.ProtoID });
            }
            else if (oldState == MapNodeState.Available && (state == MapNodeState.Complete || state == MapNodeState.FullyComplete))
            {
                int rating = manager.GetRatingForFirstBattleOnNode(_map, _nodeId);

                ShowNodeFirstBattleCompleteAnimation(rating);

                animationPlayed = true;
            }
            else if (oldState == MapNodeState.Complete && state == MapNodeState.FullyComplete)
            {
                
                ShowNodeCompleteAnimation();
                animationPlayed = true;
            }
        }
        else
        {
            int rating = manager.GetRatingForFirstBattleOnNode(_map, _nodeId);
            int oldRating = manager.GetPreviousRatingForFirstBattleOnNode(_map, _nodeId);

            if (rating != oldRating)
            {
                ShowBattleCompleteAnimation(oldRating, rating);
                animationPlayed = true;
            }
        }

        // FTUE temp hack - or else nodes will not be unlocked until the player selects a node
        // which will refresh them.
        if (animationPlayed == false)
        {
            RefreshToCurrentState();

            // When this node is the one stored under PreviousNodeKey in the options, it is
            // selected again after the refresh.
            string nextNode = _app.GetOptionsManager().GetStringSlow(MapManager.PreviousNodeKey);

            if (nextNode == _nodeId)
            {
                _manager.SelectNode(this);
            }
        }
    }

    private void ShowPvPStateChangeAnimation()
    {
        // Only restores the selection stored under PreviousNodeKey; no PvP sequence is played
        // here.
        string nextNode = _app.GetOptionsManager().GetStringSlow(MapManager.PreviousNodeKey);

        if (nextNode == _nodeId)
        {
            _manager.SelectNode(this);
        }
    }

    /// <summary>
    /// LockedState and UnlockedState also set the collider, so a later main-slot change overrides
    /// this.
    /// </summary>
    public void SetClickable(bool clickable)
    {
        GetComponent<Collider>().enabled = clickable;
    }
    
    private void SetupNode(MapNode node, Dictionary<string, int> ratingForBattles)
    {
        SetupNodeStars(_map, _nodeId, ratingForBattles);
    }

    /// <summary>
    /// Stops the platform animation first, then picks LockedState for Locked and UnlockedState for
    /// every other state, Complete and FullyComplete included.
    /// </summary>
    private void SetupState(MapNodeState state, MapNode node)
    {
        bool nodeLocked = (state == MapNodeState.Locked);

        StopAnimation();

        // state
        if (nodeLocked == true)
        {
            SwitchToState(LockedState.StateName);
        }
        else
        {
            SwitchToState(UnlockedState.StateName);
        }
    }

    /// <summary>
    /// Star i is shown when the first battle's rating is greater than i; with three stars and a
    /// rating of 2, stars 0 and 1 show and star 2 is hidden. A node with no battles shows none. The
    /// rating dictionary must hold the first battle's ID, since the indexer throws
    /// KeyNotFoundException otherwise.
    /// </summary>
    private void SetupNodeStars(MapPrototype map, string nodeId, Dictionary<string, int> ratingForBattles)
    {
        if (_nodeStars != null)
        {
            List<string> battles = MapStateManager.GetBattleIdsOnNode(map, nodeId);
            for (int i = 0, count = _nodeStars.stars.Length; i < count; ++i)
            {
                var active = battles.Count > 0 && ratingForBattles[battles[0]] > i;
                _nodeStars.stars[i].gameObject.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Runs when the asynchronous hologram load completes; CreateNodePart returns null after
    /// Teardown, which leaves _diorama null.
    /// </summary>
    private void OnHologramLoaded(AssetHandle<UnityEngine.Object> asset, object param)
    {
        _diorama = CreateNodePart(asset, param);
        if (_diorama != null)
        {
            SetMaterialPropertyBlock(_diorama);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////
    public void Teardown()
    {
        // Public, and also called from OnDestroy; the Unity null check skips disabling a destroyed
        // component. Both state slots are left first, while _app and _manager are still set,
        // because the Leave hooks play sounds, end effects, detach the harvest listener and remove
        // the cooldown timer through them. Each later block checks its field and nulls it, so a
        // repeated call skips what was already released.
        if (this != null)
        {
            enabled = false;
        }

        if (_currentState != null)
        {
            _currentState.Leave();
            _currentState = null;
        }

        if (_currentPvPState != null)
        {
            _currentPvPState.Leave();
            _currentPvPState = null;
        }

        // Releasing the handles and nulling the list also makes CreateNodePart release any asset
        // that finishes loading afterwards.
        if (_trackedHandles != null)
        {
            _trackedHandles.ForEach(x => 
                {
                    if (x != null)
                    {
                        x.Release();
                    }
                });
            _trackedHandles.Clear();
            _trackedHandles = null;
        }
        if (_trackedVFX != null)
        {
            _trackedVFX.ForEach(x => { if (x != null) x.EndEffect(); });
            _trackedVFX.Clear();
            _trackedVFX = null;
        }

        if (_choreography != null)
        {
            _choreography.Teardown();
            _choreography = null;
        }


        // Unbinds only while _manager and its FloatersUI still exist; the floater object itself is
        // destroyed further down.
        if (_floaterID > -1 && _manager != null && _manager.FloatersUI != null)
        {
            _manager.FloatersUI.UnbindFloater(_floaterID);
            _floaterID = -1;
        }

        if (_updateTask != -1 && _app != null) {
            _app.CancelTask(_updateTask);
            _updateTask = -1;
        }
        
        if (_prop != null)
        {
            _prop.Clear();
            _prop = null;
        }
        
        if (_floaterGameObject != null)
        {
            GameObject.Destroy(_floaterGameObject);
            _floaterGameObject = null;
        }

        // Clearing _app makes Init and the light cone and platform effect callbacks skip their
        // work.
        _app = null;
        _manager = null;
        _lightCone = null;
    }

    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////

    public void OnMapNodeSelected()
    {
        // Selection and deselection drive only the main slot; deselection always returns to
        // UnlockedState, never to LockedState.
        SwitchToState(SelectedState.StateName);
    }

    public void OnMapNodeDeselected()
    {
        SwitchToState(UnlockedState.StateName);
    }

    public void ShowNodeUnlockAnimation(Action endCallback = null)
    {
        if (_app == null || _manager == null || _nodePlatform == null || _choreography == null)
        {
            UnityEngine.Debug.LogWarning("Attempt to play unlock animation when app, manager, nodePlatform or choreography isn't loaded");
        }

        // Queued sequence: input off, unlock sound, switch to EmptyState, where leaving
        // LockedState plays Unlock, then connect-receive and lock-break effects on the platform
        // with 0.7 waits, switch to UnlockedState, a 0.2 wait, refresh, focus and input back on;
        // endCallback goes to Begin.
        _choreography.Init()
           .SetInputEnabled(_manager, false)
            // use queued choreography to play vfx/anim/etc.
            .PlayUISound(_app.GetUISoundManager(), "NodeUnlock")
            .SwitchToState(this, EmptyState.StateName)
            .PlayVFXOn(_app.GetVFXManager(), _nodePlatform.transform, nodeConnectReceiveVFX, true)
            .Wait(0.7f)
            .PlayVFXOn(_app.GetVFXManager(), _nodePlatform.transform, nodeLockBreakVFX, true)
            .Wait(0.7f)
            .SwitchToState(this, UnlockedState.StateName)
            .Wait(0.2f)
            .RefreshNode(this)
            .Focus(_manager, _nodeId, false, true)
            .SetInputEnabled(_manager, true)
            .Begin(endCallback);
    }

    public void ShowNodeFirstBattleCompleteAnimation(int starsCount, Action endCallback = null)
    {
        if (_app == null || _manager == null || _nodePlatform == null || _choreography == null)
        {
            UnityEngine.Debug.LogWarning("Attempt to play first battle complete animation when app, manager, nodePlatform or choreography isn't loaded");
        }

        // Effect k, for k from 0 to 2, needs starsCount above k, so a count of 2 plays the first
        // two. The If conditions are evaluated while the chain is built, not when it runs. After
        // the refresh the platform sends a connect effect, the background glitch effect plays and
        // a camera-shake event is sent; the boss node then only refocuses, while other nodes
        // animate their links and react through the callback.
        _choreography.Init()
            .SetInputEnabled(_manager, false)
            .Unfocus(_manager, false)
            .Wait(0.2f)
            // use queued choreography to play vfx/anim/sound/zoom/etc.
            .Focus(_manager, _nodeId, false, false)
            .If(_nodeStars != null && starsCount > 0,
                    c => c.PlayVFXOn(_app.GetVFXManager(), _nodeStars.starCenters[0], nodeStarUnlocked1VFX, true).PlayUISound(_app.GetUISoundManager(), "Star_1"),
                    c => c.Empty())
            .If(_nodeStars != null && starsCount > 1,
                    c => c.PlayVFXOn(_app.GetVFXManager(), _nodeStars.starCenters[1], nodeStarUnlocked2VFX, true).PlayUISound(_app.GetUISoundManager(), "Star_1"),
                    c => c.Empty())
            .If(_nodeStars != null && starsCount > 2,
                    c => c.PlayVFXOn(_app.GetVFXManager(), _nodeStars.starCenters[2], nodeStarUnlocked3VFX, true).PlayUISound(_app.GetUISoundManager(), "Star_1"),
                    c => c.Empty())
            .RefreshNode(this)
            .PlayVFXOn(_app.GetVFXManager(), _nodePlatform.transform, nodeConnectSendVFX, true)
            .PlayVFXOn(_app.GetVFXManager(), _manager.backgroundParallaxes[0].background, _manager.mapScreenGlitchVFX, true)
            .SendEvent(_app.GetEventManager(), CombatCamera.CameraShakeEvent, new Vector3(0.0f, 0.5f, 0.0f))
            .If(_nodeId == _map.BossNode,
                (c) =>{
                    return c.Focus(_manager, _nodeId, false, true);
                },
                (c) => { 
                    return c.ConnectLinks(_manager, 
                        _app.GetVFXManager(), 
                        this, 
                        true,
                        (item) => { // empty node selected
                            if (item == null) {
                                _manager.SelectNode(this);
                            } // switch animation
                            else if (item.PreviousNodeState == MapNodeState.Locked) {
                                item.ShowNodeUnlockAnimation();
                            } // open node panel for new node
                            else {
                                _manager.SelectNode(item);
                            }
                        }
                        );
                }
                )
            .SetInputEnabled(_manager, true)
            .Begin(endCallback)
            ;
    }

    public void ShowBattleCompleteAnimation(int starPrevIndexToUnlock, int starIndexToUnlock, Action endCallback = null)
    {
        if (_app == null || _manager == null || _nodeStars == null || _choreography == null)
        {
            UnityEngine.Debug.LogWarning("Attempt to play battle complete animation when app, manager, nodeStars or choreography isn't loaded");
        }

        // Plays only the stars newly earned: star k gets its effect when the old rating is at most
        // k and the new one above k. From 1 to 3 that is stars 1 and 2, the second and third; from
        // 2 to 1 none play. The link handling after the refresh matches
        // ShowNodeFirstBattleCompleteAnimation.
        _choreography.Init()
            .SetInputEnabled(_manager, false)
            .Unfocus(_manager, false)
            .If(_nodeStars != null,
                    c => c.PlayUISound(_app.GetUISoundManager(), "Star_1"),
                    c => c.Empty())
            .Wait(0.2f)
            // use queued choreography to play vfx/anim/sound/zoom/etc.
            .Focus(_manager, _nodeId, false, false)
            .If(_nodeStars != null && starPrevIndexToUnlock <= 0 && starIndexToUnlock > 0,
                    c => c.PlayVFXOn(_app.GetVFXManager(), _nodeStars.starCenters[0], nodeStarUnlocked1VFX, true).PlayUISound(_app.GetUISoundManager(), "Star_1"),
                    c => c.Empty())
            .If(_nodeStars != null && starPrevIndexToUnlock <= 1 && starIndexToUnlock > 1,
                    c => c.PlayVFXOn(_app.GetVFXManager(), _nodeStars.starCenters[1], nodeStarUnlocked2VFX, true).PlayUISound(_app.GetUISoundManager(), "Star_1"),
                    c => c.Empty())
            .If(_nodeStars != null && starPrevIndexToUnlock <= 2 && starIndexToUnlock > 2,
                    c => c.PlayVFXOn(_app.GetVFXManager(), _nodeStars.starCenters[2], nodeStarUnlocked3VFX, true).PlayUISound(_app.GetUISoundManager(), "Star_1"),
                    c => c.Empty())
            .Wait(0.2f)
            .RefreshNode(this)
            .If(_nodeId == _map.BossNode, 
                (c)=>{
                    return c.Focus(_manager, _nodeId, false, true);
                },
                (c)=>{ 
                    return c.ConnectLinks(_manager, 
                    _app.GetVFXManager(), 
                    this,
                    true, 
                    (item) => { // empty node selected
                            if (item == null) {
                                _manager.SelectNode(this);
                            } // switch animation
                            else if (item.PreviousNodeState == MapNodeState.Locked) {
                                item.ShowNodeUnlockAnimation();
                            } // open node panel for new node
                            else {
                                _manager.SelectNode(item);
                            }
                        }
                    );
                }
            )
            .SetInputEnabled(_manager, true)
            .Begin(endCallback)
            ;
    }

    public void ShowNodeCompleteAnimation(Action endCallback = null)
    {
        if (_app == null || _manager == null || _choreography == null)
        {
            UnityEngine.Debug.LogWarning("Attempt to play node complete animation when app, manager or choreography isn't loaded");
        }

        // Node-complete sequence: the effect plays on the node's own transform rather than the
        // platform, with 2.5 and 0.5 waits around a camera-shake event carrying its own vector,
        // then refresh and refocus.
        _choreography.Init()
            .SetInputEnabled(_manager, false)
            .Unfocus(_manager, false)
            .Wait(0.2f)
            .If(_nodeStars != null,
                    c => c.PlayUISound(_app.GetUISoundManager(), "Star_3"),
                    c => c.Empty())
            // use queued choreography to play vfx/anim/sound/zoom/etc.
            .Focus(_manager, _nodeId, false, false)
            .PlayVFXOn(_app.GetVFXManager(), transform, nodeCompleteVFX, true)
            .Wait(2.5f)
            .SendEvent(_app.GetEventManager(), CombatCamera.CameraShakeEvent, new Vector3(0.1f, 0.75f, 0.1f))
            .Wait(0.5f)
            .RefreshNode(this)
            .Focus(_manager, _nodeId, false, true)
            .SetInputEnabled(_manager, true)
            .Begin(endCallback);
    }

    /// <summary>
    /// Turns t to face the camera horizontally using the reversed camera forward with y zeroed; a
    /// camera forward of (0, -0.6, 0.8) gives (0, 0, -0.8), so the node looks back along the ground
    /// toward the camera and stays upright.
    /// </summary>
    private void FaceCamera(Camera cam, Transform t)
    {
        Vector3 cFor = -cam.transform.forward;
        t.transform.forward = new Vector3(cFor.x, 0, cFor.z);
    }

    void Update()
    {
    }


    /// <summary>
    /// PlayAnimation, PlayQueuedAnimation and StopAnimation forward to the platform and do nothing
    /// before it is loaded or when the node has none.
    /// </summary>
    public void PlayAnimation(MapNodeAnimation animation)
    {
        if (_nodePlatform != null)
        {
            _nodePlatform.PlayAnimation(animation);
        }
    }

    public void PlayQueuedAnimation(MapNodeAnimation animation)
    {
        if (_nodePlatform != null)
        {
            _nodePlatform.PlayQueuedAnimation(animation);
        }
    }

    public void StopAnimation()
    {
        if (_nodePlatform != null)
        {
            _nodePlatform.StopAnimation();
        }
    }

    void OnDestroy()
    {
        // Runs Teardown when Unity destroys the node, so an explicit Teardown beforehand is not
        // required.
        Teardown();
    }

    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////

    private MapPrototype _map;
    private string _nodeId;
    private Vector3 _baseScale;

    /// <summary>
    /// Parent transforms for the instantiated parts; diorama also receives the hologram, and shard
    /// is the anchor floaters bind to. PvPConquestingState toggles the diorama transform itself.
    /// </summary>
    public Transform diorama;
    public Transform locked;
    public Transform flag;
    public Transform shield;
    public Transform swords;
    public Transform shard;

    /// <summary>
    /// Prefab names for the parts; an empty name skips that part in both GetMapNodeItemAssets and
    /// LoadAssets.
    /// </summary>
    public string starsPrefabName;
    public string platformPrefabName;
    public string lockPrefabName;
    public string flagPrefabName;
    public string sheildPrefabName;
    public string swordsPrefabName;
    /// <summary>
    /// Effect names passed to the VFX manager by the states, Init and the choreographed sequences.
    /// </summary>
    public string nodeIdleVFX;
    public string nodeSelectedVFX;
    public string nodeConnectSendVFX;
    public string nodeConnectReceiveVFX;
    public string nodeLockBreakVFX;
    public string nodeStarUnlocked1VFX;
    public string nodeStarUnlocked2VFX;
    public string nodeStarUnlocked3VFX;
    public string nodeStarRepeat1VFX;
    public string nodeStarRepeat2VFX;
    public string nodeStarRepeat3VFX;
    public string nodeCompleteVFX;
    public string nodeLightConeVFX;
	public string nodePvPAttackedVFX;
	public string nodePvPProtectedVFX;
	public string nodePvPHarvestableVFX;
	public string nodePvPHarvestCompleteVFX;

    /// <summary>
    /// Tints written through the property block; SwitchColor chooses between them.
    /// </summary>
    public Color selectedColor = Color.white;
    public Color unselectedColor = Color.white;

    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////
    private RalveRen _app;
    private MapManager _manager;

    private int _floaterID;

    private MapNodePlatform _nodePlatform;
    private MapNodeStars _nodeStars;
    private GameObject _lightCone;

    /// <summary>
    /// Shared tint block, created in Setup and cleared in Teardown.
    /// </summary>
    private MaterialPropertyBlock _prop = null;
    private int _Color;

    private MapNodeState _currentNodeState;
    private MapNodeState _previousNodeState;

    /// <summary>
    /// ID of the pending RefreshPvPToCurrentState task, -1 when none.
    /// </summary>
    private int _updateTask = -1;

    private Collider _collider;

    //////////////////////////////////////////////////////////////////////////
    // TEST
    public bool testNewState;
    public int testNumStars;
    public MapNodeState testState = MapNodeState.Locked;
    public MapNodeAnimation testAnimation = MapNodeAnimation.None;
    //////////////////////////////////////////////////////////////////////////

    private GameObject _diorama;
    /// <summary>
    /// Object bound as floater, shard icon or timer, destroyed when replaced or torn down.
    /// </summary>
    private GameObject _floaterGameObject;

    /// <summary>
    /// Runs the queued sequences; created in Setup and torn down in Teardown.
    /// </summary>
    private MapNodeChoreography _choreography = null;
    private int _Selected;
    
    /// <summary>
    /// Main slot for locked, unlocked, selected and empty, and a separate PvP slot; both take
    /// instances from _allStates.
    /// </summary>
    private IMapNodeItemState _currentState = null;
    private IMapNodeItemState _currentPvPState = null;

    /// <summary>
    /// Built per node, so each node has its own state objects; those objects hold per-node data
    /// such as _item and their effects.
    /// </summary>
    private Dictionary<string, IMapNodeItemState> _allStates = new Dictionary<string, IMapNodeItemState>()
    {
        { LockedState.StateName,  new LockedState() },
        { UnlockedState.StateName, new UnlockedState() },
        { SelectedState.StateName, new SelectedState() },
        { EmptyState.StateName,     new EmptyState() },
		{ PvPEmptyState.StateName, new PvPEmptyState() },
		{ PvPConquestingState.StateName, new PvPConquestingState() },
		{ PvPPausedState.StateName, new PvPPausedState() },
		{ PvPGracePeriodState.StateName, new PvPGracePeriodState() },
		{ PvPHarvestableState.StateName, new PvPHarvestableState() },
		{ PvPOnCooldownState.StateName, new PvPOnCooldownState() }
    };

    /// <summary>
    /// Null before Setup and after Teardown.
    /// </summary>
    private List<VFXBase> _trackedVFX = null;
    private List<AssetHandle<UnityEngine.Object>> _trackedHandles = null;
    /// <summary>
    /// One-shot callback invoked and cleared at the end of Init.
    /// </summary>
    private System.Action _loadComplete = null;
    /// <summary>
    /// Disposed through the preload manager in Init.
    /// </summary>
    private PreloadTask _preloadNodePartsTask;
}
