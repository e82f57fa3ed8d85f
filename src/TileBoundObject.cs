using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

/*
 * Tile Bound Objects are the most general class of any object that goes into the game world that
 * abides by the games standard of object behaviors. Since the games world is a 
 * Tile-based grid, all objects are bound to this tile map.
 * 
 * The TileBoundObject abstract class encapsulates the idea that any object derived from this
 * object is bound to the tile map system. All Objects should have a 'footprint'. This footprint
 * is a width and height of game tiles. Whenever an object is placed into the 'game world',
 * the upper left node of the footprint is used as a reference point to bind the object to.
 * 
 * From here, the object will reference the game node it is bound to in order to define
 * interactions as well as properties and calculations for the object.
 * 
 * For example, if you have an object with the following footprint:
 * 
 * XX
 * XX
 * 
 * X's represent valid node points for this object. An object will only begin occupying
 * nodes from the left to the right node and from top to bottom node. It is possible to have
 * a non-rectangular set of nodes, instead of a full width-height radius occupying the game tiles.
 * 
 * For example:
 * 
 * X
 * XX
 * 
 * Is a valid object bind layout, so long as the user understand the implications of such a bind.
 * 
 * Tile bound objects have transforms attached to determine their position inside of the world,
 * as well as a game_x/y and world_x/y to determine where they lie in the game grid,
 * and where they lie in the game world.
*/

public abstract class TileBoundObject : VariableQualityObject, IDialogueRecipient, ISaveable {

	/// <summary>
	/// Separates the header (colors and name IDs) from the subclass payload in a save string, so
	/// neither part may contain this character.
	/// </summary>
	public const char	SAVE_ENTRY_DELIM	= '^';
	/// <summary>
	/// Separates the color list from the name ID list inside the header.
	/// </summary>
	public const char	SAVE_ENTRY_SUB_DELIM	= '~';

	/** Since objects can have multiple names, we define multiple name key/IDs here **/
	public string[] objectNameKeys;
	/// <summary>
	/// One ID per entry in objectNameKeys; null or empty means the IDs have not been picked yet and
	/// the name getter will choose and save them.
	/// </summary>
	public int[] objectNameIDs;

	public bool nameFromGenerator;

	// Fields assigned at runtime

	// The object ID used to denote this object inside of the object map.
	// This is a template value and has no bearing on instantiated objects.
	// Object IDs are assigned sequentially when all objects inside of the object map are
	// loaded.
	public int objectID;
	
	// The parent tile parameter is the parent tile set. We keep the previous parent
	// in case this object is swapping nodes.
	protected GameTile previousParent;
	/// <summary>
	/// Set through the parentTile property so world_x/world_y follow the tile; writing this field
	/// directly skips that update.
	/// </summary>
	protected GameTile _parentTile;
	
	// Our own private transform property for easy access and caching.
	protected Transform boundTransform;
	
	// Our positional coordinates inside of the world.
	public int world_x, world_y;
	
	// Our positional coordinates inside of the game.
	public int game_x, game_y;
	
	// A transform for our rotation, usually a child component that the system can refer to.
	public Transform rotationTransform;
	protected GameMap _gameMap;
	protected WorldMap worldMap;
	
	// A component indicating whether or not the object can be colored or not, as well as
	// the cached colors.
	protected ColorableEntity colorableEntity;
	/// <summary>
	/// One entry per colorable component once ColorObject has run; null means uncolored and
	/// GetObjectColor then returns black.
	/// </summary>
	public Color[] objectColor;
	
	// The animation target for our Object. Controls all animations for interactivity.
	public GameObject animationTarget;
	
	// The currently playing animation for our object.
	protected string currentAnimation;
	
	// A list of animations that can trigger our object to play when we are 'interacted' with.
	public string[] interactionAnimations;
	
	// A list of idle animations the object may decide to play.
	public string[] idleAnimations;

	public string[] appearAnimations;

	// Object anchor point. This keeps track of the specific tile we use to define the top-left
	// most point of positioning. By default it is 0,0
	public int object_x_Anchor;
	/// <summary>
	/// Footprint offset of the tile the object is bound to; ToggleLinks subtracts it so a footprint
	/// can extend left of or above the bound tile.
	/// </summary>
	public int object_y_Anchor;

	public bool spawnUnderground;
	
