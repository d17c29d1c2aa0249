/*
 * Shows a spinning ring under the combatant whose turn begins, fading it out at the old position
 * before fading it in at the new one, with the hero or enemy material chosen by faction. Show
 * instantiates the prefab and subscribes it to battle events. HandleEvent turns those events into
 * SetVisible, SwapTo or a pending delete, and Update drives the fade, pulse, rotation and follow
 * each frame. A swap made while visible is queued in _nextAttachTo and applied only when the
 * fade-out completes. A battle-finish fade-out ends in Destroy, and OnDestroy then detaches the
 * listeners.
 */
using UnityEngine;

public class AbilitySelectRing : MonoBehaviour, IEventListener {
    public MeshRenderer ring;
    public Material heroMaterial;
    public Material enemyMaterial;
    public float rotateSpeed = 0.3f;
    public float fadeTime = 0.4f;
    public float pulsePeriod = 0.5f;
    public float pulseMag = 0.25f;

    private Transform _attachTo;
    private Transform _nextAttachTo;
    private int _nextFactionID = -1;

    public bool DebugStart;
    public bool DebugEnd;

    private float _fadeProgress = 0;
    private float _fadeDir = 1;
    private bool _isVisible;
    private bool _pendingDelete;
    private Color _c = Color.white;
    private Transform _localTransform;

    private MaterialPropertyBlock _propertyBlock;
    private int _Color;

    private EventManager _eventManager;
    private BattleModel _battleModel;

    public static void Show(EventManager eventManager, BattleModel battleModel) {
        UnityEngine.Object resource = Resources.Load(Files.combatantTargetRing);
        GameObject go = Instantiate(resource) as GameObject;
        AbilitySelectRing asr = go.GetComponent<AbilitySelectRing>();
        asr.Setup(eventManager, battleModel);
    }

    void Start() {
        _Color = Shader.PropertyToID("_Color");
        // Hides the ring instantly: forcing sets _fadeProgress to fadeTime, so Update skips the
        // fade branch and alpha stays 0.
        SetVisible(false, true);
        _localTransform = transform;
    }

    void OnDestroy() {
        Teardown();
    }

    private void Setup(EventManager eventManager, BattleModel battleMode) {
        _eventManager = eventManager;
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
        _eventManager.AddListener(this, BattleManager.CombatantBeginsTurnEventName);
        _eventManager.AddListener(this, BattleManager.BattleWillFinishEvent);
        _battleModel = battleMode;
    }

    private void Teardown() {
        if(_eventManager != null) {
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
            _eventManager.DetachListener(this, BattleManager.CombatantBeginsTurnEventName);
            _eventManager.DetachListener(this, BattleManager.BattleWillFinishEvent);
            _eventManager = null;
        }
        _battleModel = null;
    }

    void Update() {
        if(ring != null) {
            float dt = Time.deltaTime;

            if(_fadeProgress < fadeTime) {
                // The lerp runs from 1 - _fadeDir to _fadeDir, so a fade-in (_fadeDir 1) rises
                // from 0 to 1 and a fade-out (0) falls from 1 to 0. With fadeTime 0.4 and progress
                // 0.1, alpha is 0.25 when fading in and 0.75 when fading out.
                _c.a = Mathf.Clamp01(Mathf.Lerp(1.0f - _fadeDir, _fadeDir, _fadeProgress / fadeTime));
                _fadeProgress += dt;
                if(_fadeProgress >= fadeTime) {
                    _c.a = _fadeDir;

                    // Only the end of a fade-out acts here: a finishing battle destroys the ring,
                    // and otherwise a queued target is attached and faded in.
                    if(_fadeDir < 1.0f) {
                        if(_pendingDelete) {
                            Destroy(gameObject);
                        } else if(_nextAttachTo != null) {
                            _attachTo = _nextAttachTo;
                            this.Show(_nextFactionID == BattleManager.AttackerFactionID);

                            _nextAttachTo = null;
                            _nextFactionID = -1;
                        }
                    }
                }
            } else if(_isVisible) {
                // Once fully shown, alpha pulses around 1 - pulseMag with amplitude pulseMag, so
                // pulseMag 0.25 gives values from 0.5 to 1.0. pulsePeriod scales the sine's
                // argument.
                _c.a = 1.0f - pulseMag + Mathf.Sin(_fadeProgress * pulsePeriod) * pulseMag;
                _fadeProgress += dt;
            }

            if(_propertyBlock == null) {
                _propertyBlock = new MaterialPropertyBlock();
            }
            _propertyBlock.SetColor(_Color, _c);
            ring.SetPropertyBlock(_propertyBlock);
            // rotateSpeed is in turns per second: 0.3 gives 360 × 0.3 = 108 degrees per second.
            ring.transform.RotateAround(ring.transform.position, Vector3.up, 360.0f * rotateSpeed * dt);
        }

        // Follows the target every frame, so the ring stays under a moving performer.
        if(_attachTo != null && _localTransform != null) {
            _localTransform.position = _attachTo.position;
        }
    }

    private void Show(bool hero) {
        _fadeProgress = 0;
        _fadeDir = 1;
        _c.a = 0.0f;

        ring.material = hero ? heroMaterial : enemyMaterial;

        _isVisible = true;
    }

    private void Hide() {
        _fadeProgress = 0;
        _fadeDir = 0;
        _isVisible = false;
    }

    private void SetVisible(bool visible, bool force = false) {
        _fadeProgress = 0;
        _fadeDir = visible ? 1 : 0;
        _isVisible = visible;
        if(force) {
            _fadeProgress = fadeTime;
            _c.a = _fadeDir;
        }
    }

    /// <summary>
    /// If the ring is showing, the new target is queued and the ring fades out first. If it is
    /// hidden, the ring jumps to the target and fades in at once. A faction equal to
    /// BattleManager.AttackerFactionID selects the hero material.
    /// </summary>
    private void SwapTo(Transform nextAttachement, int faction) {
        if(_isVisible) {
            _nextAttachTo = nextAttachement;
            _nextFactionID = faction;
            Hide();
        } else {
            _attachTo = nextAttachement;
            this.Show(faction == BattleManager.AttackerFactionID);
            _nextAttachTo = null;
            _nextFactionID = -1;
        }
    }

    /// <summary>
    /// Camera cinematics hide or show the ring instantly. A new turn looks up the performer in the
    /// current layout and swaps the ring to it. Battle finish fades the ring out with a delete
    /// pending. Always returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt) {
        string eventName = evt.GetName();
        if(eventName == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent) {
            SetVisible(false, true);
        } else if(eventName == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent) {
            SetVisible(true, true);
        } else if(eventName == BattleManager.CombatantBeginsTurnEventName) {
            CombatantInstance inst = evt.GetData() as CombatantInstance;
            TacticalPerformer performer = _battleModel.GetPerformerByIdInCurrentLayout(inst.Id, false);
            this.SwapTo(performer.transform, inst.FactionID);
        } else if(eventName == BattleManager.BattleWillFinishEvent) {
            _pendingDelete = true;
            this.Hide();
        }
        return false;
    }
}
