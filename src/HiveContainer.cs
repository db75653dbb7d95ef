using UnityEngine;
// Holds a card in a lane.
public class HiveContainer : MonoBehaviour
{
	public Lane lane;
}
