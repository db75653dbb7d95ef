/*
 * Builds cards as Unity objects, puts abilities on child objects, resolves the abilities directly
 * and checks power, HP, damage and flags on the cards they touch. The assembly attribute runs
 * every test one after another, which the Twilight Stalker theory needs because it writes the
 * static Game.currentWeather.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CardAbilityTests
{
	static Card NewCard(string name, int hp, int power = 0)
	{
		Card card = new GameObject(name).AddComponent<Card>();
		card.HP = hp;
		card.power = power;
		return card;
	}

	// As on the board, an ability sits on a child object of its card.
	static T AddAbility<T>(Card card) where T : TriggeredAbility
	{
		GameObject ability = new GameObject(typeof(T).Name);
		ability.transform.SetParent(card.transform);
		return ability.AddComponent<T>();
	}

	/// <summary>
	/// The lane keeps the troops in the order given, and the card reaches that lane only through
	/// its container.
	/// </summary>
	static void PlaceInHive(Card card, params Card[] troops)
	{
		HiveContainer hive = new GameObject("Hive").AddComponent<HiveContainer>();
		hive.lane = new GameObject("Lane").AddComponent<Lane>();
		hive.lane.troops.AddRange(troops);
		card.container = hive;
	}

	[Fact]
	public void SwampGorgonSlowsACardUntilItsFirstAttackOnlyOnce()
	{
		Card gorgon = NewCard("Gorgon", 3);
		SwampGorgonAbility ability = AddAbility<SwampGorgonAbility>(gorgon);
		ability.power = 1;
		ability.hp = 2;
		Card troop = NewCard("Troop", 4, 2);
		Card enemy = NewCard("Enemy", 10);

		// Resolving twice must buff only once: (2, 4) plus (1, 2) gives (3, 6), where a second
		// buff would show (4, 8).
		ability.Resolve(new[] { troop }, 0);
		ability.Resolve(new[] { troop }, 0);

		Assert.Null(ability.transform.parent);
		Assert.True(troop.slowStriker);
		Assert.Equal((3, 6), (troop.power, troop.HP));

		// The first attack ends the slow strike, takes the buff off and empties the ability's list
		// of buffed cards.
		troop.Attack(enemy);
		Assert.False(troop.slowStriker);
		Assert.Equal((2, 4), (troop.power, troop.HP));
		Assert.Empty(ability.buffedCards);

		// Damage 4 after two attacks is two hits of 2, so even the first hit lands with unbuffed
		// power.
		troop.Attack(enemy);
		Assert.Equal((2, 4, 4), (troop.power, troop.HP, enemy.damage));
	}

	[Fact]
	public void TroopHPReductionLeavesTheNextTroopOfTheLaneAtOneHealth()
	{
		Card queen = NewCard("Queen", 5);
		TroopHPReductionAbility ability = AddAbility<TroopHPReductionAbility>(queen);
		Card troop = NewCard("Troop", 5);
		Card second = NewCard("Second", 7);

		ability.Resolve(null, 0);
		Assert.Equal(0, troop.damage);

		PlaceInHive(queen, troop, second);
		ability.Resolve(null, 0);
		// Only the first troop is hit, and its 5 HP are brought down to 1 health.
		Assert.Equal(1, troop.HP - troop.damage);
		Assert.Equal(0, second.damage);
	}

	[Fact]
	public void NextTroopWalksTheLaneEitherWayAndWrapsOnlyWhenAsked()
	{
		Lane lane = new GameObject("Lane").AddComponent<Lane>();
		Card first = NewCard("First", 1), second = NewCard("Second", 1), third = NewCard("Third", 1);
		lane.troops.AddRange(new[] { first, second, third });

		// The second argument walks backward and the third allows wrapping: with no start, forward
		// gives the first troop and backward the last. Past either end the result is null unless
		// wrapping is allowed.
		Assert.Equal(new[] { first, third, second, first, third, null, null },
			new[] { lane.NextTroop(null, false, false), lane.NextTroop(null, true, false), lane.NextTroop(first, false, false),
				lane.NextTroop(third, false, true), lane.NextTroop(first, true, true), lane.NextTroop(third, false, false), lane.NextTroop(first, true, false) });
	}

	[Theory]
	[InlineData(true, false, true)]
	[InlineData(false, false, false)]
	[InlineData(true, true, false)]
	public void TwilightStalkerKillInFogBuffsTheStalker(bool fog, bool attackedFirst, bool buffed)
	{
		Game.currentWeather.fog = fog;
		Card stalker = NewCard("Stalker", 3, 1);
		TwilightStalkerAbility ability = AddAbility<TwilightStalkerAbility>(stalker);
		ability.amount = 2;
		BuffAbility buff = AddAbility<BuffAbility>(stalker);
		buff.power = 2;
		buff.hp = 2;
		stalker.triggeredAbilities.AddRange(new TriggeredAbility[] { ability, buff });
		Card troop = NewCard("Troop", 2);
		PlaceInHive(stalker, troop);

		if (attackedFirst)
			stalker.Attack(NewCard("Enemy", 10));
		ability.Resolve(null, 0);

		// The troop's 2 HP are spent in every case, while only fog without an earlier attack adds
		// the BuffAbility's 2 and 2 to the stalker's 1 power and 3 HP.
		Assert.Equal(0, troop.HP - troop.damage);
		Assert.Equal(buffed ? (3, 5) : (1, 3), (stalker.power, stalker.HP));
	}
}
