/*
 * Pickup that takes one color from the object it spawns from and, when picked up, passes its own
 * colors on to the object that replaces it.
 */
using UnityEngine;

public class ColorPickup : PickupObject {
	
	public override void OnInitialize() {
	}

	public override void OnAddToWorld() {
	}
	
	public override void ReplacedObject(TileBoundObject tbo) {
	}
	
	public override void SpawnFrom(TileBoundObject tbo) {
		Color[] colors = tbo.GetObjectColors();
		Color spawnColor = Color.white;
		
		if (colors == null) {
			ColorObject(new Color[] { Color.white }, true, true);
			return;
		}
		
		// With several colors, an index from 1 to the last is drawn, so three colors give index 1
		// or 2; an empty array logs a warning and falls back to white.
		if (colors.Length > 1) {
			spawnColor = colors[Random.Range(1, colors.Length)];
		} else if (colors.Length == 1) {
			spawnColor = colors[0];
		} else {
			Debug.LogWarning("No dice dude: No colors found on parent object.");
		}
		
		ColorObject(new Color[] { spawnColor }, true, true);
	}
	
	public override void OnReplaceWith(TileBoundObject tbo) {
		PlayPickupSound();	

		SpawnParticle(tbo);
		tbo.ColorObject(GetObjectColors(), true, true);
	}
}
