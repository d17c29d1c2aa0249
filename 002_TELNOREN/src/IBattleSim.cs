/*
 * Battle simulation: Setup with the battle data and both sides' move lists, then Update, OnRecall
 * and Teardown.
 */
using System.Collections.Generic;

public interface IBattleSim
{
	void Setup(RalveRen app, BattleInstance battleInstance, List<string> attackerMoves, List<string> defenderMoves, BattleModel battleModel);

	void Update();

	void Teardown();

	void OnRecall();
}
