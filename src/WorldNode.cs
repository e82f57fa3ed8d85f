/*
 * Holds the saved state of one map cell: its color, the index of the object on it, the index of a
 * buried object and a critter-spawn flag. The property setters mark the node dirty, while parsing
 * writes the backing fields directly and ends clean. ToSaveString and FromSaveString turn the node
 * into a pipe-separated string and back. HasSpawnedCritter and RemoveBuriedObject push the changed
 * node back into StorageMap themselves.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;

public class WorldNode : ISaveable {
	
	/// <summary>
	/// HasSpawnableObject treats both of these markers as meaning there is nothing to spawn.
	/// </summary>
	public const int NO_OBJECT = -1;	// No child
	public const int LINK_OBJECT = -2;	// Still linked to head node
	
	public int x;
	public int y;
	
	public Color _color;
	public int boundObjectIndex;
	public int _buriedObject;
	private int _canSpawnCritter;
	private bool isDirty;
	
	public WorldNode(int x, int y) {
		this.x = x;
		this.y = y;
		
		boundObject = null;
		buriedObject = NO_OBJECT;
	}
	
	public WorldNode(int x, int y, string saveString) {
		this.x = x;
		this.y = y;
		
		FromSaveString(saveString);
	}
	
	// *************************** COLOR *************************** //
	public Color color {
		get {
			return _color;
		}
		set {
			_color = value;
			SetDirty(true);
		}
	}

	// ************************* BOUND OBJECT ************************* //
	public bool HasSpawnableObject() {
		if (boundObjectIndex == NO_OBJECT || boundObjectIndex == LINK_OBJECT) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// This property can only be set: it stores the object's objectID, or NO_OBJECT for null. Code
	/// that needs the value reads boundObjectIndex instead.
	/// </summary>
	public TileBoundObject boundObject {
		set {
			
			if (value == null) {
				boundObjectIndex = NO_OBJECT;
			}
			else {
				boundObjectIndex = value.objectID;
			}
			SetDirty(true);
		}
	}
	
	// ************************ BURIED OBJECT ************************* //
	public int buriedObject {
		get { return _buriedObject; }
		// Only a real change marks the node dirty. The color and canSpawnCritter setters mark it
		// dirty on every write.
		set {
			if (_buriedObject != value) {
				_buriedObject = value;
				SetDirty(true);
			}
		}
	}
	
	// ************************** CRITTERS  ************************** //
	public bool canSpawnCritter {
		// The flag is stored as 0 or 1 so that ToSaveString can write the int straight into the
		// string.
		get { return _canSpawnCritter == 1; }
		set {
			if (value) {
				_canSpawnCritter = 1;
			}
			else {
				_canSpawnCritter = 0;
			}
			SetDirty(true);
		}
	}
	
	public void HasSpawnedCritter() {
		canSpawnCritter = false;
		StorageMap.GetInstance().SetItemAt(x, y, this, true);
	}

	// ************************ BURIED OBJECT ************************* //
	public bool HasBuriedObject() {
		return buriedObject != WorldNode.NO_OBJECT;
	}
	
	public void RemoveBuriedObject() {
		buriedObject = NO_OBJECT;
		StorageMap.GetInstance().SetItemAt(x, y, this, true);
	}

	// **************************** NODE **************************** //
	public bool IsDirty() {
		return isDirty;
	}
	
	public void SetDirty(bool dirty) {
		isDirty = dirty;
	}
	
	public void InitializeNode(Color color, int boundObjectIndex, int buriedObjectIndex, bool canSpawnCritter) {
		
		// Properties
		this.color 			= color;
		boundObject 		= null; // Get Rid of bound object
		this.boundObjectIndex	= boundObjectIndex;
		buriedObject 		= buriedObjectIndex;
		this.canSpawnCritter = canSpawnCritter;
		
		// Who cares if we're dirty, we just got initialized here.
		SetDirty(true);
	}
	
	// **************************** IO **************************** //
	public override string ToString () {
		return x + "," + y + "_" + boundObjectIndex;
	}
	
	public string GetKey () {
		return StorageMap.GetNodeKeyFor(x, y);
	}
	
	// Format:
	// color | 
	// boundObjecctIndex | buriedObjectIndex |
	// canSpawnCritter
	public void FromSaveString (string saveString) {
		// A missing or empty field falls back to its default. For example, "c|5" gives a bound
		// index of 5, a buried index of NO_OBJECT and a critter flag of 0. A field that fails to
		// parse becomes 0.
		string[] args = saveString.Split('|');

		_color = ColorUtilities.StringToColor(args[0]);
		
		if (args.Length < 2 || string.IsNullOrEmpty(args[1])) {
			boundObjectIndex = WorldNode.NO_OBJECT;
		}
		else {
			int.TryParse(args[1], out boundObjectIndex);
		}	
		
		if (args.Length < 3 || string.IsNullOrEmpty(args[2])) {
			_buriedObject = WorldNode.NO_OBJECT;
		}
		else {
			int.TryParse(args[2], out _buriedObject);
		}
		
		if (args.Length < 4 || string.IsNullOrEmpty(args[3])) {
			_canSpawnCritter = 0;
		}
		else {
			int.TryParse(args[3], out _canSpawnCritter);
		}

		// The fields above bypass the setters, so a freshly loaded node counts as unchanged.
		SetDirty(false);
	}

	// Format is:
	// color |
	// boundObjectIndex | buriedObjectIndex |
	// canSpawnCritter
	public string ToSaveString () {
		
		StringBuilder saveString = new StringBuilder();
	
		saveString.Append(ColorUtilities.ColorToString(color));
		saveString.Append('|');
				
		// NO_OBJECT is written as an empty field, which FromSaveString reads back as NO_OBJECT.
		// For example, bound index 7 with nothing buried and spawning allowed gives "color|7||1".
		if (boundObjectIndex != WorldNode.NO_OBJECT) {
			saveString.Append(boundObjectIndex);
		}
		saveString.Append('|');
		
		if (buriedObject != WorldNode.NO_OBJECT) {
			saveString.Append(buriedObject);
		}
		saveString.Append('|');
		
		// A false flag leaves the last field empty, which loads back as 0.
		if (canSpawnCritter == true) {
			saveString.Append(_canSpawnCritter);
		}
	
		return saveString.ToString();
	}
	
	public bool IsSaveable() {
		return true;
	}
}
