/*
 * Satisfies IEventListener and IBattleSim with empty bodies, so nothing is simulated and
 * HandleEvent reports every event as unhandled by returning false.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChoreographyToolSimHandle : IEventListener, IBattleSim
{
    public void Setup(RalveRen app, BattleInstance battleInstance, List<string> attackerMoves, List<string> defenderMoves, BattleModel battleModel)
    {

    }

    public void Update()
    {

    }

    public void Teardown()
    {

    }

    public bool HandleEvent(IEvent evt)
    {
        return false;
    }

    public void OnRecall()
    {

    }
}
