using System.Collections.Generic;
using Xunit;

/// <summary>
/// Rules the reward and currency classes carry: reading rewards from server JSON, the order reward
/// lists are shown in, and the currency prototype ids rewards use.
/// </summary>
public class RewardRulesTests
{
	/// <summary>
	/// What the inbox test does not meet (it reads the fields of a served reward): an amount beyond
	/// the int range is kept whole, and a null record is no reward.
	/// </summary>
	[Fact]
	public void RewardFromServerJsonKeepsAnAmountBeyondIntAndNullIsNoReward()
	{
		Assert.Equal(3000000000L, RewardFactory.CreateFromJson(Json.Parser.Parse("{\"ID\":\"mat_steel\",\"Type\":\"Material\",\"Amount\":3000000000,\"Rank\":2}")).Amount);
		Assert.Null(RewardFactory.CreateFromJson(Json.Parser.Parse("null")));
	}

	[Fact]
	public void RewardListsShowCurrenciesFirstThenHigherRankAndAmount()
	{
		List<Reward> rewards = new List<Reward>
		{
			new Reward { Type = "Material", ID = "m", Amount = 1, Rank = 1 },
			new Reward { Type = "Shard", ID = "s", Amount = 5 },
			new Reward { Type = "Material", ID = "m", Amount = 1, Rank = 3 },
			new Reward { Type = "Currency", ID = Currency.TempusProto, Amount = 10 },
			new Reward { Type = "Currency", ID = Currency.HeroPointsProto, Amount = 50 },
		};

		rewards.Sort(Reward.Compare);

		Assert.Equal(Currency.HeroPointsProto, rewards[0].ID);
		Assert.Equal(Currency.TempusProto, rewards[1].ID);
		Assert.Equal("Shard", rewards[2].Type);
		Assert.Equal(3, rewards[3].Rank);
		Assert.Equal(1, rewards[4].Rank);
		Assert.True(Reward.IsValidRewardType("XPItem"));
		Assert.False(Reward.IsValidRewardType("XP"));
	}

	[Fact]
	public void EveryCurrencyHasItsOwnLowercasePrototypeId()
	{
		Assert.Equal("proto_currency_heropoints", Currency.HeroPointsProto);
		HashSet<string> ids = new HashSet<string>
		{
			Currency.MatterProto, Currency.AntimatterProto, Currency.TempusProto, Currency.HeroPointsProto,
			Currency.TriumphProto, Currency.EnergyProto, Currency.StaminaProto, Currency.PvPProto,
			Currency.AscensionPointsProto, Currency.AutoResolveTicketProto, Currency.VictoryPointsProto,
			Currency.PowerChargeProto, Currency.AllianceProto
		};
		Assert.Equal(Currency.AllCurrencies.Length, ids.Count);
		foreach (string id in ids)
		{
			Assert.Equal(id.ToLowerInvariant(), id);
		}
	}

	[Fact]
	public void CostsOfTheSameCurrencyAddUpAndPrototypeIdsMapBackToTheirCurrency()
	{
		List<Currency> total = new List<Currency> { new Currency(Currency.Matter, 10), new Currency(Currency.Tempus, 2) };
		CostManager.MergeCurrencies(new List<Currency> { new Currency(Currency.Matter, 5), new Currency(Currency.Energy, 1) }, total);

		Assert.Equal(3, total.Count);
		Assert.Equal(15, total[0].Value);
		Assert.Equal(Currency.Energy, total[2].Type);
		foreach (string currency in Currency.AllCurrencies)
		{
			Assert.Equal(currency, CostManager.GetCurrencyFromCurrencyProto(CostManager.GetCurrencyProtoFromCurrency(currency)));
		}
		Assert.Throws<System.OverflowException>(() => new Currency(Currency.Matter, 5000000000L));
	}
}
