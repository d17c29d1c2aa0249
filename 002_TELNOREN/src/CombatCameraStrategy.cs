/*
 * Base for camera behaviours chosen by Key; subclasses drive the camera that the write-only
 * CombatCamera property stores.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public abstract class CombatCameraStrategy : MonoBehaviour
{
    protected CombatCamera _camera;

    public abstract CombatCameraStrategyKey Key { get; }

    public abstract void CameraUpdate();

    public abstract void OnEnterMode(object param);

    public abstract void OnExitMode();

    public CombatCamera CombatCamera
    {
        set
        {
            this._camera = value;
        }
    }
}