	public GroundLight groundLight;
	
	[Serializable]
	public class ColorProcessor {
		
		public bool invertColor;
		public float lightenColor;
		public float darkenColor;
		public float varyHue;
		public float varyTone;
		
		public ColorProcessor() {
		}
		
		/// <summary>
		/// Steps run in a fixed order, lighten, darken, tone, hue, then invert, so reordering
		/// changes the result; a zero amount skips that step.
		/// </summary>
		public Color ProcessColor(Color c) {
			if (lightenColor != 0) {
				c = ColorUtilities.BrightenColor(c, lightenColor);
			}

			if (darkenColor != 0) {
				c = ColorUtilities.DarkenColor(c, darkenColor);
			}
			
			if (varyTone != 0) {
				c = ColorUtilities.VaryColor(c, varyTone);
			}
			
			if (varyHue != 0) {
				c = ColorUtilities.VaryColor(c, varyHue);
			}
			
			if(invertColor) {
				c = ColorUtilities.FlipColor(c);
			}
			
			return c;
		}
		
	}
	
	public bool preProcessColor;
	/// <summary>
	/// Matched to colors by index; colors beyond the end of this array pass through unchanged.
	/// </summary>
	public ColorProcessor[] colorProcessors;

	public bool isPlaying;
	public bool isIdling;
	public bool hasIdle;
	
	/*
	 * TileBoundObject Function Overrides:
	 * OnInitiailize() - Called when the object is first placed into the game world.
	 * OnReceiveInteractWith() - Called when this object receives an interaction.
	 * OnSetPosition() - Called when the object is told to position itself with the 'Setposition' method.
	 * OnReplaceWith() - Called when the object is replaced by another object on the tile node.
	 * OnBindToTile() - Called when the object is told to bind to a tile node.
	 * OnUnboundFromTile() - Called when the object is told to unbind to a tile node.
	 * OnRemoveFromWorld() - Called when the object is removed/destroyed inside of the world.
	 * OnUpdateObject() - Called from the main game loop. This is where the bulk of all updates take place.
	 * OnFromSaveString() - Called when the object parses a save string that can be passed to it.
	 * OnToSaveString() - Called when the object is to write its current state into save format. Returns a string
	 * with the output (see the save system information)
	*/
	public abstract void OnInitialize();
	public abstract bool CanInteract();
	public abstract void OnReceiveInteractWith(TileBoundObject sourceObject, Vector2 movementDirection);
	public abstract void OnPerformInteractionWith(TileBoundObject targetObject, Vector2 movementDirection);
	public abstract void OnSetPosition(Vector3 position);
	public abstract void OnAddToWorld();
	public abstract void ReplacedObject(TileBoundObject tbo);
	public abstract void OnReplaceWith(TileBoundObject tbo);
	public abstract void OnBindToTile(GameTile tile);
	public abstract void OnUnboundFromTile(GameTile tile);
	public abstract void OnRemoveFromWorld();
	public abstract void OnUpdateObject(float deltaTime);
	public abstract void OnFromSaveString(string saveString);
	public abstract string OnToSaveString();

	// The object width of our object. Widths are positive X values as defined inside of
	// of the Unity editor coordinate system.
	public int objectWidth = 1;
	
	// The object height of our object. Heights are positive Y values as defined inside
	// of the Unity editor coordinate system. (Note* Y coordinates appear as forward facing
	// coordinates when you view objects inside of the editor, and they do not work
	// like 'traditional' 2D coordinates)
	public int objectHeight = 1;
	
	// Some objects are not saveable to the save systems. Whether a system can be saved to or not
	// can be passed to a data structure through this flag.
	public bool saveable = true;
	
	/// <summary>
	/// Facing vectors lie on the XZ plane: grid up and down map to world +Z and -Z.
	/// </summary>
	protected static Vector3	upDirection		= new Vector3(0.0f, 0.0f, 1.0f);
	protected static Vector3	downDirection	= new Vector3(0.0f, 0.0f, -1.0f);
	protected static Vector3	leftDirection	= new Vector3(-1.0f, 0.0f, 0.0f);
	protected static Vector3	rightDirection	= new Vector3(1.0f, 0.0f, 0.0f);

