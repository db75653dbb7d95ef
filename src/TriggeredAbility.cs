using UnityEngine;
public class TriggeredAbility : MonoBehaviour
{
	// The card this ability belongs to; the ability sits on a child object of its card.
	public Card card;
	protected virtual void Start()
	{
		card = transform.parent.GetComponent<Card>();
	}
	public virtual void Resolve(Card[] targets, int optionalParameter)
	{
	}
	// Writes the game log, with [C_FULL] standing for the card's name.
	protected void Log(string message, Card target, int value)
	{
		Debug.Log("[Game] " + message.Replace("[C_FULL]", card.name));
	}
}
