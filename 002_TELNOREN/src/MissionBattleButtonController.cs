/*
 * Holds references to a battle button and its name label, plus a battle ID that only this class
 * can set.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionBattleButtonController : MonoBehaviour
{
    public UIButton BattleButton;
    public UILabel BattleName;

    public string BattleId
    {
        get;
        private set;
    }

    public void Setup(MapPanelPvEV2UIController mapController, string battleText, string battleId, List<Currency> cost, bool enableButton)
    {
    }
}
