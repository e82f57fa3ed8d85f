/*
 * Base for pickup effects, set up through Initialize with two tile-bound objects.
 */
using UnityEngine;

public abstract class PickupEffect : MonoBehaviour {
	
	public abstract void Initialize(TileBoundObject tbo, TileBoundObject receiverObject);
	
}
