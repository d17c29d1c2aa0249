/*
 * Keeps one visual effect playing at a reference object's position. PlayEffect stores the name and
 * asks the app's VFX manager to create the effect; OnVFXLoaded then ends any previous effect,
 * starts the new one and calls the optional callback.
 */
using UnityEngine;

public class VFXCoordinator
{
    RalveRen _app;
    string _currentEffectName;
    VFXBase _currentEffect;
    GameObject _reference;

    public VFXCoordinator(RalveRen app, GameObject referenceObject)
    {
        _app = app;
        _reference = referenceObject;
    }

    public void PlayEffect(string name, System.Action< VFXBase > onCreate = null)
    {
        // A repeat request for the current name is ignored.
        if (name.Equals(_currentEffectName))
            return;
        
        _currentEffectName = name;
        _app.GetVFXManager().CreateEffect<VFXBase>(name, OnVFXLoaded, onCreate);
    }

    void OnVFXLoaded(VFXBase fx, object param)
    {        
        // StopEffect clears the name, so it is saved and restored around the call.
        string loadingName = _currentEffectName;
        StopEffect();
        _currentEffectName = loadingName;

        _currentEffect = fx;
        fx.SetAttactmentPoints(null, null);
        Vector3 position = _reference.transform.position;

        fx.StartEffect(position, Vector3.zero);

        // The onCreate callback from PlayEffect arrives here as param.
        if (param is System.Action<VFXBase>)
            (param as System.Action<VFXBase>)(fx);
    }

    public void StopEffect()
    {
        if (_currentEffect != null)
        {
            _currentEffect.EndEffect();
            _currentEffect = null;
        }
        _currentEffectName = null;
    }


}
