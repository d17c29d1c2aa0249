using UnityEngine;

/// <summary>
/// Button that shows the on or off background for one battle control and follows toggle events for
/// that control only.
/// </summary>
public class BattleControlsButtonHub : MonoBehaviour, IEventListener
{
    public BattleUIController.BattleControl ControlType = BattleUIController.BattleControl.Auto;
    public UIButton bgSprite;
    public UISprite iconSprite;

    public string BgOnSpriteName;
    public string BgOffSpriteName;

    private EventManager _events;

    public void Setup(EventManager events, bool initialState)
    {
        _events = events;
        if (_events != null)
        {
            _events.AddListener(this, BattleUIController.BattleControlToggleEventName);
        }

        SetVisible(true, false);
        // The initial state is applied directly, because no toggle event has fired yet when the
        // button is set up.
        Toggle(initialState);
    }

    public void Teardown()
    {
        if (_events != null)
        {
            _events.DetachListener(this, BattleUIController.BattleControlToggleEventName);
            _events = null;
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if (name.Equals(BattleUIController.BattleControlToggleEventName))
        {
            var parms = evt.GetData() as BattleUIController.BattleControlEventData;
            if (parms != null && parms.control == ControlType)
            {
                Toggle(parms.newState);
            }
        }

        return false;
    }

    public void Toggle(bool on)
    {
        bgSprite.SetSpriteName(on ? BgOnSpriteName : BgOffSpriteName);
    }

    //if just playing with the UI you need to set force
    //otherwise it will default to changing the transparency over a certain time
    //which can mess you up if you dont know how to tweak the times
    private void SetVisible(bool visible, bool force = false)
    {
        float targetAlpha = visible ? 1f : 0f;
        TweenAlpha.Begin(gameObject, force ? -1f : .14f, targetAlpha);
    }
}
