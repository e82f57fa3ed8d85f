/*
 * Scenery that also carries a dialogue cinematic.
 */
using UnityEngine;

public class SentientEntity : SceneryObject
{
	public Cinematic dialogueCinematic;
	
	
}
