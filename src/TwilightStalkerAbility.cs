/*
 * Remembers the card this ability damages; if the owner's next kill is that card in fog, the
 * owner's second triggered ability buffs it. Each handler unsubscribes after one firing, and an
 * attack removes both.
 */
using UnityEngine;
public class TwilightStalkerAbility : TriggeredDamageAbility
{
	Card damagedCard;
	protected override void Start()
	{
		base.Start();
		card.OnKill += OnKill;
		card.OnAttack += OnAttack;
	}
	bool OnAttack(ProcCtx ctx)
	{
		damagedCard = null;
		card.OnAttack -= OnAttack;
		card.OnKill -= OnKill;
		return false;
	}
	bool OnKill(ProcCtx ctx)
	{
		if (ctx.target == damagedCard && Game.currentWeather.IsFog())
		{
			var buffAbility = card.triggeredAbilities[1] as BuffAbility;
			buffAbility.Resolve(new[] { card }, 0);
			Log("[C_FULL] gained Power and HP", null, 0);
		}
		card.OnKill -= OnKill;
		return true;
	}
	public override void Resolve(Card[] targets, int optionalParameter)
	{
		FindTarget();
		// With no targets found, damagedCard stays null.
		damagedCard = this.targets.Count > 0 ? this.targets[0] : null;
		base.Resolve(null, optionalParameter);
	}
}
