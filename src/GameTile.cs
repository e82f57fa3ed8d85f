using UnityEngine;
using System;

public class GameTile {
	
	/// <summary>
	/// MinValue makes the first CanFill call return true, however soon it comes after construction.
	/// </summary>
	private DateTime lastFilled = DateTime.MinValue;
	
	public int x;     // The logical x, y coordinates of this tile
	public int y;
	
	private Vector3 tilePosition;
	private Vector3 transitPosition;
	
	private bool inTransit;
	private TileBoundObject	boundObject; // Object bound to this tile
	private TileBoundObject linkedObject; // Object linked to this tile, used for larger objects
	
	private bool 			isReserved;
	public System.Collections.Generic.List<TileBoundObject> scenery = new System.Collections.Generic.List<TileBoundObject> ();
	
	public Color worldColor;
	
	private BrainHub	boundBrainHub;
	public Transform brainBindTransform;
	
	// Constructor
	public GameTile (Vector3 position, int x, int y)
	{
		this.x = x;
		this.y = y;
		
		// Assigned while inTransit is still false, so the fixed and transit positions both start
		// at the given position.
		this.position = position;
	}
	
	public void WasFilled() {
		lastFilled = DateTime.Now;
	}
	
	public bool CanFill() {
		// MAX_FILL_RATE is compared against milliseconds, so it is the shortest gap allowed
		// between two fills.
		double elapsed = DateTime.Now.Subtract(lastFilled).TotalMilliseconds;
		if (elapsed >= GameMap.GetInstance().MAX_FILL_RATE) {
			return true;
		}
		return false;
	}
	
	public bool IsInTransit() {
		return inTransit;
	}
	
	// Gets the current world position
	public Vector3 position {
		
		get {
			if (inTransit) {
				return this.transitPosition;
			}
			return this.tilePosition;
		}
		
		set {
			// During a transit only the transit position moves, and fixedPosition keeps the spot
			// held before BeginTransit.
			if (inTransit) {
				this.transitPosition = value;
			} else {
				this.tilePosition = value;
				this.transitPosition = value;
			}
		}
	}
	
	public Vector3 transitoryPosition {
		set {
			this.transitPosition = value;
		}
	}
	
	public Vector3 fixedPosition {
		get {
			return tilePosition;
		}
	}
	
	// Called by Grid when a transition is about to happen
	public void BeginTransit(int target_x, int target_y) {
		
		// Reset scenery if it's out of bounds
		if (target_x < -1 || target_x > GameMap.GetInstance().mapWidth || target_y < -1 || target_y > GameMap.GetInstance().mapHeight) {
			// Prop Killer
			ClearScenery(true);
		}
		// Targets from -1 up to mapWidth or mapHeight keep their scenery, one tile of margin past
		// each edge. Only targets further out clear and destroy it.
		inTransit = true;
	}
	
	// Called by Grid when the transition has ended
	public void EndTransit() {
		inTransit = false;
	}
	
	// Only used by builder
	public void RemoveObjectFromWorld() {
		boundObject.UnbindFromTile(this);
		boundObject.RemoveFromWorld();
		boundObject = null;
	}
	
	public bool HasBoundObject() {
		return boundObject != null;
	}
	
	public bool HasActiveObject() {
		return HasBoundObject() || linkedObject != null;
	}
	
	public TileBoundObject GetBoundObject() {
		return boundObject;
	}
	
	public TileBoundObject GetActiveObject() {
		if (boundObject != null) {
			return boundObject;
		}
		return linkedObject;
	}
	
	public void ReserveTile() {
		isReserved = true;
	}
	
	public void FreeTile() {
		isReserved = false;
	}
	
	public bool IsOccupied() {
		return boundObject != null || isReserved || linkedObject != null;
	}
	
	public bool IsReserved() {
		return isReserved;
	}
	
	public bool HasLinkedObject() {
		return linkedObject != null;
	}
	
	public TileBoundObject GetLinkedObject() {
		return linkedObject;
	}
	
	public void LinkToObject(TileBoundObject linkedObject) {
		this.linkedObject = linkedObject;
	}
	
	public void UnlinkObject() {
		this.linkedObject = null;
	}
	
	// Only use when loading a world
	public void BindObject(TileBoundObject boundObject, bool save) {
		// Uses the transit position if the tile is mid-transit.
		boundObject.SetPosition(position);
		
		if (IsOccupied()) {
			// Remove current object
			TileBoundObject oldObject = GetBoundObject();
			// Replacement runs only for a different object. The field is set first, so the tile
			// already holds the new object while the old one hands over.
			if (oldObject != null && oldObject != boundObject) {
				this.boundObject = boundObject;
				boundObject.DidReplaceObject(oldObject);
				oldObject.ReplaceWith(boundObject);
			}
		}
		// Binds again even when the same object was already here.
		this.boundObject = boundObject;
		boundObject.BindToTile(this, save);
		// Rebinds the hub to the new object's bind transform without entities. This does nothing
		// if no hub is bound.
		SetBrainBindTransform(boundBrainHub, false);	
	}
	
