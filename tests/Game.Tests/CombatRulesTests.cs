using System;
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

	/// <summary>
	/// The AI profile's roll picks only a move its mask allows: a masked-out special before an
	/// allowed one never takes the roll, and with nothing allowed the pick is Basic.
	/// </summary>
	[Fact]
	public void TheAIProfilePicksOnlyAMoveItsMaskAllows()
	{
		AIProfileData data = new AIProfileData();
		data.Setup();
		data.ReloadData(Json.Parser.Parse("{\"p\":[[0,0,0,0,5,5,0,0,0,0,0,0,0]]}"));
		AIProfileMask mask = new AIProfileMask { special = new bool[AIProfileData.SpecialActionCount] };

		Assert.Equal(CombatAbility.AbilityMoveType.Basic, data.EvaluateAIProfile("p", AISet.Basic, mask).moveType);
		mask.special[1] = true;
		for (int i = 0; i < 20; i++)
		{
			Assert.Equal(CombatAbility.AbilityMoveType.Special2, data.EvaluateAIProfile("p", AISet.Basic, mask).moveType);
		}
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

	/// <summary>
	/// Combatants built as a battle builds them (CombatantInstance.Setup from the profile's owned
	/// heroes, the game's speed threshold), in the booted game session.
	/// </summary>
	[Collection("Game")]
	public class InBattle
	{
		private readonly GameSession _game;

		public InBattle(GameSession game)
		{
			_game = game;
		}

		private CombatantInstance Combatant(string protoId, int factionId)
		{
			CharacterInstance hero = _game.App.GetProfile().CharacterManager.OwnedCharacters.Find(c => c.ProtoID == protoId);
			Assert.NotNull(hero);
			CombatantInstance combatant = new CombatantInstance();
			combatant.Setup(hero, factionId, CharacterControllerType.AICharacterControllerV2, SuperteamInstance.SuperteamMemberRole.Any, _game.App.GetGlobalConfig().speedThreshold);
			return combatant;
		}

		private static MoveInstance Move(string abilityJson, string moveModifiersJson = "")
		{
			MoveModel model = new MoveModel();
			model.Setup();
			model.Load(Json.Parser.Parse("{\"Id\":\"rules_move\",\"AbilityType\":\"Basic\",\"ExecutionType\":\"Selected\",\"InstigatorType\":\"Self\"," +
				"\"Abilities\":[" + abilityJson + "],\"Modifiers\":[" + moveModifiersJson + "],\"Requirements\":[]}"), null);
			MoveInstance move = new MoveInstance();
			move.Setup(model, null, 0);
			return move;
		}

		private static CharacterModifier AddStatModifier(CombatantInstance combatant, HeroStat stat, float value, string scoring)
		{
			Modifier modifier = ModifierFactory.LoadModifier(Json.Parser.Parse(
				"{\"Type\":\"StatModifier\",\"Stat\":\"" + stat + "\",\"Value\":" + value + ",\"ScoringType\":\"" + scoring + "\"}"), null);
			return combatant.AddModifier(modifier, new Lifecycle(), null);
		}

		/// <summary>
		/// Runs the move as a controller's decision runs it, with every roll of the battle's random
		/// source landing on <paramref name="roll"/> (0-100).
		/// </summary>
		private MoveHistory Use(MoveInstance move, CombatantInstance actor, CombatantInstance target, float roll)
		{
			BattleModel model = _game.App.GetBattleManager().BattleModel;
			IRandomNumberGenerator random = model.RandomNumberGenerator;
			IRandomNumberGenerator fixedRoll = RandomNumberGeneratorFactory.CreateRandomNumberGenerator(RandomNumberGeneratorType.Static);
			fixedRoll.Seed = (int)roll;
			model.RandomNumberGenerator = fixedRoll;
			try
			{
				CharacterControllerDecision decision = new CharacterControllerDecision();
				decision.Setup();
				decision.Move = move;
				decision.PriorityTarget = target;
				MoveHistory history = decision.ExecuteDecision(actor, new List<CombatantInstance> { actor, target }, new List<MoveHistory>());
				Assert.NotNull(history);
				return history;
			}
			finally
			{
				model.RandomNumberGenerator = random;
			}
		}

		/// <summary>2 S² / (S + A·DR) · m, divided by DR instead when DR is at least 1.</summary>
		private static int PhysicalDamage(float strength, float agility, float drMod, float multiplier)
		{
			float damage = drMod >= 1 ? 2f * strength * strength / (strength + agility) * (multiplier / drMod)
				: 2f * strength * strength / (strength + agility * drMod) * multiplier;
			return Math.Max((int)Math.Floor(damage), 1);
		}

		/// <summary>
		/// A hero's basic strike (from the content) takes the physical damage its stats give off the
		/// target's health, and records it; a roll below the attacker's CriticalChance makes it
		/// critical, the hit times CriticalDamage. Stat modifiers on the attacker and the defender
		/// change the stats the damage reads, and one on the move the ability's share of its stat.
		/// </summary>
		[Fact]
		public void AStrikeHitsForThePhysicalDamageOfItsStatsCriticalsAndModifiers()
		{
			CombatantInstance vanguard = Combatant("proto_hero_vanguard", BattleManager.AttackerFactionID);
			CombatantInstance striker = Combatant("proto_hero_striker", BattleManager.DefenderFactionID);
			MoveInstance strike = vanguard.GetSelectableMoveByType(CombatAbility.AbilityMoveType.Basic);
			DamageCombatAbility damage = Assert.IsType<DamageCombatAbility>(strike.Abilities[0]);
			float critChance = vanguard.GetStat(HeroStat.CriticalChance);
			float critDamage = vanguard.GetStat(HeroStat.CriticalDamage);

			int expected = PhysicalDamage(vanguard.GetStat(HeroStat.Strength), striker.GetStat(HeroStat.Agility), striker.GetStat(HeroStat.DRMod),
				damage.StatValue / 100f * vanguard.GetStat(HeroStat.AtkMod));
			int health = striker.CurrentHealth;
			// A roll at or above the critical chance is a plain hit; one below it is critical.
			MoveHistory history = Use(strike, vanguard, striker, critChance);

			Assert.Equal(health - expected, striker.CurrentHealth);
			ExecutionHistory hit = history.abilityHistoryList[0].executionList[0];
			Assert.Equal(AbilityExecutionResultType.Hit, hit.executionResult);
			Assert.Equal(expected, hit.value);
			Assert.True(expected > 1 && expected < health, "one strike deals " + expected + " of " + health);

			ExecutionHistory crit = Use(strike, vanguard, striker, critChance - 1).abilityHistoryList[0].executionList[0];
			Assert.Equal(AbilityExecutionResultType.CriticalHit, crit.executionResult);
			Assert.Equal((int)Math.Floor(expected * critDamage), crit.value);
			Assert.Equal(health - expected - crit.value, striker.CurrentHealth);
			Assert.InRange(critDamage, 1f, 5f);

			// +50% Strength on the attacker, +1 DRMod on the defender, and the move's own +50 on
			// its damage stat (a Flat value adds to the ability's StatValue of 100).
			vanguard = Combatant("proto_hero_vanguard", BattleManager.AttackerFactionID);
			striker = Combatant("proto_hero_striker", BattleManager.DefenderFactionID);
			float strength = vanguard.GetStat(HeroStat.Strength);
			float atkMod = vanguard.GetStat(HeroStat.AtkMod);
			float drMod = striker.GetStat(HeroStat.DRMod);
			AddStatModifier(vanguard, HeroStat.Strength, 50, "Percent");
			AddStatModifier(striker, HeroStat.DRMod, 1, "Flat");
			MoveInstance modified = Move(
				"{\"Type\":\"DamageCombatAbility\",\"TargetType\":\"EnemySingle\",\"AlwaysHit\":true,\"HitChance\":100,\"ExecutionChance\":100," +
				"\"StatValue\":100,\"ScoringType\":\"Percent\",\"StatModifier\":\"AtkMod\"}",
				"{\"Type\":\"StatModifier\",\"Stat\":\"AtkMod\",\"Value\":50,\"ScoringType\":\"Flat\"}");
			expected = PhysicalDamage(strength * 1.5f, striker.GetStat(HeroStat.Agility), drMod + 1, 1.5f * atkMod);
			health = striker.CurrentHealth;
			Use(modified, vanguard, striker, 50);
			Assert.Equal(health - expected, striker.CurrentHealth);
		}

		/// <summary>
		/// Against an enemy, an ability that may miss lands on a roll below its hit chance plus the
		/// attacker's HitChanceMod (centred on 100) less the target's Evasion.
		/// </summary>
		[Fact]
		public void AnAttackHitsOnARollBelowItsHitChanceLessTheTargetsEvasion()
		{
			CombatantInstance vanguard = Combatant("proto_hero_vanguard", BattleManager.AttackerFactionID);
			CombatantInstance striker = Combatant("proto_hero_striker", BattleManager.DefenderFactionID);
			MoveInstance swing = Move(
				"{\"Type\":\"DamageCombatAbility\",\"TargetType\":\"EnemySingle\",\"AlwaysHit\":false,\"HitChance\":90,\"ExecutionChance\":100," +
				"\"StatValue\":100,\"ScoringType\":\"Percent\",\"StatModifier\":\"AtkMod\"}");
			float chance = 90 + vanguard.GetStat(HeroStat.HitChanceMod) - 100 - striker.GetStat(HeroStat.Evasion);

			int health = striker.CurrentHealth;
			Assert.Equal(AbilityExecutionResultType.Miss, Use(swing, vanguard, striker, chance + 1).abilityHistoryList[0].executionList[0].executionResult);
			Assert.Equal(health, striker.CurrentHealth);
			Assert.Equal(AbilityExecutionResultType.Hit, Use(swing, vanguard, striker, chance - 1).abilityHistoryList[0].executionList[0].executionResult);
			Assert.True(striker.CurrentHealth < health);

			AddStatModifier(striker, HeroStat.Evasion, 20, "Flat");
			Assert.Equal(AbilityExecutionResultType.Miss, Use(swing, vanguard, striker, chance - 1).abilityHistoryList[0].executionList[0].executionResult);
		}

		/// <summary>
		/// A used move waits its cooldown, less what MaxCooldownModifiers on the move and on its
		/// user take off.
		/// </summary>
		[Fact]
		public void MaxCooldownModifiersShortenTheCooldownAfterUse()
		{
			CombatantInstance vanguard = Combatant("proto_hero_vanguard", BattleManager.AttackerFactionID);
			CombatantInstance striker = Combatant("proto_hero_striker", BattleManager.DefenderFactionID);
			const string damage = "{\"Type\":\"DamageCombatAbility\",\"TargetType\":\"EnemySingle\",\"AlwaysHit\":true,\"HitChance\":100,\"ExecutionChance\":100," +
				"\"StatValue\":10,\"ScoringType\":\"Percent\",\"StatModifier\":\"AtkMod\"}";
			MoveInstance heavy = Move(damage, "{\"Type\":\"MaxCooldownModifier\",\"Value\":-1}");
			heavy.MoveData.Cooldown = 4;

			Use(heavy, vanguard, striker, 50);
			Assert.Equal(3, heavy.CurrentCooldown);

			vanguard.AddModifier(ModifierFactory.LoadModifier(Json.Parser.Parse("{\"Type\":\"MaxCooldownModifier\",\"Value\":-2}"), null), new Lifecycle(), null);
			heavy.AdjustCooldown(-heavy.CurrentCooldown);
			Use(heavy, vanguard, striker, 50);
			Assert.Equal(1, heavy.CurrentCooldown);
		}

		/// <summary>
		/// Once an enemy taunts (the vanguard's provoke), a single-target attack may pick only it.
		/// </summary>
		[Fact]
		public void ATauntingEnemyIsTheOnlySingleTarget()
		{
			CombatantInstance striker = Combatant("proto_hero_striker", BattleManager.AttackerFactionID);
			CombatantInstance vanguard = Combatant("proto_hero_vanguard", BattleManager.DefenderFactionID);
			CombatantInstance mystic = Combatant("proto_hero_mystic", BattleManager.DefenderFactionID);
			List<CombatantInstance> everyone = new List<CombatantInstance> { striker, mystic, vanguard };
			List<CombatantInstance> targets = new List<CombatantInstance>();
			TargetUtils.GetTargetsByTargetType(striker, CombatAbility.AbilityTargetType.EnemySingle, everyone, targets);
			Assert.Equal(new[] { mystic, vanguard }, targets);

			MoveInstance provoke = vanguard.GetSelectableMoveById("vanguard_provoke");
			provoke.AdjustCooldown(-provoke.CurrentCooldown);
			Use(provoke, vanguard, striker, 50);
			targets.Clear();
			TargetUtils.GetTargetsByTargetType(striker, CombatAbility.AbilityTargetType.EnemySingle, everyone, targets);
			Assert.Equal(new[] { vanguard }, targets);
		}

		/// <summary>
		/// A battle's attackers and one encounter's defenders as BattleModel, ArenaTeamInstance and
		/// SpeedInstance join them; Update runs the first fill of the turn meters.
		/// </summary>
		private SpeedInstance StartMeters(BattleModel model, string attackerProtoId, string defenderProtoId, out CombatantInstance attacker, out CombatantInstance defender)
		{
			List<CharacterInstance> owned = _game.App.GetProfile().CharacterManager.OwnedCharacters;
			SuperteamInstance team = new SuperteamInstance();
			BattleInstance battle = new BattleInstance();
			battle.AttackerSuperteam = team;
			battle.AttackerController = CharacterControllerType.AICharacterControllerV2;
			model.Setup(_game.App);
			model.InitializeAttackers(battle, new List<CharacterInstance> { owned.Find(c => c.ProtoID == attackerProtoId) });
			ArenaTeamInstance defenders = new ArenaTeamInstance();
			defenders.Setup(_game.App.GetGlobalConfig(), team, new List<CharacterInstance> { owned.Find(c => c.ProtoID == defenderProtoId) },
				BattleManager.DefenderFactionID, CharacterControllerType.AICharacterControllerV2, null);
			attacker = model.Attackers.TeamMembers[0];
			defender = defenders.TeamMembers[0];

			SpeedInstance speed = new SpeedInstance();
			speed.Setup(model, defenders);
			return speed;
		}

		/// <summary>Steps the meters as the encounter does each frame, until one is full.</summary>
		private static void FillUntilSomeoneIsReady(SpeedInstance speed)
		{
			int steps = 0;
			while (speed.Update())
			{
				Assert.True(++steps < 100, "no meter fills");
			}
		}

		private static List<CombatantInstance> Both(CombatantInstance a, CombatantInstance b)
		{
			return new List<CombatantInstance> { a, b };
		}

		/// <summary>
		/// Meters fill in proportion to the Speed stat until the fastest is full, and the fastest
		/// acts first; a ModifyTurnMeterAbility (with a TurnMeterValueModifier on its move) moves
		/// the slower one ahead by a share of its meter; a killed one neither fills nor acts.
		/// </summary>
		[Fact]
		public void TheFastestActsFirstUntilATurnMeterAbilityMovesAnotherAheadAndTheDeadNeverAct()
		{
			BattleModel model = new BattleModel();
			CombatantInstance striker, vanguard;
			SpeedInstance speed = StartMeters(model, "proto_hero_striker", "proto_hero_vanguard", out striker, out vanguard);
			try
			{
				float max = _game.App.GetGlobalConfig().speedThreshold;
				FillUntilSomeoneIsReady(speed);
				Assert.Equal(max, striker.CurrentSpeed, 2);
				Assert.Equal(max * vanguard.GetStat(HeroStat.Speed) / striker.GetStat(HeroStat.Speed), vanguard.CurrentSpeed, 2);
				Assert.Same(striker, SpeedInstance.CalculateNextCombatantInList(Both(striker, vanguard)));

				// 5% from the ability and 10 points more from the move's modifier: 15% of a full meter.
				float before = vanguard.CurrentSpeed;
				MoveInstance haste = Move(
					"{\"Type\":\"ModifyTurnMeterAbility\",\"TargetType\":\"EnemySingle\",\"AlwaysHit\":true,\"HitChance\":100,\"ExecutionChance\":100," +
					"\"Percentage\":5,\"Operation\":\"Addition\"}",
					"{\"Type\":\"TurnMeterValueModifier\",\"Value\":10,\"ScoringType\":\"Flat\"}");
				Use(haste, striker, vanguard, 50);
				Assert.Equal(before + max * 0.15f, vanguard.CurrentSpeed, 2);
				Assert.Same(vanguard, SpeedInstance.CalculateNextCombatantInList(Both(striker, vanguard)));

				// A killing blow empties the meter; a dead combatant's meter stays empty while the
				// others fill, and it is never picked to act.
				MoveInstance execute = Move(
					"{\"Type\":\"DamageCombatAbility\",\"TargetType\":\"EnemySingle\",\"AlwaysHit\":true,\"HitChance\":100,\"ExecutionChance\":100," +
					"\"StatValue\":100,\"ScoringType\":\"Percent\",\"StatModifier\":\"HP\"}");
				MoveHistory history = Use(execute, striker, vanguard, 50);
				Assert.True(vanguard.IsDead);
				Assert.Equal(0f, vanguard.CurrentSpeed);
				Assert.Contains(history.abilityHistoryList, a => a.abilityType == DeathCombatAbility.TypeID);
				striker.SetSpeed(0f);
				FillUntilSomeoneIsReady(speed);
				Assert.Equal(0f, vanguard.CurrentSpeed);
				Assert.Same(striker, SpeedInstance.CalculateNextCombatantInList(Both(vanguard, striker)));
				Assert.False(vanguard.CanAct(Both(vanguard, striker)));
			}
			finally
			{
				model.Teardown();
			}
		}

		/// <summary>
		/// The modifier pass of a turn-end move update, as BattleModel.CallMoveUpdate runs it for
		/// each combatant: the combatant owns the update, <paramref name="whoseTurn"/> caused it.
		/// </summary>
		private static void EndTurn(CombatantInstance whoseTurn, params CombatantInstance[] everyone)
		{
			List<CombatantInstance> combatants = new List<CombatantInstance>(everyone);
			foreach (CombatantInstance combatant in combatants)
			{
				MoveExecutionInfo execInfo = new MoveExecutionInfo();
				execInfo.Setup(combatant, combatants, combatant, new List<MoveHistory>(), whoseTurn, combatant, MoveExecutionType.EndTurn, false);
				combatant.TickCharacterModifiers(new List<MoveHistory>(), execInfo, MoveExecutionType.EndTurn, combatants);
			}
		}

		/// <summary>
		/// A stunned combatant cannot act. A stun (the mystic's daze) lasts until the end of the
		/// stunned combatant's own next turn, not someone else's; a TickLifecycleModifier on the
		/// move lengthens it by its value.
		/// </summary>
		[Fact]
		public void AStunLastsItsTicksOfTheStunnedOnesOwnTurns()
		{
			CombatantInstance mystic = Combatant("proto_hero_mystic", BattleManager.AttackerFactionID);
			CombatantInstance striker = Combatant("proto_hero_striker", BattleManager.DefenderFactionID);
			MoveInstance daze = mystic.GetSelectableMoveById("mystic_daze");
			daze.AdjustCooldown(-daze.CurrentCooldown);
			Use(daze, mystic, striker, 50);
			Assert.True(striker.IsStunned);
			Assert.False(striker.CanAct(Both(mystic, striker)));
			EndTurn(mystic, mystic, striker);
			Assert.True(striker.IsStunned);
			EndTurn(striker, mystic, striker);
			Assert.False(striker.IsStunned);

			MoveInstance longDaze = Move(
				"{\"Type\":\"ApplyModifierAbility\",\"TargetType\":\"EnemySingle\",\"AlwaysHit\":true,\"HitChance\":100,\"ExecutionChance\":100," +
				"\"Modifier\":{\"Type\":\"StunModifier\",\"Tag\":\"Debuff\"}," +
				"\"ModifierLifecycle\":{\"Type\":\"TickLifecycle\",\"Ticks\":1,\"ExecutionType\":\"EndTurn\",\"InstigatorType\":\"Self\"}}",
				"{\"Type\":\"TickLifecycleModifier\",\"AdjustmentValue\":1}");
			Use(longDaze, mystic, striker, 50);
			EndTurn(striker, mystic, striker);
			Assert.True(striker.IsStunned);
			EndTurn(striker, mystic, striker);
			Assert.False(striker.IsStunned);
		}

		/// <summary>
		/// A CharacterTagRequirement checks only the targets of its TargetStatus: a living enemy
		/// without the tag fails one on living targets, not one on dead targets.
		/// </summary>
		[Fact]
		public void ACharacterTagRequirementChecksOnlyTheTargetsOfItsStatus()
		{
			CombatantInstance striker = Combatant("proto_hero_striker", BattleManager.AttackerFactionID);
			CombatantInstance vanguard = Combatant("proto_hero_vanguard", BattleManager.DefenderFactionID);
			MoveExecutionInfo execInfo = new MoveExecutionInfo();
			execInfo.Setup(striker, Both(striker, vanguard), vanguard, new List<MoveHistory>(), striker, striker, MoveExecutionType.Selected, false);
			foreach (string status in new[] { "Alive", "Dead" })
			{
				Requirement villains = RequirementFactory.LoadRequirement(Json.Parser.Parse(
					"{\"Type\":\"CharacterTagRequirement\",\"TargetType\":\"EnemyAOE\",\"TargetStatus\":\"" + status + "\",\"Tag\":\"villain\"}"));
				Assert.Equal(status == "Dead", villains.MeetsRequirement(execInfo));
			}
		}

		/// <summary>A model's CharacterRank puts on its meshes the material of the rank it is given.</summary>
		[Fact]
		public void AModelWearsTheMaterialOfItsRank()
		{
			UnityEngine.GameObject model = new UnityEngine.GameObject("rank_model");
			model.SetActive(false);
			UnityEngine.GameObject body = new UnityEngine.GameObject("body");
			body.transform.parent = model.transform;
			UnityEngine.MeshRenderer renderer = body.AddComponent<UnityEngine.MeshRenderer>();
			UnityEngine.Material[] materials = { new UnityEngine.Material((UnityEngine.Shader)null) { name = "body_rankMask_1" },
				new UnityEngine.Material((UnityEngine.Shader)null) { name = "body_rankMask_2" } };
			CharacterRank rank = model.AddComponent<CharacterRank>();
			rank.rankMaterials = new[] { new CharacterRank.RankMaterial { mesh = "body", rankMaterials = materials } };
			model.SetActive(true);
			try
			{
				rank.SetupRank(2);
				Assert.Same(materials[1], renderer.material);
			}
			finally
			{
				UnityEngine.Object.Destroy(model);
			}
		}

		/// <summary>
		/// A performance stopped without force stays where it stopped: it does not rewind and start
		/// its nodes again (a frame-zero event node sets the forced-input flag).
		/// </summary>
		[Fact]
		public void APerformanceStoppedWithoutForceDoesNotReplay()
		{
			BattleModel model = new BattleModel();
			model.Setup(_game.App);
			UnityEngine.GameObject performer = new UnityEngine.GameObject("performer");
			PerformancePlayerView player = performer.AddComponent<PerformancePlayerView>();
			player.Setup(model);
			try
			{
				ChoreographyTimeline timeline = UnityEngine.ScriptableObject.CreateInstance<ChoreographyTimeline>();
				timeline.Nodes.Add(ChoreographyNodeEvent.Create(0, ChoreographyNodeEvent.EventType.ForceInputDesired));
				timeline.Nodes.Add(ChoreographyNodeEvent.Create(300, ChoreographyNodeEvent.EventType.UndoForceInputDesired));
				player.Play(1, timeline, null, "performer", new List<string>(), false);
				Assert.True(model.ChoreographyForceInputDesired);
				model.ChoreographyForceInputDesired = false;
				player.Stop();
				Assert.False(_game.RunUntil(() => model.ChoreographyForceInputDesired, 2f));
				Assert.True(player.IsPlaying);
			}
			finally
			{
				player.Teardown();
				UnityEngine.Object.Destroy(performer);
				model.Teardown();
			}
		}
}
}
