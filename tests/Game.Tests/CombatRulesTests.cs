using System.Collections.Generic;
using Xunit;

/// <summary>
/// Rules of the turn-based combat that hold without a running battle: move cooldowns against the
/// turn events, modifier values, and the superteam's leader slot.
/// </summary>
public class CombatRulesTests
{
	private static MoveInstance MakeSelectedMove(int cooldown, int initialCooldown)
	{
		MoveModel model = new MoveModel();
		model.Setup();
		model.Id = "test_move";
		model.Cooldown = cooldown;
		model.ExecutionType = MoveExecutionType.Selected;
		model.InstigatorType = MoveInstigatorType.Self;

		MoveInstance move = new MoveInstance();
		move.Setup(model, null, initialCooldown);
		return move;
	}

	private static MoveExecutionInfo TurnEvent(CombatantInstance owner, CombatantInstance instigator, MoveExecutionType type, bool ignoreCooldown = false)
	{
		MoveExecutionInfo execInfo = new MoveExecutionInfo();
		execInfo.Setup(owner, new List<CombatantInstance>(), owner, null, instigator, owner, type, ignoreCooldown);
		return execInfo;
	}

	[Fact]
	public void CooldownCountsDownOnlyWhenItsOwnersTurnBegins()
	{
		CombatantInstance owner = new CombatantInstance();
		CombatantInstance other = new CombatantInstance();
		MoveInstance move = MakeSelectedMove(3, 2);

		move.TickUpdate(MoveExecutionType.BeginTurn, TurnEvent(owner, other, MoveExecutionType.BeginTurn));
		Assert.Equal(2, move.CurrentCooldown);

		move.TickUpdate(MoveExecutionType.EndTurn, TurnEvent(owner, owner, MoveExecutionType.EndTurn));
		Assert.Equal(2, move.CurrentCooldown);

		move.TickUpdate(MoveExecutionType.BeginTurn, TurnEvent(owner, owner, MoveExecutionType.BeginTurn));
		move.TickUpdate(MoveExecutionType.BeginTurn, TurnEvent(owner, owner, MoveExecutionType.BeginTurn));
		move.TickUpdate(MoveExecutionType.BeginTurn, TurnEvent(owner, owner, MoveExecutionType.BeginTurn));
		Assert.Equal(0, move.CurrentCooldown);
	}

	[Fact]
	public void ACoolingMoveRunsOnlyWhenTheExecutionIgnoresCooldowns()
	{
		CombatantInstance owner = new CombatantInstance();
		MoveInstance move = MakeSelectedMove(2, 1);

		Assert.False(move.CanExecute(TurnEvent(owner, owner, MoveExecutionType.Selected)));
		Assert.True(move.CanExecute(TurnEvent(owner, owner, MoveExecutionType.Selected, true)));

		move.AdjustCooldown(-1);
		Assert.True(move.CanExecute(TurnEvent(owner, owner, MoveExecutionType.Selected)));
		// A move of the Self instigator type does not answer someone else's event.
		Assert.False(move.CanExecute(TurnEvent(owner, new CombatantInstance(), MoveExecutionType.Selected)));
	}

	[Fact]
	public void StatModifierAddsChildValuesOnTheSameStat()
	{
		Modifier modifier = ModifierFactory.LoadModifier(Json.Parser.Parse(
			"{\"Type\":\"StatModifier\",\"Stat\":\"Strength\",\"Value\":10,\"ScoringType\":\"Flat\",\"Modifiers\":[" +
			"{\"Type\":\"StatModifier\",\"Stat\":\"Strength\",\"Value\":5,\"ScoringType\":\"Flat\"}," +
			"{\"Type\":\"StatModifier\",\"Stat\":\"Agility\",\"Value\":7,\"ScoringType\":\"Flat\"}]}"), null);

		StatModifier statModifier = Assert.IsType<StatModifier>(modifier);
		Assert.Equal(HeroStat.Strength, statModifier.GetStat());
		Assert.Equal(15f, statModifier.GetValue(new MoveExecutionInfo()));
		Assert.Equal(10f, statModifier.GetValue());
	}

	[Fact]
	public void OnlyTheLeaderSlotCarriesTheLeaderRole()
	{
		SuperteamInstance team = new SuperteamInstance();
		team.Load(Json.Parser.Parse(
			"[{\"characterId\":\"hero_a\",\"teamPosition\":0,\"teamName\":\"Squad\"}," +
			"{\"characterId\":\"hero_b\",\"teamPosition\":2}]"), 1);

		Assert.Equal("Squad", team.Name);
		Assert.Equal(2, team.GetActiveCharacterCount());
		Assert.Equal(SuperteamInstance.SuperteamMemberRole.TeamLeader, team.GetRoleFlags("hero_b", 2));
		Assert.Equal(SuperteamInstance.SuperteamMemberRole.Any, team.GetRoleFlags("hero_a", 2));

		// Moving a hero to another slot empties its old one.
		team.AddCharacter("hero_a", 2);
		Assert.Equal(-1, team.GetIndexForCharacter("hero_b"));
		Assert.Equal(2, team.GetIndexForCharacter("hero_a"));
		Assert.Equal(1, team.GetActiveCharacterCount());
	}
}
