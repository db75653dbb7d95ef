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
		// Damage of HP minus hp leaves hp health, e.g. HP 5 takes damage 4 when hp is one.
		target.damage = target.HP - hp;
		base.Resolve(new Card[] { target }, optionalParameter);
	}
}
