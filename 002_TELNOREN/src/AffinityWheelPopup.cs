/*
 * Popup that cycles the affinity wheel through damage types on a repeating app task, playing a
 * sound at each step; Setup starts the task and Teardown cancels it.
 */
using UnityEngine;

public sealed class AffinityWheelPopupData : IPopupData
{
    public RalveRen App;
}

public class AffinityWheelPopup : PopupBehaviour
{
    public AffinityWheelHub wheel;
    public long DeltaTime = 1;
    private int damageTypeIt;
    private float _time;

    private int _animationTaskIndex = -1;

    private RalveRen _app;

    private static readonly string UIKey = "rpg.affinitywheelpopup";

    public static string Show()
    {
        // Returns the popup manager's id for the queued popup, which the caller keeps to cancel it
        // later.
        return RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, new AffinityWheelPopupData { App = RalveRen.Instance });
    }

    protected override void Setup(IPopupData _data, bool permanent)
    {
        base.Setup(_data, permanent);

        var data = _data as AffinityWheelPopupData;
        if (data != null)
        {
            _app = data.App;

            //need to preconfigure with not attacker
            wheel.SetupDamageType(BattleManager.DamageType.DamageTypeA);
            // The index feeds 1 << index in WheelAnimation, counting down and wrapping from -1 to
            // 2, so successive ticks pass 1, 4, 2, 1 and so on to SetupDamageType.
            damageTypeIt = 0;

            _animationTaskIndex = _app.AddTask(WheelAnimation, DeltaTime, true);
        }
        else
        {
            Debug.LogError("Invalid data type " + (_data == null ? "<null>" : _data.GetType().ToString()) + " passed to " + GetType().Name);
        }
    }

    protected override void Teardown()
    {
        base.Teardown();

        // Cancels only when Setup scheduled a task, which it skips when the data is of the wrong
        // type.
        if (_animationTaskIndex != -1 && _app != null)
        {
           RalveRen.Instance.CancelTask(_animationTaskIndex);
        }

        _app = null;
    }

    private void WheelAnimation()
    {
        var dType = (BattleManager.DamageType)(1 << damageTypeIt);
        wheel.SetupDamageType(dType);

        --damageTypeIt;

        _app.GetUISoundManager().PlaySound("AbilityIcon");

        if (damageTypeIt < 0)
        {
            damageTypeIt = 2;
        }
    }
}
