/*
 * Shows one hero in a watchtower room that the player can spin and tap, and plays that hero's
 * ascension swap. Entering the room spawns the given character, or a default one, on the first
 * ambient spawn node and records the node's starting rotation. It then tweens the main camera to a
 * node picked by the hero's size, and input stays blocked from the spawn until that camera move
 * ends. RotateHero and Update share a countdown, so the hero eases back to its start rotation once
 * the player stops turning it. A RankUpBecomeALegend event starts a timed coroutine that swaps the
 * hero for its ascended model under a covering effect.
 */
#define DEBUG
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HeroesWatchtowerRoom : WatchtowerRoom, IEventListener
{
	public Transform largeHeroCameraNode;
	public Transform mediumHeroCameraNode;
	public GameObject bgDropQuad;
	/// <summary>
	/// Path searched under the object holding the CharacterAnimationController; GetHeroVFXPoint
	/// falls back to the spawn node when the path is not found.
	/// </summary>
	public static readonly string PathToChestNode = "Base_Ctrl_Reference/Base_Ctrl_ChestEndEffector";
	public static readonly string RoomName = "HeroesRoom";
	public CharacterProfileEffect _profileEffect;
	private AmbientSpawnNode _node;
	/// <summary>
	/// Captured on room entry before anything spawns; it is the target Update eases back to and is
	/// restored on exit and despawn.
	/// </summary>
	private Quaternion _heroStartRotation;
	/// <summary>
	/// Seconds left before the hero starts turning back; RotateHero resets it to rotateBackDelay on
	/// every drag.
	/// </summary>
	private float _heroReturnCountdown;
	private bool rotationSetup;
	/// <summary>
	/// Set by SpawnHero and cleared by the first TweenCamera call that follows, so each spawn moves
	/// the camera once.
	/// </summary>
	private bool _cameraShouldBeTweened;
	/// <summary>
	/// Hero size from the character's view entry; TweenCamera uses it to choose the camera node.
	/// </summary>
	private int _size;
	private static string vfxHidingAnimation = "VFX_Hero_Model_Swap_Flash";
	
	// Exposing some vars for flexibility
	public float heroRotationSpeed = 0.3f;
	public Vector3 iPadOffset = Vector3.zero;
	public float rotateBackDelay = 3.0f;
	public float heroReturnSpeed = 90.0f;
	
	protected override void OnSetup()
	{
		_app.GetEventManager().AddListener(this, "RankUpBecomeALegend");
	}
	
	protected override void OnTeardown()
	{
		_app.GetEventManager().DetachListener(this, "RankUpBecomeALegend");
		if(_profileEffect != null)
		{
			_profileEffect.Teardown();
		}
	}

	/// <summary>
	/// Returns the chest transform of the spawned model, or the spawn node if that path is missing,
	/// or null when no CharacterAnimationController sits under the node.
	/// </summary>
	public Transform GetHeroVFXPoint()
	{
		var charAnimController = _node.GetComponentInChildren<CharacterAnimationController>();
		if(charAnimController == null)
		{
			return null;
		}
		var target = charAnimController.gameObject;
		Transform child = target.transform.FindChild(PathToChestNode);
		if(child == null){
			child = _node.transform;
		}
		return child;
	}

	public void PlayFX(string effectName)
	{
		VFXManager vfxManager = RalveRen.Instance.GetVFXManager();
		// The effect is not attached; it is started and then moved to the node's position, so it
		// stays where it was created.
		vfxManager.CreateEffect<VFXBase>(effectName, delegate(VFXBase v, object param) {   	
			Transform heroTrans = _node.transform;
			v.SetAttactmentPoints(null, null);
			v.StartEffect(Vector3.zero, Vector3.zero);
			v.transform.position = heroTrans.position;
		});
	}
	public void PlayFXOnBone(string effectName, string boneName)
	{
		VFXManager vfxManager = RalveRen.Instance.GetVFXManager();
		vfxManager.CreateEffect<VFXBase>(effectName, delegate(VFXBase v, object param) {   	
			Transform boneTr = null;
			var charAnimController = _node.GetComponentInChildren<CharacterAnimationController>();
			if(charAnimController != null) {
				boneTr = charAnimController.GetBoneTransform(boneName);
			}
			// Falls back to the spawn node when there is no animation controller or the bone name
			// is not found.
			if(boneTr == null){
				boneTr = _node.transform;
			}
			v.SetAttactmentPoints(null, null);
			v.StartEffect(Vector3.zero, Vector3.zero);
			v.transform.position = boneTr.position;
		});
	}

	protected override IEnumerator RoomEnterCoroutine(object param)
    {
		HeroesWatchtowerRoomParams args = param as HeroesWatchtowerRoomParams;
		// Accepts null or a HeroesWatchtowerRoomParams; any other type fails the assert, and args
		// then stays null, so it is treated like null.
		DebugUtils.Assert(param == null || args != null, "Only HeroesWatchtowerRoomParams objects must be passed to HeroesWatchtowerRoom.");
		
		_node = ambientCharacterSpawnNodes[0].Node;
		
		CharacterInstance character = args == null ? null : args.CharacterInstance;

		// Recorded before spawning so that the rotate-back and exit restore aim at the node's own
		// resting rotation.
		_heroStartRotation = _node.transform.localRotation;

		if(character != null)
		{
			SpawnHero(character);

			string characterProtoId = character.ProtoID;

			_profileEffect.Setup(characterProtoId);
		}
		else
		{
			_spawner.SpawnDefault(_node);

			_profileEffect.Setup(string.Empty);
		}

		if(bgDropQuad != null)
		{
			bgDropQuad.SetActive(true);
		}
		
		_heroReturnCountdown = 0;
		rotationSetup = true;

        yield break;
    }

	protected override void OnRoomEntered()
	{
		TweenCamera();
	}

	protected override void OnRoomExited(WatchtowerRoom nextRoom) 
	{
		if(nextRoom == null || (nextRoom.roomName != "FusionRoom" && nextRoom.roomName != HeroesWatchtowerRoom.RoomName))
		{
			// Hero is removed only if we are not navigating to the FusionRoom or the HeroesRoom
			DespawnCharacter();
		}

		if(bgDropQuad != null)
		{
			bgDropQuad.SetActive(false);
		}

		// Restoring the rotation and clearing rotationSetup stops Update from turning the node
		// while the room is not open.
		_node.transform.localRotation = _heroStartRotation;
		rotationSetup = false;
	}
	
	public void DespawnCharacter()
	{
		_spawner.Despawn(_node);
		_node.transform.localRotation = _heroStartRotation;
	}

	public void SpawnHero(CharacterInstance character, Action<GameObject> action = null)
	{
		CharacterPrototype proto = character.GetPrototype();
		_size = character.ViewEntry.CharacterSize;
		_cameraShouldBeTweened = true;
		
		// This block is released by PopBlock in TweenCamera, either when the camera position tween
		// finishes or at once in its else branch.
		InputBlocker.PushBlock();
		
		// Runs after the spawner finishes; its TweenCamera call does nothing if OnRoomEntered has
		// already used up the tween flag.
		Action<GameObject> TweenAndAutoBind = (GameObject obj) =>
		{
			TweenCamera();
			
			CharacterAnimationController anim = _node.GetComponentInChildren<CharacterAnimationController>();
			if(anim)
			{
				// SendMessage with DontRequireReceiver hides the shadow without raising an error
				// when no component handles the message.
				anim.gameObject.SendMessage("SetShadowVisible", false, SendMessageOptions.DontRequireReceiver);
			}
			if(action != null)
			{
				action(obj);
			}
		};
		
		_spawner.Spawn(_app.GetAssetManager(), character, proto, _node, TweenAndAutoBind);
	}
	
	private void TweenCamera()
	{
		if(_cameraShouldBeTweened)
		{
			_cameraShouldBeTweened = false;
		
			if(this != null)
			{
				Transform heroCameraNode = null;
				// Size 1 uses the room's own camera node, size 3 the medium node and size 2 the
				// large node.
				switch(_size)
				{
					case 1:
						heroCameraNode = cameraNode.transform;
					break;
					case 3:
						heroCameraNode = mediumHeroCameraNode;
					break;
					case 2:
						heroCameraNode = largeHeroCameraNode;
					break;
				}
				
				Vector3 endPositionForCamera = heroCameraNode.position;
				// On 4:3 screens the offset is added; a node at (0, 2, -5) with an offset of (0,
				// 0, -1) sends the camera to (0, 2, -6).
				if(AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3)
				{
					endPositionForCamera += iPadOffset;
				}
				
				TweenPosition tPos = TweenPosition.Begin(UnityEngine.Camera.main.gameObject, 0.3f, endPositionForCamera);
				tPos.method = UITweener.Method.SmoothStep;
				// The true argument registers a one-shot handler, so the block pushed in SpawnHero
				// is popped exactly once, when the position tween ends.
				EventDelegate.Add(tPos.onFinished, delegate
				{
					InputBlocker.PopBlock();
				}, true);
				
				// Runs for the same 0.3 seconds as the position tween but has no callback;
				// releasing input depends only on the position tween.
				TweenRotation tRot = TweenRotation.Begin(UnityEngine.Camera.main.gameObject, 0.3f, heroCameraNode.rotation);
				tRot.method = UITweener.Method.SmoothStep;
			}
			else
			{
				InputBlocker.PopBlock();
			}
		}
	}

	public void SpawnPreviewHero(string assetName, string characterProtoId, Action<GameObject> afterSpawn)
	{
		_spawner.Spawn(_app.GetAssetManager(), characterProtoId, assetName, _node, afterSpawn);
	}
	
	void Update()
	{
		// With heroReturnSpeed 90 and a 0.02 s frame, the node turns back 1.8 degrees per frame,
		// so a 45 degree turn takes 0.5 s once the countdown has run out.
		if(_heroReturnCountdown > 0)
		{
			_heroReturnCountdown -= Time.deltaTime;
		}
		else if(rotationSetup && _node.transform.localRotation != _heroStartRotation)
		{
			_node.transform.localRotation = Quaternion.RotateTowards(_node.transform.localRotation, _heroStartRotation, Time.deltaTime * heroReturnSpeed);
		}
	}
	
	public void RotateHero(float amount)
	{
		// Turns the node about its up axis; a drag amount of 100 at the default speed of 0.3 gives
		// 30 degrees, and the return countdown restarts.
		_node.transform.Rotate(Vector3.up, amount * heroRotationSpeed);
		_heroReturnCountdown = rotateBackDelay;
	}
	
	public void TapHero()
	{
		_node.GetComponentInChildren<CharacterAnimationController>().anim.Play("HeroProfileTap");
	}

	/// <summary>
	/// Timeline: the start effect plays, then after 3 s animStart, then after 1.5 s the hiding
	/// effect. Inside the effect's callback the hero is despawned and the ascended model is
	/// spawned.
	/// </summary>
	public IEnumerator SwapHeroesWithAnimation(string characterProtoId, string newCharacterModelName, AnimationAction animStart, AnimationAction animEnd, Action animationEndCB)
	{
		PlayFX("VFX_AscensionStart");
		yield return TimeCache.WaitForSeconds(3f);

		CharacterAnimationController anim = _node.GetComponentInChildren<CharacterAnimationController>();
		anim.TriggerAction(new CrossFade(animStart));

		yield return TimeCache.WaitForSeconds(1.5f);

		RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>(vfxHidingAnimation,delegate(VFXBase vfx, System.Object param) 
		{
			// The hiding effect is attached to the node and kept running; PlayLegendaryAnimation
			// ends it after the new model has played its entry animations.
			vfx.SetAttactmentPoints(_node.transform, _node.transform);
			vfx.StartEffect(_node.transform.position, Vector3.zero);
			
			DespawnCharacter();

			SpawnPreviewHero(newCharacterModelName, characterProtoId, 
			delegate(GameObject obj) {
				// The end animation and animationEndCB run only when the spawn returns an object.
				if(obj != null)
				{
					StartCoroutine(PlayLegendaryAnimation(vfx, animEnd));
					if(animationEndCB != null)
					{
						animationEndCB();
					}
				}
			});
		});
	}
	/// <summary>
	/// Plays the end effect and animAfterSwapping, switches to IdleHeroic after 1 s, then ends the
	/// hiding effect 0.5 s later.
	/// </summary>
	public IEnumerator PlayLegendaryAnimation(VFXBase vfxToStop, AnimationAction animAfterSwapping)
	{
		PlayFX("VFX_AscensionEnd");

		CharacterAnimationController anim = _node.GetComponentInChildren<CharacterAnimationController>();
		anim.TriggerAction(new CrossFade(animAfterSwapping));

		yield return TimeCache.WaitForSeconds(1f);
		anim.TriggerAction(new CrossFade(AnimationAction.IdleHeroic));
		yield return TimeCache.WaitForSeconds(0.5f);

		vfxToStop.EndEffect();
	}
	
	public override bool SubclassHandleEvent(IEvent evt)
	{
		if(evt.GetName().Equals("RankUpBecomeALegend"))
		{
			HeroRankUpController rankupController = _app.GetHeroRankUpController();
			HeroSpawnLegendaryData eventData = evt.GetData() as HeroSpawnLegendaryData;
			// The ascended prefab is looked up from the rank-up controller using the event's
			// character proto id, then passed to the swap coroutine.
			string ascendedModelName = rankupController.GetAscendedCharacterModelPrefabAsset(eventData.characterProtoID);
			this.StartCoroutine(SwapHeroesWithAnimation(eventData.characterProtoID, ascendedModelName, AnimationAction.AscensionStart, AnimationAction.AscensionEnd, eventData.callbackAfterSpawn));
		}
		// Returns false for every event, including RankUpBecomeALegend.
		return false;
	}

	public override int PlayerLevelRequirement ()
	{
		return ROOM_HAS_NO_LEVEL_REQUIREMENT;
	}

	public override List<Currency> CostRequirement () 
	{
		return null;
	}
}
