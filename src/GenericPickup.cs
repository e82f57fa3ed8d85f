/*
 * Configurable pickup that can randomise its color when initialised. On pickup it either plays a
 * cinematic whose completion scores it and removes it, or leaves scoring to the base class.
 */
using UnityEngine;

public class GenericPickup : PickupObject {

	public Cinematic pickupCinematic;
	public bool destroyOnReplace = false;
	public bool randomiseColor = false;
	public bool canColor = false;
	
	public override void OnInitialize() {
		if (randomiseColor) {
			Debug.LogWarning("Randomising color on pickup: " + name);
			Color randColor = ColorUtilities.GetRandomColor();
			ColorObject(new Color[] { randColor }, true, false);
		}
	}
	
	public override void SpawnFrom(TileBoundObject tbo) {
		return;
	}

	public override void OnRemoveFromWorld() {
		Debug.Log("Removed pickup from world");
	}

	public override void OnReplaceWith(TileBoundObject tbo) {
		base.OnReplaceWith(tbo);
		
		// The cinematic gets PickupCinematicCompleted as its completion callback.
		if (pickupCinematic != null) {
			GameController.GetInstance().BeginCinematic(this, pickupCinematic, GameController.GamePhase.Cinematic, PickupCinematicCompleted); 
		}
		SpawnParticle(tbo);
	}
	
	public override bool CanColor() {
		if (this.randomiseColor || this.canColor) {
			return true;
		}
		
		return false;
	}
	
	public override bool DestroyOnReplace() {
		return this.destroyOnReplace;
	}
	
	/// <summary>
	/// Scoring happens here because the base OnReplaceWith skips scoring for a GenericPickup that
	/// has a cinematic.
	/// </summary>
	public virtual void PickupCinematicCompleted() {
		WorldMap.PickupScoreMappings mapping = worldMap.GetMappingForType(pickupType);
		mapping.IncrementScore(1);
		if (!string.IsNullOrEmpty(masterTotalKey)) {
			PlayerStatistics.GetInstance().IncrementValue(masterTotalKey, 1);
		}
		RemoveFromWorld();
	}
}
