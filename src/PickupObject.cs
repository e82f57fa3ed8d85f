/*
 * Base for tile-bound pickups. It plays spawn and pickup sounds and spawns an effect aimed at the
 * receiver. When a player replaces it, it credits the world score for its pickupType and an
 * optional statistics total. Binding saves the tile node and a storage entry, and the save string
 * it writes is empty.
 */
using UnityEngine;

public abstract class PickupObject : TileBoundObject {

	public PickupEffect pickupEffect_Prefab;
	
	public PickupType pickupType;
	
	public string audio_SpawnKey;
	public string audio_PickupKey;
	
	public string masterTotalKey;

	public abstract void SpawnFrom(TileBoundObject tbo);

	public override void OnAddToWorld() {
		if (!string.IsNullOrEmpty(audio_SpawnKey)) {
			AudioManager.GetInstance().PlaySoundEffect(audio_SpawnKey, true, boundTransform.position);
		}
	}

	public override void ReplacedObject(TileBoundObject tbo) {
	}

	public override void OnFromSaveString(string saveString) {

	}
	
	public override string OnToSaveString() {
		return string.Empty;
	}
	
	/// <summary>
	/// Does nothing without a prefab; the effect starts at the pickup's position and is initialised
	/// with both the pickup and the receiver.
	/// </summary>
	public void SpawnParticle(TileBoundObject receiverObject) {
		if (this.pickupEffect_Prefab == null) {
			return;
		}
		
		PickupEffect newEffect = Instantiate(this.pickupEffect_Prefab) as PickupEffect;
		
		newEffect.transform.position = boundTransform.position;
		newEffect.Initialize(this, receiverObject);
	}

	public override bool CanWalkOnto() {
		return true;
	}

	public override bool CanInteract () {
		return this.IsIdling();
	}

	public override void OnReceiveInteractWith( TileBoundObject sourceObject, Vector2 movementDirection ) {

	}

	public override void OnPerformInteractionWith( TileBoundObject targetObject, Vector2 movementDirection ) {

	}

	/// <summary>
	/// Clears any rotation whenever the pickup is positioned.
	/// </summary>
	public override void OnSetPosition(Vector3 position) {
		boundTransform.rotation = Quaternion.identity;
		boundTransform.position = position;
	}

	public override void OnBindToTile(GameTile tile) {
		gameMap.SaveNode(tile);
		StorageMap.SaveEntryFor(this);
	}

	public override void OnReplaceWith(TileBoundObject tbo) {
		
		// Scores here only for a player, and only when no cinematic is set; GenericPickup scores
		// cinematic pickups in PickupCinematicCompleted instead.
		if (tbo is PlayerObject) {
			GenericPickup pickup = this as GenericPickup;
			
			if (pickup == null || pickup.pickupCinematic == null) {
				WorldMap.PickupScoreMappings mapping = WorldMap.GetInstance().GetMappingForType(pickupType);
				mapping.IncrementScore(1);
				if (!string.IsNullOrEmpty(masterTotalKey)) {
					PlayerStatistics.GetInstance().IncrementValue(masterTotalKey, 1);
				}
			}
		}
		
		PlayPickupSound();
	}
	
	protected void PlayPickupSound() {
		if (!string.IsNullOrEmpty(audio_PickupKey)) {
			AudioManager.GetInstance().PlaySoundEffect(audio_PickupKey, true, boundTransform.position);
		}
	}

	public override void OnUnboundFromTile(GameTile tile) {
	}

	public override void OnRemoveFromWorld() {
	}

	public override void OnUpdateObject(float deltaTime) {
	}
}
