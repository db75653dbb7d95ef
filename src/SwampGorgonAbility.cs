/*
 * Makes one target a slow striker until its next attack, when the OnAttack handler unsubscribes
 * itself and removes the buff.
 */
using System;
using UnityEngine;
public class SwampGorgonAbility : BuffAbility
{
	public override void Resolve(Card[] targets, int optionalParameter)
	{
		transform.SetParent(null);
		Card card = targets[0];
		// Skipping an already buffed card prevents subscribing the handler twice.
		if (buffedCards.Contains(card))
			return;
		card.OnAttack += SwampGorgonAbility_OnAttack;
		base.Resolve(new Card[] { card }, optionalParameter);
	}
	bool SwampGorgonAbility_OnAttack(ProcCtx ctx)
	{
		ctx.source.OnAttack -= SwampGorgonAbility_OnAttack;
		RemoveBuff(ctx.source);
		return true;
	}
	protected override void Buff(Card c)
	{
		base.Buff(c);
		c.slowStriker = true;
	}
	protected override void RemoveBuff(Card c)
	{
		base.RemoveBuff(c);
		c.slowStriker = false;
	}
}