	public void UnbindObject() {
		if (boundObject == null) {
			return;
		}
		
		TileBoundObject unboundObject = boundObject;
		
		// Set object to null before telling object to unbind, for save
		boundObject = null;
		// The field is cleared before the object unbinds, so any save it triggers sees this tile
		// as empty.
		unboundObject.UnbindFromTile(this);
		
		// Rebind brain hub to nothing
		SetBrainBindTransform(boundBrainHub, false);
	}
	
	public void HideObject() {
		if (boundObject.gameObject.activeSelf)
			boundObject.gameObject.SetActive(false);
	}
	
	public void UnHideObject() {
		if (!boundObject.gameObject.activeSelf)
			boundObject.gameObject.SetActive(true);
	}
	
	// Sets the 2D position (projection position)
	public void SetObjectPosition(Vector3 pos) {
		if (boundObject != null) {
			boundObject.SetPosition(pos);
		}
		
		// Update scenery
		for (int i = 0; i < scenery.Count; i++) {
			scenery[i].SetPosition(pos);
		}
	}
	
	// Called by the map when the tile has moved
	public void UpdateTransit() {
		// Follows the transit position while moving, or the fixed position otherwise.
		SetObjectPosition(position);
		
		// Update BrainHub's location, if the hub is bound to us
		if (boundBrainHub != null) {
			boundBrainHub.UpdatePosition();
		}
	}
	
	// Called by the map once per frame
	public void UpdateTile(float deltaTime) {
		if (boundObject != null) {
			boundObject.UpdateObject(deltaTime);
		}
		
		// Update scenery
		for (int i = 0; i < scenery.Count; i++) {
			scenery[i].UpdateObject(deltaTime);
		}
	}
	
	// ************************** ORNAMENTS ************************** //
	public void AddScenery(System.Collections.Generic.List<TileBoundObject> tbo) {
		for (int i = 0; i < tbo.Count; i++) {
			scenery.Add(tbo[i]);
			tbo[i].BindToTile(this, false);
		}
	}
	
	public System.Collections.Generic.List<TileBoundObject> GetAllScenery() {
		return scenery;
	}
	
	public void AddScenery(TileBoundObject tbo) {
		scenery.Add(tbo);
		tbo.BindToTile(this, false);
	}
	
	public void UnbindScenery() {
		for (int i = 0; i < scenery.Count; i++) {
			scenery[i].UnbindFromTile(this);
		}
	}
	
	public TileBoundObject GetScenery(Type t) {
		for (int i = 0; i < scenery.Count; i++) {
			Type objectType = scenery[i].GetType();
			// Returns the first match, and subclasses of t count as matches.
			if (objectType == t || objectType.IsSubclassOf(t)) {
				return scenery[i];
			}
		}
		return null;
	}
	
	public bool HasScenery(Type t) {
		return GetScenery(t) != null;
	}
	
	// For prop killer
	public void RemoveScenery(Type t) {
		for (int i = 0; i < scenery.Count; i++) {
			Type objectType = scenery[i].GetType();
			if (objectType == t || objectType.IsSubclassOf(t)) {
				scenery[i].RemoveFromWorld();
				
				scenery.RemoveAt(i);
				// Steps back because RemoveAt shifts the next item into index i.
				i--;
			}
		}
	}
	
	// Kills all scenery!
	public void ClearScenery(bool destroy) {
		if (destroy) {
			for (int i = 0; i < scenery.Count; i++) {
				scenery[i].RemoveFromWorld();
			}
			// With destroy true the old items are removed from the world first. With false they
			// are only dropped from this list, not unbound.
			scenery = new System.Collections.Generic.List<TileBoundObject>();		
		}
		else {
			scenery = new System.Collections.Generic.List<TileBoundObject>();
		}
	}
	
	// Brain communications collaboration

	private void SetBrainBindTransform(BrainHub brainHub, bool includeEntities) {
		// With no hub there is nothing to show or hide.
		if (brainHub == null) { return; }
		
		// Check if we have an object to bind brains to	
		if (boundObject != null) {
			// Object is here, but does it have a bind transform?
			brainBindTransform = GetActiveObject().GetBrainBind();
			
			// No bind transform, let's hide it
			if (brainBindTransform == null) {
				// An object with no brain bind hides the hub rather than leaving it at a stale
				// transform.
				brainHub.Hide();
				brainBindTransform = null;
			}
			// Yes bind transform, let's continue
			else {
				brainHub.InitializeHub(this, boundObject, includeEntities);
			}
		}
		// Unbind
		else {
			// No object found, hide!
			brainHub.Hide();
			// A tile without a bound object hides the hub. A linked object alone does not keep it
			// shown.
			brainBindTransform = null;
		}
	}
	
	public void BindBrainHub(BrainHub brainHub, bool includeEntities) {
		boundBrainHub = brainHub;
		SetBrainBindTransform(brainHub, includeEntities);
	}
	
	public void UnbindBrainHub () {
		// Only drops the reference; the hub is neither hidden nor told.
		boundBrainHub = null;
	}
}
