using UnityEngine;

public class RoomUIController : BaseRoomUIController
{
    public static readonly string UIKey = "room.ui";

    /// <summary>
    /// Carries the room name and optional room data from Show to OnEnter.
    /// </summary>
    public class RoomUIParam
    {
        public string roomName;
        public object roomParam;
    }

    public static void Show(string roomName, object roomParam = null, bool attemptUIHistoryRollback = false)
    {
        UITransition transition = UITransitionManager.FadeOutInViaBlack;
        RoomUIParam param = new RoomUIParam {
            roomName = roomName, 
            roomParam = roomParam
        };

        // With rollback, the UI manager goes back to an existing room screen and gives it the new
        // param, or creates one; otherwise a new room screen is shown on top.
        if (attemptUIHistoryRollback)
        {
            RalveRen.Instance.GetUIManager().GoBackToUIWithNewDataOrCreate(
                RoomUIController.UIKey, // uiKey
                param, // uiParam
                UIGroupStack.ShowFlag.None, // flags
                60, // overlayImportance
                true, // rollbackHistory
                transition, 
                null, // finalBackCallback
                null, // onBack
                false, // destructiveHistoryRollback
                UISystem.TendrilFlag.None // tendrilFlag
            );
        }
        else
        {
            RalveRen.Instance.GetUIManager().Show(
                RoomUIController.UIKey, // uiKey
                param, // uiParam
                UIGroupStack.ShowFlag.None, // flags
                60, // overlayImportance
                transition, 
                null, // finalBackCallback=null, 
                null, // onBack=null, 
                false, // destructiveHistoryRollback=false, 
                UISystem.TendrilFlag.None, // tendrilFlag=UISystem.TendrilFlag.None, 
                null // onPopEnterCallback
            );
        }
    }

    public override void OnBackClicked()
    {
        // Asks the URL handler to go back past one room screen (n=1) with destructive rollback and
        // the same fade-through-black transition.
        RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack));
    }

    protected override void OnEnter(int direction, object param)
    {
        // OnEnter expects the param that Show builds; any other type makes the as-cast null, and
        // reading roomName then throws.
        RoomUIParam roomParams = param as RoomUIParam;
        SetRoom(roomParams.roomName, roomParams.roomParam);
    }
}
