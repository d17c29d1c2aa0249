/*
 * Battle control bar that sets up each child button with the controller's event manager on enter.
 * Pause, fast-forward and auto presses go to BattleUIController.BattleControlToggle, and the
 * buttons then update from the toggle events.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleControlsHub : UIElement
{
    public static readonly string UIKey = "battle.controls";

    public List<BattleControlsButtonHub> Buttons;

    public class BattleControlsParams
    {
        public BattleUIController controller;
        public EventManager events;
        public bool[] initialState;
    }

    private BattleControlsParams _params = null;

    protected override void OnEnter(int direction, object param)
    {
        var controller = param as BattleUIController;
        // param must be the BattleUIController; anything else leaves controller null and this call
        // throws.
        _params = controller.GetBattleControlsParams();

        for (var i = 0; i < Buttons.Count; i++)
        {
            var button = Buttons[i];
            // initialState is indexed by the enum value of each button's ControlType, so it must
            // be longer than the largest value in use.
            button.Setup(_params.events, _params.initialState[(int)button.ControlType]);
        }
    }

    protected override void OnExit(int direction)
    {
        for (var i = 0; i < Buttons.Count; i++)
        {
            Buttons[i].Teardown();
        }
    }

    public override void OnBack()
    {
        // The back action is treated as a pause press.
        OnPause();
    }

    public void OnPause()
    {
        _params.controller.BattleControlToggle(BattleUIController.BattleControl.Pause);
    }

    public void OnFastForward()
    {
        _params.controller.BattleControlToggle(BattleUIController.BattleControl.FastForward);
    }

    public void OnAuto()
    {
        _params.controller.BattleControlToggle(BattleUIController.BattleControl.Auto);
    }
}
