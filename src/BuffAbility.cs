/*
 * Adds a fixed power and HP to each target card and records the card in buffedCards. RemoveBuff
 * subtracts the same amounts and drops the card, so a buff followed by its removal cancels out.
 */
using System.Collections.Generic;
using UnityEngine;
public class BuffAbility : TriggeredAbility
{
	public int power;
	public int hp;
	public List<Card> buffedCards = new List<Card>();
	public override void Resolve(Card[] targets, int optionalParameter)
	{
		foreach (Card target in targets)
		{
			Buff(target);
			buffedCards.Add(target);
		}
	}
	protected virtual void Buff(Card c)
	{
		c.power += power;
		c.HP += hp;
	}
	protected virtual void RemoveBuff(Card c)
	{
		c.power -= power;
		c.HP -= hp;
		buffedCards.Remove(c);
	}
}