	/*
	 * Public properties. Used to retrieve and control data structures inside of
	 * this object.
	*/		
	public string objectName {
		
		get {
			string s = string.Empty;
			if (nameFromGenerator == true){
				// Generator names skip the key/ID path entirely and never fill objectNameIDs.
				s = DialogueManager.GetInstance().GetDialogue(this).dialogueEntry;
			} else if (objectNameIDs == null || objectNameIDs.Length == 0) {
				// First lookup picks an ID for each key through the out parameter, then saves so
				// the same name variant comes back after a reload.
				objectNameIDs = new int[objectNameKeys.Length];
				
				for (int i = 0; i < objectNameKeys.Length; i++) {
					s += DialogueManager.GetInstance().GetDialogueEntry(objectNameKeys[i], out objectNameIDs[i]);
					if (i != (objectNameKeys.Length - 1)) {
						s += " ";
					}
				}
				
				StorageMap.SaveEntryFor(this);
			} else {
				// Indexes objectNameKeys by the ID count, so the two arrays must be the same
				// length; FromSaveString only accepts IDs when they are.
				for (int i = 0; i < objectNameIDs.Length; i++) {
					s += DialogueManager.GetInstance().GetDialogueEntry(objectNameKeys[i], objectNameIDs[i]);
					if (i != (objectNameIDs.Length - 1)) {
						s += " ";
					}
				}
			}
			return s;
		}
		
	}
		
	protected GameTile parentTile {
		get { return _parentTile; }
		set { 
			_parentTile = value; 
			if (_parentTile != null) {
				// Always keep our world_x/world_y in line with our parent tile.
				gameMap.MapToWorldCoordinates(_parentTile.x, _parentTile.y, out world_x, out world_y);
			}
		}
	}
	
	protected GameMap gameMap {
		get {
			if (_gameMap == null) {
				_gameMap = GameMap.GetInstance();
			}
			return _gameMap;
		}
		set {
			_gameMap = value;
		}
	}
	
	// Resets the object's runtime state.
	public void CleanObject() {
		previousParent = null;
		_parentTile = null;
		world_x = 0;
		world_y = 0;
		game_x = 0;
		game_y = 0;
		_gameMap = null;
		worldMap = null;
		objectColor = null;
		// Subclass hook runs last, after the base fields are already reset.
		currentAnimation = string.Empty;
		
		OnCleanObject();
	}
	
	public virtual void OnCleanObject() {
		// NOOP
	}
	
	// Called when the object is initialized in the world.
	public void Initialize() {
		OnInitialize();
	}
	
	public void Initialize(string saveString) {
		// Loading from a save never calls OnInitialize; subclasses must restore their state in
		// OnFromSaveString.
		FromSaveString(saveString);
	}
	
	// Utility function that returns our parent tile.
	public GameTile GetParentTile() {
		return parentTile;
	}
	
	// Utility function to determine if our object can be walked on top sof. This is initially
	// directed at making elevators possible and will have further uses in the future.
	public virtual bool CanWalkOnto() {
		return false;
	}
	
