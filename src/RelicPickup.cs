/*
 * Pickup that shows one relic model chosen by a persisted spawn counter. Initialisation takes the
 * next index from player statistics unless a save already supplied one. Adding to the world
 * instantiates that relic under the rotation transform, and cleaning or removal destroys it.
 */
using UnityEngine;

public class RelicPickup : GenericPickup {

	public GameObject[] relics;
	
	private GameObject relic;

	public string relicKey = "rSpawnCount";
	/// <summary>
	/// -1 means no index yet; a loaded save string or OnInitialize sets it.
	/// </summary>
	private int relicIndex = -1;

	public string relicName = string.Empty;
	
	public override void OnCleanObject() {
		base.OnCleanObject();
		if (relic != null) {
			Destroy(relic);
			relic = null;
			relicIndex = -1;
			relicName = string.Empty;
		}
		
		animationTarget.transform.localScale = new Vector3(1, 1, 1);
	}
	
	public override void OnRemoveFromWorld() {
		base.OnRemoveFromWorld();
		if (relic != null) {
			Destroy(relic);
			relic = null;
			relicIndex = -1;
			relicName = string.Empty;
		}
	}

	public override void OnAddToWorld() {
		base.OnAddToWorld();
		SpawnRelic();
	}
	
	private void SpawnRelic() {
		
		// Make sure we haven't already spawned a relic...
		if (relic != null) {
			Debug.LogError("Attempting to double-spawn relics!");
			return;
		}
		
		// Check that relicIndex is in bounds.
		if (relicIndex >= relics.Length) {
			Debug.LogWarning("Relic Index exceeded relic pool length!");
			return;
		}
		
		// An index past the pool shows no relic, e.g. a counter of 5 with four relics only logs a
		// warning.
		GameObject chosenRelic = relics[relicIndex];
		
		relic = Instantiate(chosenRelic) as GameObject;
		relic.name = chosenRelic.name;
		
		Transform rt = relic.transform;
		rt.parent = rotationTransform;
		rt.localPosition = Vector3.zero;
		
		relicName = relic.name;
	}
	
	public override string GetRecipientName() {
		return base.GetRecipientName();
	}

	public override void OnInitialize() {
		if (relicIndex == -1) {
			relicIndex = GetRelicIndex();
		}
	}

	/// <summary>
	/// Returns the current counter and stores the counter plus one, so successive relic pickups
	/// take 0, 1, 2 and so on.
	/// </summary>
	private int GetRelicIndex() {
		// Get relic spawn count and increment it.
		int index = (int)PlayerStatistics.GetInstance().GetValue(relicKey);
		PlayerStatistics.GetInstance().SetValue(relicKey, index + 1);
		return index;
	}

	/// <summary>
	/// A failed parse leaves relicIndex at 0, since TryParse writes 0 on failure.
	/// </summary>
	public override void OnFromSaveString(string saveString) {
		int.TryParse(saveString, out relicIndex);
	}
	
	public override string OnToSaveString() {
		string saveString = base.OnToSaveString();
		// Appends SAVE_ENTRY_DELIM and the index to the base save string, e.g. base "" with index 3
		// gives "^3".
		saveString += SAVE_ENTRY_DELIM.ToString() + relicIndex;
		return saveString;
	}
}
