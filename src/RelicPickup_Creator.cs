/*
 * Holds relic components and a scale value, with no logic of its own.
 */
using UnityEngine;

public class RelicPickup_Creator : MonoBehaviour {
	
	public RelicComponent[] relicComponents;
	public float relicScale;
	
}
