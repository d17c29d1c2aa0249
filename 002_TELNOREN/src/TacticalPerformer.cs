/*
 * Represents one combatant on the battlefield. Setup places the object at its configured origin,
 * claims a character model through the shared controller and parents the model underneath, then
 * subscribes to global events for animation speed, death, revival and cinematic cameras. Movement
 * takes two steps: RequestMoveTo stores a pending point and facing, and RequestMoveToNext applies
 * them to the transform. Cinematic camera events drive visibility, and dead defenders and loading
 * performers are kept hidden. Teardown detaches the listeners and releases the model back to the
 * controller.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class TacticalPerformer : MonoBehaviour, IEventListener
{
	/// <summary>
	/// Settings fixed at spawn time. The origin point and facing form the home pose that
	/// ResetOrigin returns to, and the shadow setting selects which shadow component is used.
	/// </summary>
	public class PerformerConfig
	{
		private string _combatantID;
		private int _factionID;
		private Vector3 _originPoint;
		private Vector3 _originFacing;
		private CharacterViewData.CharacterViewEntry _viewEntry;
		private int _shadowSetting;


		public PerformerConfig(string combatantID, int factionID, Vector3 originPoint, Vector3 originFacing, CharacterViewData.CharacterViewEntry viewEntry, int shadowSetting)
		{
			_combatantID = combatantID;
			_factionID = factionID;
			_originPoint = originPoint;
			_originFacing = originFacing;
			_viewEntry = viewEntry;
			_shadowSetting = shadowSetting;
		}

		public string CombatantID { get { return _combatantID; } }
		public int FactionID { get { return _factionID; } }
		public Vector3 OriginPoint { get { return _originPoint; } }
		public Vector3 OriginFacing { get { return _originFacing; } }
		public CharacterViewData.CharacterViewEntry ViewEntry { get { return _viewEntry; } }
		public int ShadowSetting { get { return _shadowSetting; } }
	}




	private HeroPerformersUC _performersController;
	private PerformerConfig _performerConfig;
	private CharacterAnimationController _animController;
	private GameObject _character;
	/// <summary>
	/// Loading until SetupCharacterModel finishes, then Normal; Die and Revive switch between Dead
	/// and Normal.
	/// </summary>
	private PerformerState _state;


	public PerformerConfig Config { get { return _performerConfig; } }
	/// <summary>
	/// True in every state except Loading, so a dead performer still counts as loaded.
	/// </summary>
	public bool IsLoaded { get { return _state != PerformerState.Loading; } }
	public bool IsDead { get { return _state == PerformerState.Dead; } }
	public PerformerState State { get { return _state; } }



	/// <summary>
	/// The pose that RequestMoveToOrigin returns to. Unlike the config origin, other code can
	/// change it.
	/// </summary>
	public Vector3 CurrentOriginPoint { get; set; }
	public Vector3 CurrentOriginFacing { get; set; }


	/// <summary>
	/// Pending pose written by RequestMoveTo and applied only by RequestMoveToNext.
	/// </summary>
	public Vector3 NextOriginPoint { get; private set; }
	public Vector3 NextOriginFacing { get; private set; }




	/// <summary>
	/// The animation controller must be fetched before SetupCharacterModel, which calls Load on it.
	/// The model is claimed synchronously, so the state is already Normal when Setup returns.
	/// </summary>
	public void Setup(
		PerformerConfig performerConfig,
		HeroPerformersUC performersController)
	{
		_performerConfig = performerConfig;
		_performersController = performersController;

		CurrentOriginPoint = _performerConfig.OriginPoint;
		CurrentOriginFacing = _performerConfig.OriginFacing;

		transform.position = CurrentOriginPoint;
		transform.rotation = Quaternion.LookRotation(CurrentOriginFacing);


		_animController = GetComponent<CharacterAnimationController>();
		float speed = _performersController.GetCalculatedAnimationSpeed();
		_animController.SetAnimationSpeed(speed);



		_character = null;
		_state = PerformerState.Loading;

		SetupCharacterModel();

		
		// Listeners are registered on the application-wide event manager, and Teardown detaches
		// them from that same manager.
		EventManager em = RalveRen.Instance.GetEventManager();
		em.AddListener(this, BattleModel.CombatAnimationSpeedChangeEventName);
		em.AddListener(this, BattleModel.CombatAnimationSpeedApplyModifierEventName);
		em.AddListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
		em.AddListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
		em.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
		em.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
	}

	public void Teardown()
	{
		// If the application instance is already gone, listener removal is skipped but the model
		// is still released.
		RalveRen app = RalveRen.Instance;

		if (app != null)
		{
			EventManager em = app.GetEventManager();
			em.DetachListener(this, BattleModel.CombatAnimationSpeedChangeEventName);
			em.DetachListener(this, BattleModel.CombatAnimationSpeedApplyModifierEventName);
			em.DetachListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
			em.DetachListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
			em.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
			em.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
		}

		if (_character != null)
		{
			// Unparenting before release keeps the model from being destroyed along with this
			// object's GameObject.
			_character.transform.parent = null;
			_performersController.ReleaseCharacterModel(_character);
			_character = null;
		}

		_performerConfig = null;
		_performersController = null;
	}
	
	/// <summary>
	/// Always returns false. Death and revive events apply only when their combatant ID matches
	/// this performer.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		string Name = evt.GetName();

		if (Name == BattleModel.CombatAnimationSpeedChangeEventName || Name == BattleModel.CombatAnimationSpeedApplyModifierEventName)
		{
			float speed = _performersController.GetCalculatedAnimationSpeed();
			_animController.SetAnimationSpeed(speed);
		}
		else if (Name == ChoreographyNodeApplyDamage.CharacterDiedEvent)
		{
			ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData eventData = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
			if (eventData.CombatantID == _performerConfig.CombatantID)
			{
				Die();
			}
		}
		else if (Name == ChoreographyNodeApplyDamage.CharacterRevivedEvent)
		{
			ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData eventData = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
			if (eventData.CombatantID == _performerConfig.CombatantID)
			{
				Revive();
			}
		}
		else if (Name == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent)
		{
			// During a cinematic this performer stays visible only if it is the source or one of
			// the targets; when the cinematic ends, every performer is asked to show again.
			bool newVisibility = false;
			CinematicCameraStartEventData cineData = evt.GetData() as CinematicCameraStartEventData;
			newVisibility |= cineData.sourcePerformerID == _performerConfig.CombatantID;
			newVisibility |= cineData.targetPerformerIDs.Contains(_performerConfig.CombatantID);
			AttemptVisibilityChange(newVisibility);
		}
		else if (Name == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent)
		{
			AttemptVisibilityChange(true);
		}

		return false;
	}

	/// <summary>
	/// Coroutine that waits one frame at a time until the model's material override link reports it
	/// is set up, then sets up its VFX. Without that component it ends at once.
	/// </summary>
	private IEnumerator SetupVFX()
	{
		MaterialOverrideLink mol = _character.GetComponentInChildren<MaterialOverrideLink>();

		if (mol != null)
		{
			while (!mol.IsSetup)
			{
				yield return null;
			}

			mol.SetupVFX();
		}
	}

	/// <summary>
	/// Turns all three shadow components off, then acts on the setting: 1 enables and sets up the
	/// blob shadow, 2 the sphere shadow, and 3 runs the slot setup while leaving the slot disabled.
	/// Zero or any other value leaves every shadow off. Each component is read without a null
	/// check.
	/// </summary>
	private void SetupSupportedShadows(GameObject o)
	{
		BlobShadow blobShadow = o.GetComponent<BlobShadow>();
		SphereShadow sphereShadow = o.GetComponent<SphereShadow>();
		ShadowSlot slot = o.GetComponent<ShadowSlot>();

		blobShadow.enabled = false;
		sphereShadow.enabled = false;
		slot.enabled = false;

		if (_performerConfig.ShadowSetting != 0)
		{
			// using fixed values since we cannot reference them in this assembly
			switch (_performerConfig.ShadowSetting)
			{
				case 1:
					// blob shadows
					blobShadow.enabled = true;
					blobShadow.Setup();
					break;
				case 2:
					// spheric shadows
					sphereShadow.enabled = true;
					sphereShadow.Setup();
					break;
				case 3:
					// shadow slots disabled, cannot support
					slot.enabled = false;
					slot.SetupShadowSlot();
					break;
				default:
					// ignore, HQ shadows are not supported
					break;
			}
		}
	}

	/// <summary>
	/// The model sits at this object's local origin with a scale of at least 1; ModelScale 0.5
	/// becomes 1 and 2 stays 2. Child layers are set to match this object's layer.
	/// </summary>
	private void SetupCharacterModel()
	{
		_character = _performersController.ClaimCharacterModelByCombatantID(_performerConfig.CombatantID);
		DebugUtils.Assert(_character != null, "Unable to find Character ", _performerConfig.CombatantID, " for model ", _performerConfig.ViewEntry.ModelPrefabAsset);

		Transform t = _character.transform;
		t.parent = transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one * Mathf.Max(1, _performerConfig.ViewEntry.ModelScale);

		NGUITools.SetChildLayer(transform, gameObject.layer);
		// For defenders only, VFX setup runs as a coroutine and SetRingEnabled(false) is broadcast
		// to this object and its children.
		if(_performerConfig.FactionID == BattleManager.DefenderFactionID)
		{
			StartCoroutine(SetupVFX());
			_character.transform.parent.BroadcastMessage("SetRingEnabled", false, SendMessageOptions.DontRequireReceiver); //Turn off Ring under Character.
		}

		if (_animController != null)
		{
			_animController.Load();
		}

		SetupSupportedShadows(gameObject);
		_state = PerformerState.Normal;
	}

	/// <summary>
	/// Dead defenders and loading performers are hidden whatever is requested, while dead attackers
	/// follow the request.
	/// </summary>
	public void AttemptVisibilityChange(bool visibility)
	{
		// special case: defender is dead, or performer is still loading
		if ((_state == PerformerState.Dead && _performerConfig.FactionID == BattleManager.DefenderFactionID) || _state == PerformerState.Loading)
		{
			SetVisibility(false);
			return;
		}

		// all other normal cases
		SetVisibility(visibility);
	}

	public void SetVisibility(bool visibility)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so calls
		// that arrive after destruction stop here.
		if (this == null)
		{
			return;
		}

		if (_character != null)
		{
			// Renderers are collected on every call, so parts added to the model later are
			// included.
			Renderer[] renderers = _character.GetComponentsInChildren<Renderer>();
			for (int i = 0, l = renderers.Length; i < l; ++i)
			{
				Renderer r = renderers[i];
				r.enabled = visibility;
			}
		}

		// Shadows are toggled by a message to components on this object; a missing receiver is not
		// an error.
		SendMessage("SetShadowVisible", visibility, SendMessageOptions.DontRequireReceiver);
	}

	private void Die()
	{
		_state = PerformerState.Dead;
	}

	private void Revive()
	{
		_state = PerformerState.Normal;
	}

	/// <summary>
	/// Resets both the current and pending pose to the config origin without moving the transform;
	/// a later RequestMoveToNext or RequestMoveToOrigin applies it.
	/// </summary>
	public void ResetOrigin()
	{
		CurrentOriginPoint = _performerConfig.OriginPoint;
		CurrentOriginFacing = _performerConfig.OriginFacing;

		NextOriginPoint = CurrentOriginPoint;
		NextOriginFacing = CurrentOriginFacing;
	}

	/// <summary>
	/// The current animation speed is applied before the cross-fade is triggered.
	/// </summary>
	public void RequestAnimationState(AnimationAction action, float crossFadeDuration)
	{
		float speed = _performersController.GetCalculatedAnimationSpeed();
		_animController.SetAnimationSpeed(speed);
		_animController.TriggerAction(new CrossFade(action, crossFadeDuration ));
	}

	public void RequestMoveTo(Vector3 position, Vector3 facing)
	{
		NextOriginPoint = position;
		NextOriginFacing = facing;
	}

	public void RequestMoveToNext()
	{
		transform.position = NextOriginPoint;
		transform.rotation = Quaternion.LookRotation(NextOriginFacing);
	}

	public void RequestMoveToOrigin()
	{
		transform.position = CurrentOriginPoint;
		transform.rotation = Quaternion.LookRotation(CurrentOriginFacing);
	}
}
