using System.Collections.Generic;
using UnityEngine;
public class TriggeredDamageAbility : TriggeredAbility
{
	public int amount;
	public List<Card> targets = new List<Card>();
	// Targets the next troop of its card's lane.
	public void FindTarget()
	{
		targets.Clear();
		var ctn = card.container as HiveContainer;
		if (!ctn)
			return;
		var target = ctn.lane.NextTroop(null, false, false);
		if (target)
			targets.Add(target);
	}
	// Deals the amount from its card to the given targets, or to its own targets when given null.
	public override void Resolve(Card[] targets, int optionalParameter)
	{
		foreach (Card target in targets ?? this.targets.ToArray())
			card.DealDamage(target, amount);
	}
}
