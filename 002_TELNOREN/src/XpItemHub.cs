/*
 * Refreshes an item's count label on three events. Setup subscribes to the shopping-cart, level-up
 * XP and general-update events and stores a callback. Any of these events calls UpdateXP, which
 * hands the stored item id and CountLabel to that callback. Teardown unsubscribes from the same
 * manager and drops the callback. The id comes from OnDataSet, which reads it from an
 * ItemRewardIconHub param.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XpItemHub : MonoBehaviour, IEventListener
{
    public UILabel CountLabel;

    // binding lambdas
    Action<string, UILabel> _onCountChange;

    // Event name constants
    const string
			ShoppingCartUpdateEvent = "UpdateShoppingCart",
			LevelUpApplyXp = "LevelUpApplyXP";

    private string _protoID;
    private EventManager _eventManager;

    public void Setup(EventManager eventManager, Action<string, UILabel> onCountChange)
    {
        _eventManager = eventManager;
        _eventManager.AddListener(this, ShoppingCartUpdateEvent);
        _eventManager.AddListener(this, LevelUpApplyXp);
        _eventManager.AddListener(this, "GeneralUpdate");
        _onCountChange = onCountChange;
    }

    public void Teardown()
    {
        _eventManager.DetachListener(this, ShoppingCartUpdateEvent);
        _eventManager.DetachListener(this, LevelUpApplyXp);
        _eventManager.DetachListener(this, "GeneralUpdate");

        _eventManager = null;
        _onCountChange = null;
    }

    void OnDataSet(object param)
    {
        ItemRewardIconHub hub = param as ItemRewardIconHub;
        _protoID = hub.ProtoID;
    }

    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == ShoppingCartUpdateEvent || evt.GetName() == LevelUpApplyXp || evt.GetName() == "GeneralUpdate")
        {
            UpdateXP();
        }
        return false;
    }
    /// <summary>
    /// A null or empty filter refreshes any hub, and a non-empty one refreshes only the hub whose
    /// id matches; HandleEvent always passes no filter.
    /// </summary>
    public void UpdateXP(string filter = null)
    {
        if (string.IsNullOrEmpty(filter) || filter == _protoID) // No filter, or filter matches this protoID
        {
            if (_onCountChange != null)
                _onCountChange(_protoID, CountLabel);
        }
    }

    static Dictionary<string, int> bmb;
}
