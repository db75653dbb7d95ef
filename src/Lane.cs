using System.Collections.Generic;
using UnityEngine;
public class Lane : MonoBehaviour
{
	public List<Card> troops = new List<Card>();
	// The next troop after the given card, the first one when it is null. Backwards walks the lane
	// the other way, and wrap goes on from the other end past the last troop.
	public Card NextTroop(Card after, bool backwards, bool wrap)
	{
		int index = after == null ? (backwards ? troops.Count : -1) : troops.IndexOf(after);
		index += backwards ? -1 : 1;
		if (wrap && troops.Count > 0)
			index = (index + troops.Count) % troops.Count;
		return index >= 0 && index < troops.Count ? troops[index] : null;
	}
}
