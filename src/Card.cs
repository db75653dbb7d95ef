using System;
using System.Collections.Generic;
using UnityEngine;
public class Card : MonoBehaviour
{
	public event Func<ProcCtx, bool> OnAttack;
	public event Func<ProcCtx, bool> OnKill;
	public bool slowStriker;
	public MonoBehaviour container;
	public int power;
	public int HP;
	// The damage taken: health is HP minus damage.
	public int damage;
	public List<TriggeredAbility> triggeredAbilities = new List<TriggeredAbility>();
	public void Attack(Card target)
	{
		if (OnAttack != null)
			OnAttack(new ProcCtx { source = this, target = target });
		DealDamage(target, power);
	}
	// Raises OnKill when this damage brings the target's health to 0.
	public void DealDamage(Card target, int amount)
	{
		bool alive = target.HP - target.damage > 0;
		target.damage += amount;
		if (alive && target.HP - target.damage <= 0 && OnKill != null)
			OnKill(new ProcCtx { source = this, target = target });
	}
}
