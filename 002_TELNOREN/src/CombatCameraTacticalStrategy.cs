/*
 * Places the camera at the selected encounter layout's camera node on entry and layers camera
 * shakes on top as a position offset. While active it listens for shake and animation-speed
 * events: each shake event becomes a CameraShakeEvent built from whatever data it carries, and the
 * speed events set a rate and a modifier. CameraUpdate advances every running shake by deltaTime
 * times rate and modifier, sums their offsets, drops finished ones and writes the sum to
 * TargetPositionOffset. OnExitMode detaches the listeners added on entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatCameraTacticalStrategy : CombatCameraStrategy, IEventListener
{
    private EncounterNodes _encounterNodes;
    /// <summary>
    /// Running shakes; each one is removed once its Update reports completion.
    /// </summary>
    private List<CameraShakeEvent> _shakeEvents = new List<CameraShakeEvent>();
    private float _animationSpeed = 1f;
    private float _animationSpeedModifier = 1f;
    public override CombatCameraStrategyKey Key => CombatCameraStrategyKey.Tactical;

    public void Start()
    {
        _encounterNodes = FindObjectOfType<EncounterNodes>();
    }

    public override void OnEnterMode(object param)
    {
        if (_encounterNodes != null)
        {
            TacticalEncounterLayout encounterLayout = _encounterNodes.SelectedLayout;
            if (encounterLayout != null)
            {
                AlignCameraToNode(_camera, encounterLayout.GetCameraNode());
            }
        }
        // Listeners are added and the speed is read only when the global instance exists.
        if (RalveRen.Instance != null)
        {
            BattleManager battleManager = RalveRen.Instance.GetBattleManager();
            EventManager eventManager = RalveRen.Instance.GetEventManager();
            _animationSpeed = battleManager.BattleModel.GetPlayerCalculatedAnimationSpeed();
            eventManager.AddListener(this, global::CombatCamera.CameraShakeEvent);
            eventManager.AddListener(this, BattleModel.CombatAnimationSpeedChangeEventName);
            eventManager.AddListener(this, BattleModel.CombatAnimationSpeedApplyModifierEventName);
        }
    }

    public void AlignCameraToNode(CombatCamera cam, TacticalCameraNode node)
    {
        Transform t = node.transform;

        cam.TargetPosition = t.position;
        cam.TargetUp = t.up;
        cam.TargetForward = t.forward;
        cam.TargetNearPlane = node.nearPlane;
        cam.TargetFarPlane = node.farPlane;
        cam.TargetFoV = node.fov;
    }

    public bool HandleEvent(IEvent evt)
    {
        string eventName = evt.GetName();
        if (eventName == global::CombatCamera.CameraShakeEvent)
        {
            object data = evt.GetData();
            
            // Data may be a full ShakeData, a float strength, a Vector3 of per-axis strengths, or
            // anything else, which falls back to a default ShakeData.
            if (data is ChoreographyNodeCameraShake.ShakeData)
            {
                
                _shakeEvents.Add(new CameraShakeEvent(data as ChoreographyNodeCameraShake.ShakeData));
            }
            else if (data is float)
            {
                ChoreographyNodeCameraShake.ShakeData shakeData = new ChoreographyNodeCameraShake.ShakeData();
                // Only strength is set; every other field keeps ShakeData's defaults.
                shakeData.strength = (float) data;

               
                _shakeEvents.Add(new CameraShakeEvent(shakeData));
            }
            else if (data is Vector3)
            {
                Vector3 strength = (Vector3)data;
                ChoreographyNodeCameraShake.ShakeData shakeData = new ChoreographyNodeCameraShake.ShakeData();
                // The strongest axis becomes the vibration direction and the larger of the other
                // two, as a fraction of it, becomes instability; e.g. (2, 1, 0.5) gives
                // Vector3.right with instability 0.5.
                if (strength.x > strength.y && strength.x > strength.z)
                {
                    shakeData.vibrationalDirection = Vector3.right;
                    float maxInstability = Mathf.Max(strength.y, strength.z);
                    shakeData.instability = maxInstability / strength.x;
                }
                else if (strength.y > strength.z) // the order of this if-else statement is crucial how we determine instability.
                {
                    // On a tie for largest, e.g. (1, 1, 0), x fails its strict test, so y wins
                    // here with instability 1.
                    shakeData.vibrationalDirection = Vector3.up;
                    float maxInstability = Mathf.Max(strength.x, strength.z);
                    shakeData.instability = maxInstability / strength.y;
                }
                else
                {
                    shakeData.vibrationalDirection = Vector3.forward;
                    float maxInstability = Mathf.Max(strength.x, strength.y);
                    shakeData.instability = maxInstability / strength.z;  
                }

                // Overall strength is the vector length; for (2, 1, 0.5) that is about 2.29.
                shakeData.strength = strength.magnitude;
                _shakeEvents.Add(new CameraShakeEvent(shakeData));
            }
            else
            {

                ChoreographyNodeCameraShake.ShakeData shakeData = new ChoreographyNodeCameraShake.ShakeData();

                _shakeEvents.Add(new CameraShakeEvent(shakeData));

                // no information was sent for us to interpret.
            }
            // Only shake events report as handled; speed events fall through to false.
            return true;
        }
        else if (eventName == BattleModel.CombatAnimationSpeedChangeEventName)
        {
            // Speed events must carry a float, or this cast throws.
            _animationSpeed = (float)evt.GetData();
        }
        else if (eventName == BattleModel.CombatAnimationSpeedApplyModifierEventName)
        {
            _animationSpeedModifier = (float)evt.GetData();
        }
        return false;
    }
    public override void OnExitMode()
    {
        if (RalveRen.Instance != null)
        {
            EventManager eventManager = RalveRen.Instance.GetEventManager();
            eventManager.DetachListener(this, global::CombatCamera.CameraShakeEvent);
            eventManager.DetachListener(this, BattleModel.CombatAnimationSpeedChangeEventName);
            eventManager.DetachListener(this, BattleModel.CombatAnimationSpeedApplyModifierEventName);
        }
    }

    public void ClearShake()
    {
        _shakeEvents.Clear();
    }
    public override void CameraUpdate()
    {
        Vector3 shakeLoc = Vector3.zero;

        // Shakes run on animation time: rate 2 with modifier 0.5 advances them at real-time speed.
        float targetAnimationRate = _animationSpeed * _animationSpeedModifier * Time.deltaTime;
        
        
        // Stepping i and ii back after a removal keeps the next shake from being skipped; a
        // finishing shake's offset for that frame is still added.
        for (int i = 0, ii = _shakeEvents.Count; i < ii; i++)
        {
            bool isComplete = _shakeEvents[i].Update((targetAnimationRate), ref shakeLoc);
            if (isComplete)
            {
                _shakeEvents.RemoveAt(i);
                i--;
                ii--;
            }
        }

        // Once no shakes remain, the summed offset is zero and the camera offset returns to zero.
        if (shakeLoc != _camera.TargetPositionOffset)
        {
            _camera.TargetPositionOffset = shakeLoc;
        }
    }
}