	// Utility function that returns if the object is actively idling.
	public bool IsIdling() {
		if (animationTarget != null) {
			if (animationTarget.animation.isPlaying) {
				for (int i = 0; i < idleAnimations.Length; i++) {
					if (animationTarget.animation.IsPlaying(idleAnimations[i])) {
						return true;
					}
				}
				
				// Something other than an idle animation is playing.
				return false;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}
	
	// Utility function that determines if the object is performing an interactive animation.
	// To determine if the object is actively playing an animation, use IsIdling()
	public bool IsActing() {
		// Idle animations don't count as acting, so any non-idle clip playing returns true.
		if (IsIdling()) {
			return false;
		}
		
		if (animationTarget != null) {
			if (animationTarget.animation.isPlaying) {
				return true;
			}
		}
		
		return false;
	}
	
	public string GetInteractionAnimation() {
		if (interactionAnimations == null || interactionAnimations.Length <= 0) {
			return null;
		}
		
		// Random.Range with int arguments excludes the upper bound, so every index is valid.
		return interactionAnimations[UnityEngine.Random.Range(0, interactionAnimations.Length)];
	}
	
	// Called when this object replaces another object inside of the world space.
	public void DidReplaceObject(TileBoundObject tbo) {
		OnDidReplaceObject(tbo);
	}
	
	// Called when this object replaces another object inside of the world space.
	public virtual void OnDidReplaceObject(TileBoundObject tbo) {
		// NOOP
	}
	
	// Called when the Time of Day changes. Used to determine when to refresh the object 
	// based on the day/night cycle. This is mostly related to objects that light up
	// or have a seperate behviour pathway at night.
	public void HandleTimeOfDayChange(TimeOfDay timeOfDay) {
		bool goingToBeNight = false;
		// Only Evening counts as night; any TimeOfDay value not listed here also leaves the light
		// off.
		switch (timeOfDay) {
		case TimeOfDay.Day:
			goingToBeNight = false;
			break;
		case TimeOfDay.Evening:
			goingToBeNight = true;
			break;
		case TimeOfDay.Morning:
			goingToBeNight = false;
			break;
		case TimeOfDay.Twilight:
			goingToBeNight = false;
			break;
		}
		
		if (groundLight != null) {
			if (goingToBeNight) {
				// Takes the first object color, or black when uncolored.
				groundLight.EnableLight(GetObjectColor());
			} else {
				groundLight.DisableLight();
			}
		}
		
		OnHandleTimeOfDayChange(timeOfDay);
	}
	
	public virtual void OnHandleTimeOfDayChange(TimeOfDay timeOfDay) {
		// NOOP
	}
	
	// Called when our object is interacted by a source object. Since we may not know
	// what this source object is, we are passed the context of the object and we use
	// type-casting to modify our own functionality appropriately.
	//
	// Through this virtual function, each of our different object types determines
	// how it reacts to receiving interactions as well as what size of height it can
	// have interactions placed on it.
	public virtual void ReceiveInteractWith(TileBoundObject sourceObject, Vector2 movementDirection) {
		OnReceiveInteractWith(sourceObject, movementDirection);
	}
	
	// Called when our object begins the process of interacting with a target object
	// and starting its associated animation. This is the user of this object's
	// chance to begin components that may depend on a skeletal/baked animation engine.
	public virtual void PerformInteractionWith(TileBoundObject targetObject, Vector2 movementDirection) {
		OnPerformInteractionWith(targetObject, movementDirection);
	}
	
	// Returns the object colors as an array of colors. This is an array since more
	// complex material object can have an infinitely large number of color values.
	public Color[] GetObjectColors() {
		return objectColor;
	}
	
	// Returns true if the object is colored at all, false if the color is greyscale.
	public bool IsColored() {
		bool objectIsColored = (objectColor != null && objectColor.Length > 0);
		if (!objectIsColored) {
			return false;
		}
		for (int i = 0; i < objectColor.Length; i++) {
			if (!ColorUtilities.IsGreyscale(objectColor[i])) {
				return true;
			}
		}
		return false;
	}
	
	// Returns a color at our specified color index. This defaults to 'All
	// Black', if we have no color index.
	public Color GetObjectColor() {
		return GetObjectColor(0);
	}
	
	// Returns a specific color at our specified index.
	public Color GetObjectColor(int index) {
		if (objectColor == null || objectColor.Length == 0) {
			return Color.black;
		} else {
			if (index >= objectColor.Length) {
				// An index past the end clamps to the last color, e.g. index 5 with 2 colors
				// returns colors[1].
				index = objectColor.Length - 1;
			}
			return objectColor[index];
		}
	}
	
	// Utility function. Checks to see if we can color at all. Some objects
	// will never be able to color. If so, we override this function.
	public virtual bool CanColor() {
		return true; // Default to true.
	}
	
	public virtual Color[] PreProcessColors(Color[] colors) {
		// Not a copy: the caller's array is changed in place.
		for(int i = 0; i < colorProcessors.Length && i < colors.Length; ++i) {
			colors[i] = colorProcessors[i].ProcessColor(colors[i]);
		}
		return colors;
	}
	
	// Colors the object with the set of colors we are passing in.
	public void ColorObject(Color[] colors, bool save, bool allowGreyscale) {
		ColorObject(colors, save, allowGreyscale, false);
	}
	
	public void ColorObject(Color[] colors, bool save, bool allowGreyscale, bool forceColor) {
		ColorObject(colors, save, allowGreyscale, forceColor, false);
	}
	
	public void ColorObject(Color[] colors, bool save, bool allowGreyscale, bool forceColor, bool initialColoring) {
		if (CanColor() == false && forceColor == false) {
			// Don't actually color the object/save if we can't color
			// this object type.
			return;
		}
		// The light takes the raw first color, before any preprocessing below.
		if (groundLight != null && colors != null && colors.Length > 0) {
			groundLight.SetColor(colors[0]);
		}
		
		if (colorableEntity == null) {
			colorableEntity = GetComponent<ColorableEntity>();
		}
		
		// Preprocessing is skipped on initial coloring because colors loaded from a save were
		// already processed when first applied.
		if (colorableEntity != null && preProcessColor && initialColoring == false) {
			colors = PreProcessColors(colors);
		}

		if (colorableEntity == null) {
			if (this is IntelligentPathingEntity) {
				Debug.LogError("Colorable entity is null for pathing entity");
			}
			objectColor = colors;
			OnColorObject(colors);
			return;
		}
			
		if (this is SceneryObject && allowGreyscale == false && colorableEntity.hasBeenColored) {
			if (this.worldMap != null) {
				// Assumes colors has at least one entry when a worldMap is set.
				if (ColorUtilities.IsGreyscale(colors[0])) {
					return;
				}
			}
			
			if (this.IsColored()) {
				// This object has already been colored. We don't need to color
				// again if this is a map load and we aren't forcing it.
				return;
			}
		}
		
		if (colorableEntity != null) {
			if (colorableEntity.colorableComponents.Length > 0) {
				// Sized to the component count; extra colors are dropped and missing ones stay
				// default (0,0,0,0), e.g. 3 components and 2 colors leaves objectColor[2] clear.
				objectColor = new Color[colorableEntity.colorableComponents.Length];
				int length = colorableEntity.colorableComponents.Length;
				if (length > colors.Length) {
					length = colors.Length;
				}
				Array.Copy(colors, 0, objectColor, 0, length);
				// Receives the full incoming array, not the trimmed objectColor.
				colorableEntity.SetColor(colors);
			
				// Save ourselves based on new color.
				if (save == true) {
					// Only writes the save entry here; the no-component path above never saves.
					StorageMap.SaveEntryFor(this);
				}
			}
		}
		
		OnColorObject(colors);
	}
	
	public virtual void OnColorObject(Color[] colors) {
		// NOOP
	}
	
	// Called when our object is told to position itself in a new location inside of
	// of the game world.
	public void SetPosition(Vector3 position) {
		if (boundTransform == null) {
			boundTransform = transform;
		}
		OnSetPosition(position);
	}
	
	// Called to add our object to the world. This encompasses creating our object
	// and setting it down for the first time so it can spawn animations and make
	// associations with its world surroundings that were previously not there.
	public void AddToWorld(GameMap gameMap, WorldMap worldMap, int objectID, int world_x, int world_y) {
		// Go ahead and set our configuration data.
		this.objectID = objectID;
		this.world_x = world_x;
		this.world_y = world_y;
		this.gameMap = gameMap;
		this.worldMap = worldMap;
		
		if (boundTransform == null) {
			boundTransform = transform;
		}
		
		// Setup our system based on whether or not we have a save string
		// to initialize from.
		if (StorageMap.HasEntryFor(this)) {
			string saveEntry = StorageMap.GetEntryFor(this);		
			
			Initialize(saveEntry);
		} else {
			Initialize();
		}
		
		if (animationTarget != null && appearAnimations != null && appearAnimations.Length > 0) {
			animationTarget.animation.Play(GetAppearanceAnimation());
		}

		TimeOfDay timeOfDay = TimeSystem.GetInstance().GetTimeOfDay();
		HandleTimeOfDayChange(timeOfDay);
		
		OnAddToWorld();
		InitializeToQuality();
	}
	
	public string GetAppearanceAnimation() {
		// Callers must first check that appearAnimations is non-empty; AddToWorld does.
		return appearAnimations[UnityEngine.Random.Range(0, appearAnimations.Length)];
	}
	
	public virtual bool CanFaceDirection() {
		return true;
	}
	
	// Forces a heading direction based on a vector 2 direction given
	// to the function.
	public void FaceDirection(Vector2 direction) {
		if (CanFaceDirection() == false) {
			// Can't face a direction
			return;
		}
		
		if (rotationTransform == null) {
			rotationTransform = boundTransform;
		}
		
		// X wins over Y for diagonals, and a zero vector leaves the facing unchanged.
		if (direction.x < 0) {
			rotationTransform.forward = leftDirection;
		} else if (direction.x > 0) {
			rotationTransform.forward = rightDirection;
		} else if (direction.y < 0) {
			rotationTransform.forward = downDirection;
		} else if (direction.y > 0) {
			rotationTransform.forward = upDirection;
		}
	}
	
	public virtual void OnEndedInteractionWith(TileBoundObject tbo) {
		// NOOP
	}
	
	// Called when this object is spawned into and placed onto the tile map for the
	// first time.
	public void BindToTile(GameTile tile, bool saveObject) {		
		game_x = tile.x;
		game_y = tile.y;
		bool saveOldNode = false;
		GameTile oldNode = null;
		
		// A previous parent means this is a move: the old save entry is keyed by the old world
		// position, so it is removed before parentTile updates world_x/world_y.
		if (previousParent != null && saveObject) {
			// Save the old tile we are bound to so it can update its colors and
			// configurations.
			saveOldNode = true;
			oldNode = previousParent;
			StorageMap.RemoveSaveFor(this);
		}
		
		parentTile = tile;
		

		ToggleLinks(true);
		OnBindToTile(tile);
		
		if (saveOldNode && saveObject) {
			// We re-save the nodes. This means that the node will grab the new objects as needed.
			gameMap.SaveNode(oldNode);
			// Both the old and new nodes are re-saved, then the entry is written again under the
			// new key.
			gameMap.SaveNode(parentTile);
			StorageMap.SaveEntryFor(this);
		}
	}
	
	// Called when this object is negotiating a bind with a group of tiles
	// whose footprint correspondsd to this object's footprint heights.
	private void ToggleLinks(bool link) {
		// For each node inside of the footprint, bind the system.
		for (int i = 0; i < objectWidth; i++) {
			// For a 2x2 footprint anchored at (1,0) on tile (5,5), this covers x 4..5 and y 5..6.
			int node_x = game_x + i - object_x_Anchor;
			for (int j = 0; j < objectHeight; j++) {
				// The anchor cell is the bound tile itself and is linked by BindToTile, not here.
				if (i == object_x_Anchor && j == object_y_Anchor) {
					continue; // Skip the current anchor position as this tile is bound by the base parameter (this tile)
				}
				int node_y = game_y + j - object_y_Anchor;
				// Footprint cells outside the map are skipped silently.
				if (gameMap.GameCoordinatesAreValid(node_x, node_y)) {
					GameTile gt = gameMap.GetTileAt(node_x, node_y);
					if (link) {
						gt.LinkToObject(this);
					} else {
						gt.UnlinkObject();
					}
				}
			}
		}		
	
	}
	
	public void ReplaceWith(TileBoundObject tbo) {
		// Hooks run before removal so both objects can read each other's state first.
		OnReplaceWith(tbo);
		tbo.ReplacedObject(this);
		if (DestroyOnReplace()) {
			RemoveFromWorld();
		}
	}
	
	// When this object is replaced by another object using the object
	// placment command. By default all objets are destroyed when
	// they are replaced by another object. This can be changed
	// by overriding this method.
	public virtual bool DestroyOnReplace() {
		return true;
	}
	
	public void UnbindFromTile(GameTile tile) {
		// Store our old variable in the event we undo this action.
		previousParent = parentTile;
		parentTile = null;

		ToggleLinks(false);
		OnUnboundFromTile(tile);
	}
	
	public void RemoveFromWorld() {
		OnRemoveFromWorld();
		
		WorldDictionary.GetInstance().DestroyObject(this);
	}
	
	public virtual bool CanIdle() {
		return true; //By default our object can idle
	}
	
	/*
	 * Plays the idle animations at random. Some objects may want to ignore
	 * play idle animations at times. This is used to help define that.
	*/
	public void Idle() {
		if (CanIdle() == false) {
			return;
		}
		
		if (animationTarget != null && !animationTarget.animation.isPlaying && idleAnimations != null && idleAnimations.Length > 0) {
			animationTarget.animation.Play(idleAnimations[UnityEngine.Random.Range(0, idleAnimations.Length) ]);
		}
	}

	public void UpdateObject(float deltaTime) {
		// Idle is tried every update and starts a clip only when nothing is playing.
		if (IsIdling() == false) {
			Idle();
		}
		
		OnUpdateObject(deltaTime);
	}
	
	/*
	 * Returns a key based on our current world_x and world_y value.
	*/
	public string GetKey() {
		// The save key depends on world position, so moving the object changes its key.
		return "i_"+world_x + "_" + world_y;
	}

	public void FromSaveString(string saveString) {
		if (colorableEntity == null) {
			colorableEntity = GetComponent<ColorableEntity>();
		}

		string[] split = saveString.Split(SAVE_ENTRY_DELIM);
		// split2[0] holds the colors and split2[1] the name IDs; the colors always come first.
		string[] split2 = split[0].Split(SAVE_ENTRY_SUB_DELIM);
		
		// Check to see if we should just color by default
		if (colorableEntity != null && colorableEntity.colorByDefault == true && !(this is PlayerObject)) {
			objectColor = colorableEntity.defaultColors;
			
			if (groundLight != null) {
				groundLight.SetColor(colorableEntity.defaultColors[0]);
			}
		} else {
			string[] colorSplit = split2[0].Split('|');
			List<Color> colors = new List<Color>();
			for (int i = 0; i < colorSplit.Length; i++) {
				if (!string.IsNullOrEmpty(colorSplit[i])) {
					colors.Add(ColorUtilities.StringToColor(colorSplit[i]));
				}
			}
			
			objectColor = colors.ToArray();
			// Passes initialColoring so stored colors are not preprocessed again, and save is
			// false so loading doesn't write back.
			ColorObject(objectColor, false, true, false, true);
		}
		
		if (split2.Length > 1) {
			// Always parse the ID values:			
			string[] ids = split2[1].Split('|');
			// A count that doesn't match the keys is ignored, so the name getter picks new IDs.
			if (ids.Length == objectNameKeys.Length) {
				objectNameIDs = new int[objectNameKeys.Length];
				for (int i = 0; i < ids.Length; i++) {
					if (!int.TryParse(ids[i], out objectNameIDs[i])) {
						Debug.LogWarning("Error parsing ID: " + ids[i]);
						objectNameIDs = null; // Force regeneration
						break;
					}
				}
			}
		}
		
		// Split[0] denotes the object save header.
		// Check to see if we have any lines beyond the header.
		if (split.Length > 1) {
			OnFromSaveString(split[1]);
		}
	}
	
	public string ToSaveString() {
		StringBuilder sb = new StringBuilder();
		sb.Append(string.Empty);
		
		if (objectColor != null) {
			for (int i = 0; i < objectColor.Length; i++) {
				sb.Append(ColorUtilities.ColorToString(objectColor[i]));
				// Every color is followed by '|', so the trailing empty piece is skipped when
				// parsing.
				sb.Append('|');
			}
		}

		sb.Append(SAVE_ENTRY_SUB_DELIM);
		
		if (objectNameIDs != null) {
			for (int i = 0; i < objectNameIDs.Length; i++) {
				sb.Append(objectNameIDs[i]);
				if (i != (objectNameIDs.Length - 1)) {
					sb.Append('|');
				}
			}
		}
		
		// The subclass text is appended with no separator, so it must start with SAVE_ENTRY_DELIM
		// itself to be parsed back as split[1].
		sb.Append(OnToSaveString());
		return sb.ToString();
	}
	
	public bool IsSaveable() {
		return this.saveable;
	}
	
	/// <summary>
	/// Pathing entities and scenery can never move onto this object unless a subclass overrides it.
	/// </summary>
	public virtual bool CanMoveOnto(TileBoundObject tbo) {
		if (tbo is PathingEntity) {
			return false;
		}
		
		if (tbo is SceneryObject) {
			return false;
		}
		
		return true;
	}
	
	// Inherited from IDialogue. Returns the name of the recipient.
	public virtual string GetRecipientName() {
		return this.name;
	}
	
	public override void OnInitializeToQuality(PlatformOptimizer.QualityLevel qualityLevel) {
	}
	
	public override void OnQualityLevelChanged(PlatformOptimizer.QualityLevel qualityLevel) {
	}
	
	public Transform brainBind;
	public Transform GetBrainBind() {
		return this.brainBind;
	}
	
	public virtual void BindBrain(BrainHub brainHub) {
		brainHub.InitializeHubToObject(objectName);
	}
}
