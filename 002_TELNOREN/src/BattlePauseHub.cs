/*
 * Pause popup whose recall button triggers the battle's recall event for the attacker faction and
 * then closes.
 */
using UnityEngine;


public class BattlePauseHub : PopupBehaviour
{
    public static readonly string UIKey = "battle.pause";

    public class BattlePauseUIParams : IPopupData
    {
        public EventManager events;
    }

    private BattlePauseUIParams _params = null;

    protected override void Setup(IPopupData _data, bool _permanent)
    {
        _params = _data as BattlePauseUIParams;
    }

    public void OnRecall()
    {
        DebugUtils.Assert(_params != null, "No BattlePauseUIParams were given to the popup");

        if (_params != null)
        {
            _params.events.TriggerEvent(new ObjectEvent(BattleManager.TriggerRecallEvent, BattleManager.AttackerFactionID));
        }

        // Closes even when no parameters were given, so the popup can still be dismissed.
        Close();
    }
}
