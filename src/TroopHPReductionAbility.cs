using UnityEngine;
public class TroopHPReductionAbility : TriggeredAbility
{
	public int hp = 1;
	public override void Resolve(Card[] targets, int optionalParameter)
	{
		var ctn = card.container as HiveContainer;
		if (!ctn)
			return;
		var target = ctn.lane.NextTroop(null, false, false);
		if (!target)
			return;
		// Damage of HP minus one leaves one health, e.g. HP 5 takes damage 4.
		target.damage = target.HP - 1;
		base.Resolve(new Card[] { target }, optionalParameter);
	}
}
