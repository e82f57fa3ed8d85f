/*
 * Keeps a fixed, odd-sized board of GameTiles sized to the camera view, which acts as a scrolling
 * window onto a wrapping WorldMap grid whose node under the centre tile is world_x, world_y.
 * Initialize builds the tiles and a single ground quad whose point-filtered texture holds one
 * texel per tile, then restores or creates the saved focal point, which paints colors and spawns
 * objects from the nodes. A one-tile move is carried by BeginMovement, then UpdateMovement each
 * frame with progress n from 0 to 1, then CompleteMovement, which shifts the focal point, moves
 * tile contents one tile, repaints and saves. SetColorAt repaints world nodes around a tile and
 * drives scoring, buried pickups, plant growth and scenery coloring.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SoldaVo.TidyTileMapper.Utilities.Pathing;

/// <summary>
/// The save entry is the focal world coordinate written as "x,y" under the key "CS"; the pathing
/// queries answer from board bounds and tile occupancy alone.
/// </summary>
public class GameMap : VariableQualityObject, IPathMap, ISaveable {

	/// <summary>
	/// Filled lazily by GetInstance and emptied by ClearInstance.
	/// </summary>
	private static GameMap instance = null;

	/// <summary>
	/// World coordinate of the node under the centre tile; every board-to-world conversion is an
	/// offset from it, and CompleteMovement passes it through WrapNumber with the world size after
	/// each move.
	/// </summary>
	public int world_x, world_y;
	/// <summary>
	/// Board index of the player's tile. Initialize sets it to half the board size, then CreateMesh
	/// may replace it from a raycast; the player is bound here and CanMoveTo refuses it to
	/// everything else.
	/// </summary>
	public int centre_x, centre_y;
	/// <summary>
	/// Both are forced odd in InitializeMapDimensions so a single middle tile exists, e.g. 12
	/// becomes 13.
	/// </summary>
	public int mapWidth, mapHeight;
	public float tileSize;
	/// <summary>
	/// Tiles keep their array slot for the whole session; moving shifts their contents, not the
	/// tiles.
	/// </summary>
	private IndexedMultiArray<GameTile> map;

	/// <summary>
	/// World-coordinate-to-node cache refreshed by PaintMap and SetBoundObjectAt; PaintMap's spawn
	/// pass reads nodes from here after its paint pass has filled every board cell.
	/// </summary>
	private Dictionary<Vector2, WorldNode> worldNodes = new Dictionary<Vector2, WorldNode>(new StorageMap.Vector2Comparer());

	public Camera gameCamera;

	/// <summary>
	/// Depth handed to ScreenToWorldPoint when the screen corners are projected; the quality
	/// callbacks copy one of these into worldDepth.
	/// </summary>
	public float lowQuality_worldDepth;
	public float highQuality_worldDepth;
	private float worldDepth;

	/// <summary>
	/// Extra tiles added beyond the visible count before the count is rounded up to odd.
	/// </summary>
	public int lowQuality_widthBuffer;
	public int highQuality_widthBuffer;
	public int lowQuality_heightBuffer;
	public int highQuality_heightBuffer;

	private int widthBuffer;
	private int heightBuffer;

	private Vector3 upperLeft, lowerRight, upperRight, lowerLeft;
	private Vector3 centre;

	private Texture2D groundTexture;
	private Mesh mesh;
	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;

	private GameObject meshObject;
	private Transform meshTransform;
	public Material highQuality_material;
	public Material lowQuality_material;
	/// <summary>
	/// Active ground material; it receives the ground texture, and its detail texture sits under
	/// "_Alpha" at Low quality and "_BumpMap" otherwise, which is why every offset and scale call
	/// branches on quality.
	/// </summary>
	public Material material;

	private WorldMap worldMap;
	private CaS_AudioManager audioManager;

	public float timeforPlantToGrow = 5f;
	/// <summary>
	/// Brightening applied to the four scenery colors built in SetColorAt.
	/// </summary>
	public float treeBrightenIntensity = 0.15f;
	/// <summary>
	/// Threshold handed to ColorUtilities.IsStrong in CanPlaceSceneryAt; a node passing it, or a
	/// black node, gets a plant.
	/// </summary>
	public float differenceThreshold = 0.4f;
	public int MAX_FILL_RATE = 2000;

	private PlayerObject player;
	private WeatherController weatherSystem;
	public AnimationCurve colorCurve;
	/// <summary>
	/// Set by InitializeMapFromSave: true when no save entry existed.
	/// </summary>
	private bool isNewMap = true;

	/// <summary>
	/// Scenery ID placed by AddSceneryAt wherever a node's color allows a plant.
	/// </summary>
	public int plantID = 16;

	public PlayerObject GetPlayer() {
		return player;
	}

	public bool IsNewMap() {
		return isNewMap;
	}

	/// <summary>
	/// Order matters: InitializeToQuality runs before the dimension and mesh steps, which read
	/// worldDepth, the buffers and material; GenerateMap creates groundTexture before
	/// InitializeMapFromSave paints into it; and weatherSystem and audioManager must be set first,
	/// since SetCurrentFocalPoint calls both.
	/// </summary>
	public void Initialize(WorldMap worldMap) {
		audioManager = AudioManager.GetInstance() as CaS_AudioManager;
		if(audioManager == null) {
			Debug.LogError("Audio manager is null! Fucked it!");
		}
		InitializeToQuality();

		this.worldMap = worldMap;
		
		if(gameCamera == null) {
			gameCamera = Camera.main;
		}

		InitializeMapDimensions();
		// Provisional centre, e.g. a 21 by 15 board gives 10, 7; CreateMesh, reached through
		// GenerateMap, overwrites it when its raycast hits.
		centre_x = (int)(map.width * 0.5f);
		centre_y = (int)(map.height * 0.5f);
		weatherSystem = FindObjectOfType(typeof(WeatherController)) as WeatherController;
		GenerateMap();
		InitializeMapFromSave();
	}

	public Texture2D GetGroundTexture() {
		return groundTexture;
	}

	/// <summary>
	/// With a saved entry the focal point comes from the string; otherwise the board starts at
	/// world 0, 0 and an entry is written at once, so HasExistingWorld then returns true.
	/// </summary>
	public void InitializeMapFromSave() {
		if(StorageMap.HasEntryFor(this)) {
			string saveString = StorageMap.GetEntryFor(this);
			FromSaveString(saveString);
			isNewMap = false;
		}
		else {
			SetCurrentFocalPoint(0, 0);
			isNewMap = true;
			StorageMap.SaveEntryFor(this);
		}
	}

	/// <summary>
	/// Last direction given to UpdateMovement; CompleteMovement puts it back to zero.
	/// </summary>
	private Vector2 movementDirection = Vector2.zero;

	public float GetColorCurveValue(float n) {
		return colorCurve.Evaluate(n);
	}

	/// <summary>
	/// Reads the node under a board tile and hands the same instance back to SetNodeAt with the
	/// true flag SetColorAt also passes after changing a node.
	/// </summary>
	public void SaveNode(GameTile tile) {
		int world_x, world_y;
		MapToWorldCoordinates(tile.x, tile.y, out world_x, out world_y);
		WorldNode node = worldMap.GetNodeAt(world_x, world_y);

		worldMap.SetNodeAt(world_x, world_y, node, true);
	}

	/// <summary>
	/// Takes world coordinates and falls back to white when the world map has no node.
	/// </summary>
	public Color GetWorldColorAt(int x, int y) {
		WorldNode node = worldMap.GetNodeAt(x, y);
		if(node != null) {
			return node.color;
		}
		Debug.LogWarning("Node is null for: " + x + "," + y + " - returning default color");
		return Color.white;
	}

	/// <summary>
	/// Takes board coordinates; the fallback reads the ground texel at the same indices, which
	/// PaintMap writes from the node color.
	/// </summary>
	public Color GetGameColorAt(int x, int y) {
		WorldNode node = GetNodeForGameCoord(x, y);
		if(node != null) {
			return node.color;
		}
		Debug.LogWarning("Node is null for: " + x + "," + y + " - returning texture color");
		return groundTexture.GetPixel(x, y);
	}

	/// <summary>
	/// Fetches an object for the ID, registers it at the wrapped world coordinate, then adds it to
	/// the tile's scenery list rather than as its bound object. Returns null for an unknown ID or
	/// an off-board tile.
	/// </summary>
	public TileBoundObject AddSceneryAt(int x, int y, int sceneryID) {
		TileBoundObject tbo = WorldDictionary.GetInstance().GetObjectForID(sceneryID);

		if(tbo == null) {
			Debug.LogWarning("No scenery found for id: " + sceneryID);
			return null;
		}

		GameTile tile = GetTileAt(x, y);
		if(tile == null) {
			return null;
		}

		int world_x, world_y;
		MapToWorldCoordinates(x, y, out world_x, out world_y);
		tbo.AddToWorld(this, worldMap, sceneryID, world_x, world_y);
		tile.AddScenery(tbo);

		return tbo;
	}

	/// <summary>
	/// Default coloring: blending on, scenery colored only by non-greyscale paint, tiles holding a
	/// Plant left untouched.
	/// </summary>
	public int SetColorAt(Color c, int g_x, int g_y, int radius, bool updateTexture) {
		return SetColorAt(c, g_x, g_y, radius, updateTexture, true, false, false);
	}

	/// <summary>
	/// Visits the square g_x ± radius by g_y ± radius and paints the positions IsWithinRadius
	/// accepts; radius 1 gives nine candidates. Returns how many accepted nodes had color before
	/// painting, and adds that count to the World_Color score, or subtracts it when c is greyscale.
	/// </summary>
	public int SetColorAt(Color c, int g_x, int g_y, int radius, bool updateTexture, bool brightenAutomatically, bool allowSceneryColoring, bool colorPlants) {
		Vector3 centre = new Vector3(g_x, g_y, 0);
		// Greyscale paint acts as an eraser: it skips nodes that are already greyscale, never
		// brings up buried objects, and colors scenery only when allowSceneryColoring is set.
		bool isGreyscale = ColorUtilities.IsGreyscale(c);
		int totalNumScoreIncrement = 0;

		for(int x = g_x - radius; x <= g_x + radius; x++) {
			for(int y = g_y - radius; y <= g_y + radius; y++) {
				float diff;
				if(MapUtilities.IsWithinRadius(centre, new Vector3(x, y, 0), radius, out diff)) {
					// Positions off the board have no tile but still paint their world node, since
					// MapToWorldCoordinates wraps any board index.
					GameTile tile = GetTileAt(x, y);

					// Plants have special logic to handle coloring
					Plant plant = null;
					if(tile != null) {
						plant = tile.GetScenery(typeof(Plant)) as Plant;
						// With colorPlants off, a tile holding a Plant is skipped completely, its
						// node included.
						if(plant != null && !colorPlants) {
							continue;
						}
					}

					int world_x, world_y;
					MapToWorldCoordinates(x, y, out world_x, out world_y);
					WorldNode node = worldMap.GetNodeAt(world_x, world_y);
					Color startColor = node.color;
					Color transitionalColor = c;

					// Entered when either the paint or the existing node color has color; painting
					// grey over grey leaves the node as it was.
					if(!isGreyscale || !ColorUtilities.IsGreyscale(startColor)) {
						if(brightenAutomatically) {
							// The node color moves toward c by the weight diff from
							// IsWithinRadius, then gets a small random variation; without blending
							// the node takes c exactly.
							transitionalColor = ColorUtilities.VaryColor(Color.Lerp(startColor, c, diff), 0.05f, true);
						}
						
						node.color = transitionalColor;
						ColorTracker.TrackColor(transitionalColor);

						// Counted only when the node had color before, so colored paint over grey
						// adds no score.
						if(!ColorUtilities.IsGreyscale(startColor)) {
							totalNumScoreIncrement++;
						}
						worldMap.SetNodeAt(world_x, world_y, node, true);
						if(updateTexture) {
							// Texels are written per tile and uploaded by a single Apply after the
							// loop.
							groundTexture.SetPixel(x, y, transitionalColor);
						}
						// Buried objects surface only for colored paint on an on-board tile; when
						// a SceneryObject is bound there, the buried object stays in the node.
						if(node.HasBuriedObject() && !isGreyscale && tile != null) {
							bool dropPickup = true;

							if(tile.HasBoundObject()) {
								TileBoundObject bound = tile.GetBoundObject();
								// SceneryObjects perform their pickup logic internally
								if(bound is SceneryObject) {
									dropPickup = false;
								}
							}

							if(dropPickup) {
								int objectID = node.buriedObject;
								node.RemoveBuriedObject();
								// Uses the default nearest-tile search, so an occupied tile sends
								// the pickup to a free neighbour.
								SpawnPickupObject(objectID, x, y);
							}
						}
					}

					// Has tile
					if(tile != null) {
						// When the node branch was skipped, transitionalColor is still c, so the
						// tile records the paint color while the node keeps its own.
						tile.worldColor = transitionalColor;

						if(colorPlants && plant != null) {
							plant.ColorObject(new Color[]{transitionalColor}, false, true);
						}

						// Painting can make a node strong enough for a plant; the check uses the
						// node just painted, and AddSceneryAt places plantID there.
						if (!tile.HasScenery(typeof(Plant)) 
							&& !tile.HasScenery(typeof(DiamondNode))
							&& CanPlaceSceneryAt(node)) 
						{
							AddSceneryAt(x, y, plantID);
						}

						if(tile.HasBoundObject()) {
							if(!isGreyscale || allowSceneryColoring) {
								SceneryObject tileObject = tile.GetBoundObject() as SceneryObject;
								if(tileObject != null) {
									// Scenery objects color themselves internally
									if(!tileObject.IsColored()) {
										// Trees currently have multiple models, one for each time of day
										Color[] colors = new Color[4];
										// Each of the four colors is varied and brightened on its
										// own; index 0 is then inverted per channel, e.g. a
										// brightened (0.3, 0.7, 0.5) becomes (0.7, 0.3, 0.5).
										for(int i = 0; i < 4; i++) {
											colors[i] = ColorUtilities.BrightenColor(ColorUtilities.VaryColor(
												tile.worldColor, 0.25f, true), treeBrightenIntensity);

											if(i == 0) {
												colors[i].r = 1.0f - colors[i].r;
												colors[i].g = 1.0f - colors[i].g;
												colors[i].b = 1.0f - colors[i].b;
											}
										}
										
										tileObject.ColorObject(colors, true, true);
									}
								}
							}
						}
					}
				}
			}
		}
		// The sign follows the paint, not the count: greyscale paint over colored nodes lowers the
		// score.
		if(totalNumScoreIncrement != 0) {
			WorldMap.PickupScoreMappings mapping = worldMap.GetMappingForType(PickupType.World_Color);
			if(isGreyscale) {
				mapping.IncrementScore(-totalNumScoreIncrement);
			}
			else {
				mapping.IncrementScore(totalNumScoreIncrement);
			}
		}
		if(updateTexture) {
			groundTexture.Apply();
		}
		return totalNumScoreIncrement;
	}

	/// <summary>
	/// Forwards the change to every bound object on the board, then sends the ground color under
	/// the focal world coordinate to audio.
	/// </summary>
	public void HandleTimeOfDayChange(TimeOfDay timeOfDay) {
		Debug.Log("Handling time of day change: " + timeOfDay);

		// Update our bound objects
		for(int x = 0; x < mapWidth; x++) {
			for(int y = 0; y < mapHeight; y++) {
				GameTile tile = GetTileAt(x, y);
				if (tile.HasBoundObject()) {
					TileBoundObject boundObject = tile.GetBoundObject();
					boundObject.HandleTimeOfDayChange(timeOfDay);
				}
			}
		}

		// Update our tiles
		Color groundColor = GetWorldColorAt(world_x, world_y);
		Debug.LogWarning("processing time change: " + groundColor + TimeSystem.GetInstance().GetTimeOfDay());
		audioManager.ProcessGroundColor(groundColor, timeOfDay);
	}

	/// <summary>
	/// Defaults to searching for a free neighbour when the tile is occupied, without removing
	/// anything.
	/// </summary>
	public TileBoundObject SpawnPickupObject(int objectID, int g_x, int g_y) {
		return SpawnPickupObject(objectID, g_x, g_y, true);
	}

	public TileBoundObject SpawnPickupObject(int objectID, int g_x, int g_y, bool getNearest) {
		return SpawnPickupObject(objectID, g_x, g_y, getNearest, false);
	}

	/// <summary>
	/// Relocates only when the requested tile is occupied and either getNearest is set or it is the
	/// centre tile. destroyExisting removes whatever sits on the tile finally chosen, so with
	/// getNearest off it clears the requested tile; a tile still occupied afterwards stops the
	/// spawn.
	/// </summary>
	public TileBoundObject SpawnPickupObject(int objectID, int g_x, int g_y, bool getNearest, bool destroyExisting) {
		GameTile tile = GetTileAt(g_x, g_y);
		if(tile.IsOccupied()) {
			if((tile.x == centre_x && tile.y == centre_y) || getNearest) {
				tile = GetFreeTileNear(g_x, g_y, Vector2.zero);
			}
			if(destroyExisting && tile != null) {
				tile.RemoveObjectFromWorld();
			}
		}

		if(tile == null) {
			Debug.LogWarning("No free tiles available when spawning: " + objectID);
			return null;
		}
		
		if(tile.IsOccupied()) {
			Debug.LogWarning("Returning occupied tile when spawning pickup!");
			return null;
		}
		
		TileBoundObject pickup = WorldDictionary.GetInstance().GetObjectForID(objectID);
		
		int world_x, world_y;

		MapToWorldCoordinates(tile.x, tile.y, out world_x, out world_y);
		pickup.AddToWorld(this, worldMap, objectID, world_x, world_y);
		
		// Binds with save set, so the world node records the pickup as well as the tile.
		SetBoundObjectAt(tile.x, tile.y, pickup, true);
		return pickup;
	}

	/// <summary>
	/// Never places on x, y itself, since GetFreeTileNear skips that tile. The critter faces from
	/// the requested point to the tile found, e.g. requested 5, 5 and placed at 6, 5 gives
	/// direction (1, 0).
	/// </summary>
	public void SpawnCritterAt(int x, int y) {
		GameTile tile = GetFreeTileNear(x, y, Vector2.zero);

		if(tile == null) {
			Debug.LogWarning("Could not get free tile near: " + x + "," + y);
			return;
		}

		TileBoundObject critter = WorldDictionary.GetInstance().GetSpawnForType(WorldDictionary.EntryType.Critter, 0);
		
		if(critter == null) {
			Debug.LogWarning("Could not get critter");
			return;
		}

		int critterID = critter.objectID;
		// Fetch again correctly
		critter = WorldDictionary.GetInstance().GetObjectForID(critterID);

		Critter c = critter as Critter;
		Debug.LogWarning("Spawned: " + c.name);

		Vector2 direction = CoordinatesToDirection(x, y, tile.x, tile.y);

		int world_x, world_y;

		MapToWorldCoordinates(tile.x, tile.y, out world_x, out world_y);
		c.AddToWorld(this, worldMap, critter.objectID, world_x, world_y);
		SetBoundObjectAt(tile.x, tile.y, c);
		c.FaceDirection(direction);
	}

	/// <summary>
	/// Snaps a transform to the tile's current, possibly in-transit position; x and y must be on
	/// the board.
	/// </summary>
	private void BindTransformToMap(int x, int y, Transform t) {
		GameTile tile = map.GetItemAt(x, y);
		t.position = tile.position;
	}

	public bool CanPlaceSceneryAt(WorldNode node) {
		return ColorUtilities.IsStrong(node.color, differenceThreshold) || ColorUtilities.IsBlack(node.color);
	}

	/// <summary>
	/// Per-frame tick handed to every tile on the board.
	/// </summary>
	public void UpdateMap(float deltaTime) {
		for(int i = 0; i < mapWidth; i++) {
			for(int j = 0; j < mapHeight; j++) {
				GameTile tile = map.GetItemAt(i, j);
				tile.UpdateTile(deltaTime);
			}
		}
	}

	public WorldNode GetNodeForGameCoord(int x, int y) {
		int world_x, world_y;
		MapToWorldCoordinates(x, y, out world_x, out world_y);
		return worldMap.GetNodeAt(world_x, world_y);
	}

	/// <summary>
	/// Searches only the 3 by 3 block around x, y, skipping x, y itself, and returns the first
	/// valid, unoccupied tile or null. A bias at or below zero on an axis scans it from -1 to +1, a
	/// positive bias from +1 to -1; a non-zero bias.x scans column by column, otherwise row by row.
	/// For 4, 4 with zero bias the order starts (3,3), (4,3), (5,3), (3,4), (5,4).
	/// </summary>
	public GameTile GetFreeTileNear(int x, int y, Vector2 bias) {
		// Just in case we actually want to weight our positioning, we'll make this
		// biased properly
		int startX, endX, startY, endY, jumpX, jumpY;

		if(bias.x <= 0) {
			startX = x+2;
			endX = x-1;
			jumpX = 1;
		}
		else {
			startX = x-2;
			endX = x+1;
			jumpX = -1;
		}

		if(bias.y <= 0) {
			startY = y+2;
			endY = y-1;
			jumpY = 1;
		}
		else {
			startY = y-2;
			endY = y+1;
			jumpY = -1;
		}

		// Only this branch also skips the centre tile. Coordinates off the board count as free in
		// IsTileOccupied, so they are passed over here.
		if(bias.x != 0) {
			for(int i = endX; i != startX; i+= jumpX) {
				for(int j = endY; j != startY; j+= jumpY) {
					if(i == x && j == y) {
						continue;
					}
					if(i == centre_x && j == centre_y) {
						continue;
					}
					if(GameCoordinatesAreValid(i, j) && !IsTileOccupied(i, j)) {
						return GetTileAt(i, j);
					}
				}
			}
		}
		else {
			for(int j = endY; j != startY; j+= jumpY) {
				for(int i = endX; i != startX; i+= jumpX) {
					if(i == x && j == y) {
						continue;
					}
					if(GameCoordinatesAreValid(i, j) && !IsTileOccupied(i, j)) {
						return GetTileAt(i, j);
					}
				}
			}
		}

		return null;
	}

	public WorldNode GetWorldNodeAt(int g_x, int g_y) {
		int world_x, world_y;
		MapToWorldCoordinates(g_x, g_y, out world_x, out world_y);
		return worldMap.GetNodeAt(world_x, world_y);
	}

	/// <summary>
	/// Returns the neighbour that receives this tile's contents, opposite to the movement because
	/// the world scrolls under a fixed player: moving right targets x - 1. The x component wins
	/// over y; a zero direction or an off-board target gives null, which CompleteMovement treats as
	/// falling off the edge.
	/// </summary>
	private GameTile GetTargetTile(int x, int y, Vector2 movementDirection) {
		int target_x = x;
		int target_y = y;

		if(movementDirection.x > 0) { // Moving right
			target_x -= 1;
		}
		else if(movementDirection.x < 0) { // Moving left
			target_x += 1;
		}
		else if(movementDirection.y > 0) { // Moving up
			target_y -= 1;
		}
		else if(movementDirection.y < 0) { // Moving down
			target_y += 1;
		}
		else {
			return null;
		}

		if(!GameCoordinatesAreValid(target_x, target_y)) {
			return null;
		}

		return map.GetItemAt(target_x, target_y);
	}

	/// <summary>
	/// Components are truncated to int, so only whole-tile directions give a step; target indices
	/// are not checked and can lie off the board.
	/// </summary>
	public void BeginMovement(Vector2 movementDirection, float movementSpeed) {
		for(int x = 0; x < map.width; x++) {
			int target_x = x + (int)movementDirection.x;
			for(int y = 0; y < map.height; y++) {
				GameTile tile = map.GetItemAt(x, y);
				int target_y = y + (int)movementDirection.y;
				tile.BeginTransit(target_x, target_y);
			}
		}
	}

	public void GetCentreCoordinates(out int x, out int y) {
		x = centre_x;
		y = centre_y;
	}

	public Vector2 CoordinatesToDirection(int x1, int y1, int x2, int y2) {
		return new Vector2(x2-x1, y2-y1);
	}

	public void DirectionToGameCoordinates(Vector2 movementDirection, int tile_x, int tile_y, out int game_x, out int game_y) {
		game_x = tile_x + (int)movementDirection.x;
		game_y = tile_y + (int)movementDirection.y;
	}

	/// <summary>
	/// Board y runs along world z; one unit of direction is one tileSize, and height is kept.
	/// </summary>
	public Vector3 DirectionToGamePosition(Vector2 movementDirection, Vector3 position) {
		float target_x = position.x + movementDirection.x * tileSize;
		float target_z = position.z + movementDirection.y * tileSize;

		return new Vector3(target_x, position.y, target_z);
	}

	public Vector2 GetMovementDirection() {
		return movementDirection;
	}

	/// <summary>
	/// Needs the player to exist, which SetCurrentFocalPoint or PaintMap provides.
	/// </summary>
	public float GetMovementSpeed() {
		return player.walkSpeed;
	}

	/// <summary>
	/// n is move progress from 0 to 1. Each tile slides from its fixed position toward the spot one
	/// tile against the movement; with tileSize 2 and n 0.5 a rightward move shifts every tile 1
	/// unit toward -x.
	/// </summary>
	public void UpdateMovement(Vector2 movementDirection, float n) {
		this.movementDirection = movementDirection;

		// Update tile positions
		for(int x = 0; x < map.width; x++){
			for(int y = 0; y < map.height; y++) {
				GameTile tile = map.GetItemAt(x, y);
				tile.position = Vector3.Lerp(
					tile.fixedPosition, 
					DirectionToGamePosition(-movementDirection, tile.fixedPosition),
					n);
				tile.UpdateTransit();
			}
		}
		
		// Update ground material
		float displacement_x = 1f / groundTexture.width;
		// The ground texture holds one texel per tile, so n divided by its width scrolls it by n
		// of a tile, e.g. width 32 and n 0.5 give 0.015625.
		float displacement_y = n * displacement_x;

		Vector2 offsets = new Vector2(movementDirection.x * displacement_y, movementDirection.y * displacement_y);
		material.mainTextureOffset = offsets;

		// GenerateMap scales the detail texture to repeat once per tile, so an offset of n there
		// is also n of a tile.
		offsets = new Vector2(movementDirection.x * n, movementDirection.y * n);

		if(PlatformOptimizer.GetCurrentQualityLevel() == PlatformOptimizer.QualityLevel.Low) {
			material.SetTextureOffset("_Alpha", offsets);
		}
		else {
			material.SetTextureOffset("_BumpMap", offsets);
		}
	}

	/// <summary>
	/// Contents must travel without being moved twice, so iteration starts at the edge they move
	/// toward: a rightward move sends contents to x - 1, so columns run from 0 upward, and a
	/// leftward move runs from mapWidth - 1 downward; rows follow the same rule.
	/// </summary>
	public void CompleteMovement(Vector2 movementDirection) {
		
		// Loop variables which we use to iterate over the game 
		// board from the lowest to highest depth/breadth
		int i = 0;
		int i_max = mapWidth;
		int i_mod = 1;
		int j_start = 0;
		int j_max = mapHeight;
		int j_mod = 1;

		if(movementDirection.x < 0) {
			i = mapWidth - 1;
			i_max = -1;
			i_mod = -1;
		}

		// Assign tiles to their new location
		if(movementDirection.y < 0) {
			j_start = mapHeight - 1;
			j_max = -1;
			j_mod = -1;
		}

		// The player is lifted off the centre tile first so it is not shifted with the rest, and
		// is bound back after the loop.
		SetBoundObjectAt(centre_x, centre_y, null);

		// The focal point moves before the loop, so SetBoundObjectAt below maps each target tile
		// to the same world cell its object held before, keeping objects fixed in the world while
		// the board scrolls.
		world_x = MapUtilities.WrapNumber(world_x + (int)movementDirection.x, worldMap.worldWidth);
		world_y = MapUtilities.WrapNumber(world_y + (int)movementDirection.y, worldMap.worldHeight);

		for(; i != i_max; i += i_mod){
			for(int j = j_start; j != j_max; j += j_mod){
				GameTile tile = map.GetItemAt(i, j);
				// Finalize position from transition
				// Update GameObject position at the same time
				tile.EndTransit();
				
				GameTile target_tile = GetTargetTile(i, j, movementDirection);
				// Resets the transit position after EndTransit so the next move starts from the
				// fixed slot.
				tile.transitoryPosition = tile.fixedPosition;

				// Unlink edge cases (they "disappear" off the edge)
				if(target_tile == null) {
					if(tile.HasBoundObject()) {
						tile.RemoveObjectFromWorld();
					}
					tile.UnlinkObject();
					tile.ClearScenery(true);
				}
				else {
					// Scenery moves to the target tile for every tile, the centre included; only
					// the centre's bound object is skipped. The edge case clears with true, while
					// this move clears with false after handing the list over.
					List<TileBoundObject> tileScenery = tile.GetAllScenery();
					if(tileScenery.Count > 0) {
						tile.UnbindScenery();
						target_tile.AddScenery(tileScenery);
						tile.ClearScenery(false);
					}

					if(i == centre_x && j == centre_y) {
						continue;
					}
					else {
						if(tile.HasBoundObject()) {
							// Moves the object in the scene and rebinds it with save off; the move
							// itself is stored through the focal point saved below.
							tile.SetObjectPosition(target_tile.position);

							TileBoundObject tbo = tile.GetBoundObject();
							// This is the highest cost function, which is just how it is.
							tile.UnbindObject();
							SetBoundObjectAt(target_tile.x, target_tile.y, tbo, false);
						}
					}
				}
			}
		}

		// Override player back onto the map
		SetBoundObjectAt(centre_x, centre_y, player);
		// Repaints the whole texture but spawns only on the newly revealed edge, then zeroes the
		// offsets because the tiles are back on their fixed positions and the texture now holds
		// the shifted colors.
		SetCurrentFocalPoint(world_x, world_y, movementDirection);
		material.mainTextureOffset = Vector2.zero;

		if(PlatformOptimizer.GetCurrentQualityLevel() == PlatformOptimizer.QualityLevel.Low) {
			material.SetTextureOffset("_Alpha", Vector2.zero);
		}
		else {
			material.SetTextureOffset("_BumpMap", Vector2.zero);
		}

		StorageMap.SaveEntryFor(this);

		this.movementDirection = Vector2.zero;
	}

	/// <summary>
	/// Returns null for any index off the board.
	/// </summary>
	public GameTile GetTileAt(int x, int y) {
		if(!GameCoordinatesAreValid(x, y)) {
			return null;
		}
		return map.GetItemAt(x, y);
	}

	public void ProcessTimeChange() {
		Color worldColor = GetWorldColorAt(world_x, world_y);
	}

	/// <summary>
	/// Initial placement: paints and spawns over the whole board, feeds the focal ground color to
	/// weather and audio, and spawns the player at the centre only if painting did not already
	/// produce one from a saved node.
	/// </summary>
	private void SetCurrentFocalPoint(int x, int y) {
		world_x = x;
		world_y = y;
		PaintMap(0, 0, map.width-1, map.height-1);
		Color wc= GetWorldColorAt(x, y);

		weatherSystem.ProcessColor( wc, meshTransform);
		audioManager.ProcessGroundColor(wc);
		if(player == null) {
			player = WorldDictionary.GetInstance().GetSpawnForType(WorldDictionary.EntryType.Player, 0) as PlayerObject;
			SetBoundObjectAt(centre_x, centre_y, player);
		}
	}

	/// <summary>
	/// Repaint after a one-tile move: the spawn pass covers only the edge entering view, the last
	/// column for a rightward move, row 0 for a downward one. A zero direction limits it to tile 0,
	/// 0.
	/// </summary>
	private void SetCurrentFocalPoint(int x, int y, Vector2 movementDirection) {
		world_x = x;
		world_y = y;

		int start_x = 0;
		int start_y = 0;
		int end_x = 0;
		int end_y = 0;

		if(movementDirection.x > 0) {
			// moving right
			start_x = mapWidth-1;
			end_x = mapWidth-1;
			start_y = 0;
			end_y = mapHeight-1;
		}
		else if(movementDirection.x < 0) {
			// moving left
			start_x = 0;
			end_x = 0;
			start_y = 0;
			end_y = mapHeight-1;
		}
		else if(movementDirection.y > 0) {
			// moving up
			start_x = 0;
			end_x = mapWidth-1;
			start_y = mapHeight-1;
			end_y = mapHeight-1;
		}
		else if(movementDirection.y < 0) {
			// moving down
			start_x = 0;
			end_x = mapWidth-1;
			start_y = 0;
			end_y = 0;
		}

		PaintMap(start_x, start_y, end_x, end_y);
		Color wc= GetWorldColorAt(x, y);

		weatherSystem.ProcessColor( wc, meshTransform);
		audioManager.ProcessGroundColor(wc);
	}
	
	public void SetBoundObjectAt(int g_x, int g_y, TileBoundObject tbo) {
		SetBoundObjectAt(g_x, g_y, tbo, true);
	}

	/// <summary>
	/// Does nothing off the board. Otherwise the world node under the tile takes tbo, or null, and
	/// the tile binds or unbinds it; save is passed on to the tile's BindObject.
	/// </summary>
	public void SetBoundObjectAt(int g_x, int g_y, TileBoundObject tbo, bool save) {
		if(!GameCoordinatesAreValid(g_x, g_y)) {
			return;
		}
		
		int world_x, world_y;
		MapToWorldCoordinates(g_x, g_y, out world_x, out world_y);
		Vector2 key = new Vector2(world_x, world_y);
		// The node is fetched through the world map each time: StorageMap replaces a node it has
		// evicted, and a cached instance would then take the binding without ever being saved.
		WorldNode node = worldMap.GetNodeAt(world_x, world_y);
		worldNodes[key] = node;
		node.boundObject = tbo;

		// We still use node boundobject to track our tile bound objects, but 
		// the tiles now track their own bound objects individually so that 
		// they can contain more than one object for layering purposes

		GameTile tile = GetTileAt(g_x, g_y);
		if(tile != null) {
			if(tbo == null) {
				tile.UnbindObject();
			}
			else {
				tile.BindObject(tbo, save);
			}
		}
	}

	private void PaintMap(int start_x, int start_y, int end_x, int end_y) {
		int world_x, world_y;
		
		// The whole board is repainted on every call, while the start and end range limits only
		// the scenery and spawn pass. Moving therefore respawns objects only on the newly revealed
		// edge.
		for(int i = 0; i < mapWidth; i ++) {
			for(int j = 0; j < mapHeight; j ++) {
				MapToWorldCoordinates(i, j, out world_x, out world_y);
				Vector2 key = new Vector2(world_x, world_y);
				WorldNode node = worldMap.GetNodeAt(world_x, world_y);
				worldNodes[key] = node;
				groundTexture.SetPixel(i, j, node.color);
			}
		}
		groundTexture.Apply();

		// Spawn pass over the requested range; nodes come from worldNodes, which the paint pass
		// just refreshed for every board cell.
		for(int i = start_x; i <= end_x; i++) {
			for(int j = start_y; j <= end_y; j++) {
				GameTile tile = GetTileAt(i, j);

				MapToWorldCoordinates(i, j, out world_x, out world_y);
				WorldNode node = worldNodes[new Vector2(world_x, world_y)];

				if(!tile.HasScenery(typeof(Plant)) 
					&& !tile.HasScenery(typeof(DiamondNode))
					&& CanPlaceSceneryAt(node)) {
					AddSceneryAt(i, j, plantID);
				}

				if(node.HasSpawnableObject()) {
					// Builds an object from the node's stored index at this board position; a null
					// result leaves the tile as it was.
					TileBoundObject tbo = WorldDictionary.GetInstance().GetObjectForID(node.boundObjectIndex, i, j);
				
					if(tbo != null) {
						// Kind of hacky, but don't have a better way to handle this properly
						if(tbo is PlayerObject) {
							this.player = tbo as PlayerObject;
						}

						// This texel was written from the same node's color in the paint pass
						// above.
						tile.worldColor = groundTexture.GetPixel(i, j);
						tbo.AddToWorld(this, worldMap, node.boundObjectIndex, world_x, world_y);
						tile.BindObject(tbo, false);

						// Retain reference here
						node.boundObject = tbo;
					}
				}
			}
		}

		// Clearing unreferenced world nodes for our dictionary here seems to actually take longer
		// and have no major performance increase... wah!  Not sure clearing as it goes is the answer either
		// My theory is that I'm hitting a framerate cap at this point for fast movement with all of these nodes
		// flying around

		foreach(Vector2 key in worldNodes.Keys) {
			if(worldNodes[key] == null) {
				worldNodes.Remove(key);
			}
		}
	}

	/// <summary>
	/// Off-board positions report free. A tile counts as taken when it is occupied or its node
	/// holds a spawnable object.
	/// </summary>
	public bool IsTileOccupied(int x, int y) {
		GameTile tile = GetTileAt(x, y);
		if(tile != null && (tile.IsOccupied() || GetWorldNodeAt(x, y).HasSpawnableObject())) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Inverse of MapToWorldCoordinates, taking the shorter way around the wrapped world. With
	/// world width 64 and focal x 62, world x 1 differs by -61, beyond the half width 32, so the
	/// offset becomes 64 - 62 + 1 = 3 and map_x is centre_x + 3. Results are not clamped and can
	/// fall off the board.
	/// </summary>
	public void WorldToMapCoordinates(int world_x, int world_y, out int map_x, out int map_y) {
		int pseudo_h_x = world_x - this.world_x;
		int halfWidth = (int)(worldMap.worldWidth * 0.5f);
		if(Mathf.Abs(pseudo_h_x) > halfWidth) {
			if(world_x > this.world_x) {
				pseudo_h_x = -(worldMap.worldWidth - world_x + this.world_x);
			}
			else {
				pseudo_h_x = worldMap.worldWidth - this.world_x + world_x;
			}
		}
		map_x = centre_x + pseudo_h_x;

		int pseudo_h_y = world_y - this.world_y;
		int halfHeight = (int)(worldMap.worldHeight * 0.5f);
		if(Mathf.Abs(pseudo_h_y) > halfHeight) {
			if(world_y > this.world_y) {
				pseudo_h_y = -(worldMap.worldHeight - world_y + this.world_y);
			}
			else {
				pseudo_h_y = worldMap.worldHeight - this.world_y + world_y;
			}
		}
		map_y = centre_y + pseudo_h_y;
	}

	/// <summary>
	/// Adds the board offset from the centre to the focal world coordinate and wraps it, so any
	/// board index, on or off the board, yields a world coordinate.
	/// </summary>
	public void MapToWorldCoordinates(int map_x, int map_y, out int world_x, out int world_y) {
		int pseudo_h_x = (map_x - centre_x);
		world_x = this.world_x + pseudo_h_x;

		int pseudo_h_y = (map_y - centre_y);
		world_y = this.world_y + pseudo_h_y;

		world_x = MapUtilities.WrapNumber(world_x, worldMap.worldWidth);
		world_y = MapUtilities.WrapNumber(world_y, worldMap.worldHeight);
	}

	/// <summary>
	/// The centre is always refused since it holds the player. A free tile is accepted, a reserved
	/// one refused, and an occupied one with a bound object is decided by the requester's
	/// CanMoveOnto against the tile's active object.
	/// </summary>
	public bool CanMoveTo(int x, int y, TileBoundObject requestingObject) {
		if(x == centre_x && y == centre_y) {
			return false;
		}
		
		if(!GameCoordinatesAreValid(x, y)) {
			return false;
		}
		
		GameTile tile = GetTileAt(x, y);
		
		if(!tile.IsOccupied()) {
			return true;
		}
		
		if(tile.IsReserved()) {
			return false;
		}
		
		if(tile.HasBoundObject()) {
			TileBoundObject existingObject = tile.GetActiveObject();
			return requestingObject.CanMoveOnto(existingObject);
		}
		
		return false;
	}

	public bool GameCoordinatesAreValid(int x, int y) {
		if(x < 0 || x >= mapWidth) {
			return false;
		}

		if(y < 0 || y >= mapHeight) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Projects the four screen corners at worldDepth and derives how many tiles cover the view;
	/// the width comes from the upper corners only, the height from upper-left z and the adjusted
	/// lower-right z.
	/// </summary>
	private void InitializeMapDimensions() {
		upperLeft = gameCamera.ScreenToWorldPoint(new Vector3(0, Screen.height, worldDepth));
		upperRight = gameCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, worldDepth));
		
		lowerRight = gameCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0, worldDepth));
		lowerLeft = gameCamera.ScreenToWorldPoint(new Vector3(0, 0, worldDepth));

		Vector3 camToLowerRight = (transform.position - lowerRight).normalized;
		Vector3 camToLowerLeft = (transform.position - lowerLeft).normalized;

		// Solve for the projected height on each projection vector to make the board square
		float scale = upperLeft.y/camToLowerLeft.y;
		camToLowerLeft *= scale;
		lowerLeft -= camToLowerLeft;
		float scale2 = upperRight.y/camToLowerRight.y;
		camToLowerRight *= scale2;
		lowerRight -= camToLowerRight;

		// Compute & calculate dimensions and divisions
		float width = Mathf.Abs(upperRight.x - upperLeft.x);
		float height = Mathf.Abs(upperLeft.z - lowerRight.z);
		
		// Set fixed width and height of map (!)
		int width_n = (int)(width / tileSize) + widthBuffer;
		int height_n = (int)(height / tileSize) + heightBuffer;

		if(width_n % 2 == 0) {
			width_n++;
		}

		if(height_n % 2 == 0) {
			height_n++;
		}

		mapWidth = width_n;
		mapHeight = height_n;

		// Adjust width and height to better fit the native size
		width = tileSize * (width_n);
		height = tileSize * (height_n);

		map = new IndexedMultiArray<GameTile>(mapWidth, mapHeight);
		
		float half_w = width * .5f;
		float half_h = height * .5f;

		centre = new Vector3(
			Mathf.Lerp(upperLeft.x, upperRight.x, 0.5f), 
			upperLeft.y, 
			Mathf.Lerp(upperLeft.z, lowerLeft.z, 0.5f));

		for(int i = 0; i < mapWidth; i++) {
			// Tile centres are symmetric about centre: with 13 tiles of size 2, half_w is 13, tile
			// 0 sits at -12 and tile 6 at 0, so the middle tile of the odd board lands exactly on
			// centre.
			float x = i * tileSize - half_w + .5f*tileSize; //instead of 0
			for(int j = 0; j < mapHeight; j++) {
				float z = j * tileSize - half_h + .5f*tileSize;
				Vector3 pos = new Vector3(x,0,z);
				pos += centre;
				map.SetItemAt(i, j, new GameTile(pos, i, j));
			}
		}
	}

	/// <summary>
	/// Builds the ground texture and one quad over the whole board. The texture is square, sized by
	/// GetNearestPowerOfTwo of the larger board dimension, and point-filtered so each tile shows
	/// one flat texel.
	/// </summary>
	private void GenerateMap() {
		int dim = mapWidth;
		if(mapHeight > mapWidth) {
			dim = mapHeight;
		}
		int n_res_dim = MapUtilities.GetNearestPowerOfTwo(dim);
		groundTexture = new Texture2D(n_res_dim, n_res_dim, TextureFormat.RGB24, false);
		if(PlatformOptimizer.GetCurrentQualityLevel() == PlatformOptimizer.QualityLevel.Low) {
			material.SetTextureScale("_Alpha", new Vector2(n_res_dim, n_res_dim));
		}
		else {
			material.SetTextureScale("_BumpMap", new Vector2(n_res_dim, n_res_dim));
		}
		groundTexture.filterMode = FilterMode.Point;
		
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();

		float halfTile = tileSize * 0.5f;
		float x_uvInterval = 1f / n_res_dim;
		float y_uvInterval = 1f / n_res_dim;

		// Create game object and generate whole board as a single mesh
		meshObject = new GameObject("Mesh Object");
		meshTransform = meshObject.transform;
		meshTransform.position = centre;

		Vector3 bottomLeft, topLeft, bottomRight, topRight;

		bottomLeft = map.GetItemAt(0, 0).position;
		bottomLeft.x -= halfTile;
		bottomLeft.z -= halfTile;

		topLeft = map.GetItemAt(0, map.height-1).position;
		topLeft.x -= halfTile;
		topLeft.z += halfTile;

		bottomRight = map.GetItemAt(map.width - 1, 0).position;
		bottomRight.x += halfTile;
		bottomRight.z -= halfTile;

		topRight = map.GetItemAt(map.width - 1, map.height - 1).position;
		topRight.x += halfTile;
		topRight.z += halfTile;

		int topLeftIndex = -1;
		int topRightIndex = -1;
		int bottomLeftIndex = -1;
		int bottomRightIndex = -1;

		Vector3 pos_uc = meshObject.transform.InverseTransformPoint(topLeft);
		Vector3 pos_tr = meshObject.transform.InverseTransformPoint(bottomLeft);
		Vector3 pos_br = meshObject.transform.InverseTransformPoint(topRight);
		Vector3 pos_bc = meshObject.transform.InverseTransformPoint(bottomRight);

		// The UVs reach only mapWidth and mapHeight texels, with v rising with z, so texel i, j
		// covers tile i, j as the SetPixel calls expect.
		Vector2 uv_uc = new Vector2(0, map.height*y_uvInterval);
		Vector2 uv_tr = new Vector2(map.width*x_uvInterval, map.height*y_uvInterval);
		Vector2 uv_br = new Vector2(0, 0);
		Vector2 uv_bc = new Vector2(map.width*x_uvInterval, 0);
		
		topLeftIndex = AddToVertices(pos_uc, uv_uc, vertices, uvs);
		topRightIndex = AddToVertices(pos_br, uv_tr, vertices, uvs);
		bottomLeftIndex = AddToVertices(pos_tr, uv_br, vertices, uvs);
		bottomRightIndex = AddToVertices(pos_bc, uv_bc, vertices, uvs);

		triangles.Add(topLeftIndex);
		triangles.Add(topRightIndex);
		triangles.Add(bottomRightIndex);

		triangles.Add(topLeftIndex);
		triangles.Add(bottomRightIndex);
		triangles.Add(bottomLeftIndex);

		CreateMesh(vertices, uvs, triangles);
	}

	public GameObject GetMeshObject() {
		return meshObject;
	}

	/// <summary>
	/// Attaches renderer and filter, uploads the quad with normals, bounds and tangents, and adds a
	/// BoxCollider. A ray from the screen centre then sets centre_y; centre_x is half the board
	/// width in tiles.
	/// </summary>
	private void CreateMesh(List<Vector3> vertices, List<Vector2> uvs, List<int> triangles) {
		mesh = new Mesh();

		meshRenderer = meshObject.AddComponent<MeshRenderer>();		// Needs to come before meshFilter
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
		meshRenderer.material = material;
		
		meshFilter = meshObject.AddComponent<MeshFilter>();			
		meshFilter.mesh = mesh;

		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		
		TangentSolver.calculateMeshTangents(mesh);

		material.mainTexture = groundTexture;
		meshObject.AddComponent<BoxCollider>();
		Ray ray = gameCamera.ScreenPointToRay(new Vector3(0.5f*Screen.width, 0.5f*Screen.height, 0));
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit)) {
			float map_width = mapWidth * tileSize;
			float map_height = mapHeight * tileSize;
			float half_map_width = 0.5f * map_width;
			float half_map_height = 0.5f * map_height;
			float h_x = meshObject.transform.InverseTransformPoint(hit.point).z;

			// Example: a board 15 tiles high with tileSize 2 gives 7 from the half height, and a
			// hit at local z -4.3 adds -2 after truncation toward zero, so centre_y is 5. Without
			// a hit the centre from Initialize stays.
			float hit_adjust = h_x / tileSize;

			float new_x = half_map_width;
			h_x = half_map_height;
			new_x /= tileSize;
			h_x /= tileSize;

			centre_x = (int)new_x;
			centre_y = ((int)h_x + (int)hit_adjust);

		}
		else {
			Debug.LogWarning("Couldn't cast against ground!");
		}
	}

	/// <summary>
	/// Appends one tile's quad spanning halfTile each way around position, with UVs from texel x, y
	/// to x + 1, y + 1; shared corners reuse vertices through AddToVertices.
	/// </summary>
	private void AddCubeTo(int x, int y, List<Vector3> vertices, List<Vector2> uvs, List<int> triangles, 
		Vector3 position, float halfTile, float x_uvInterval, float y_uvInterval) 
	{	
		int topLeftIndex = -1;
		int topRightIndex = -1;
		int bottomLeftIndex = -1;
		int bottomRightIndex = -1;

		Vector3 pos_tl = meshObject.transform.InverseTransformPoint(
			new Vector3(position.x-halfTile, position.y, position.z-halfTile));
		Vector3 pos_bl = meshObject.transform.InverseTransformPoint(
			new Vector3(position.x-halfTile, position.y, position.z+halfTile));
		Vector3 pos_tr = meshObject.transform.InverseTransformPoint(
			new Vector3(position.x+halfTile, position.y, position.z-halfTile));
		Vector3 pos_br = meshObject.transform.InverseTransformPoint(
			new Vector3(position.x+halfTile, position.y, position.z+halfTile));

		Vector2 uv_tl = new Vector2(x * x_uvInterval, y * y_uvInterval);
		Vector2 uv_tr = new Vector2((x+1) * x_uvInterval, y * y_uvInterval);
		Vector2 uv_bl = new Vector2(x * x_uvInterval, (y+1) * y_uvInterval);
		Vector2 uv_br = new Vector2((x+1) * x_uvInterval, (y+1) * y_uvInterval);

		topLeftIndex = AddToVertices(pos_tl, uv_tl, vertices, uvs);
		topRightIndex = AddToVertices(pos_tr, uv_tr, vertices, uvs);
		bottomLeftIndex = AddToVertices(pos_bl, uv_bl, vertices, uvs);
		bottomRightIndex = AddToVertices(pos_br, uv_br, vertices, uvs);

		triangles.Add(bottomLeftIndex);
		triangles.Add(bottomRightIndex);
		triangles.Add(topLeftIndex);

		triangles.Add(bottomRightIndex);
		triangles.Add(topRightIndex);
		triangles.Add(topLeftIndex);
	}

	/// <summary>
	/// Deduplicates by exact position with a linear search; a repeated position keeps the UV it was
	/// first added with.
	/// </summary>
	private int AddToVertices(Vector3 pos, Vector2 uv, List<Vector3> vertices, List<Vector2> uvs) {
		if(vertices.Contains(pos)) {
			return vertices.IndexOf(pos);
		}
		vertices.Add(pos);
		uvs.Add(uv);
		return vertices.Count - 1;
	}

	/// <summary>
	/// Checks only the four edge neighbours, in the order x - 1, then y - 1 and y + 1, then x + 1,
	/// and matches the bound object's exact runtime type, so subclasses do not count.
	/// </summary>
	public GameTile GetAdjacentTile(int g_x, int g_y, Type boundObjectType) {
		for(int i = g_x-1; i <= g_x+1; i++) {
			for(int j = g_y-1; j <= g_y+1; j++) {
				
				if(i != g_x && j != g_y) {
					continue;
				}
				if(i == g_x && j == g_y) {
					continue;
				}
				
				GameTile tile = GetTileAt(i, j);
				if(tile != null && tile.HasBoundObject()) {
					if(tile.GetBoundObject().GetType() == boundObjectType) {
						return tile;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Collects tiles whose bound object has exactly the given type and picks one uniformly; null
	/// when none do.
	/// </summary>
	public GameTile GetRandomGameTile(System.Type boundObjectType) {
		List<GameTile> occupiedTiles = new List<GameTile>();
		for(int i = 0; i < mapWidth; i++) {
			for(int j = 0; j < mapHeight; j++) {
				GameTile tile = GetTileAt(i, j);
				if(tile != null && tile.HasBoundObject()) {
					if(tile.GetBoundObject().GetType() == boundObjectType) {
						occupiedTiles.Add(tile);
					}
				}
			}
		}
		if(occupiedTiles.Count == 0) {
			return null;
		}
		return occupiedTiles[UnityEngine.Random.Range(0, occupiedTiles.Count)];
	}

	/// <summary>
	/// The integer Range excludes its maximum, so the result is always on the board, though
	/// possibly occupied.
	/// </summary>
	public void GetRandomGameTile(out int x, out int y) {
		x = UnityEngine.Random.Range(0, mapWidth);
		y = UnityEngine.Random.Range(0, mapHeight);
	}

	public int GetMapWidth() {
		return mapWidth;
	}

	public int GetMapHeight() {
		return mapHeight;
	}

	/// <summary>
	/// The answer depends only on bounds and tile occupancy; z and entityType do not change it.
	/// </summary>
	public bool IsWalkable(int x, int y, int z, int entityType) {
		if(!GameCoordinatesAreValid(x, y)) {
			return false;
		}
		GameTile tile = GetTileAt(x, y);
		if(tile == null) {
			return false;
		}
		return !tile.IsOccupied();
	}

	public string GetKey() {
		return "CS";
	}

	/// <summary>
	/// Expects "x,y" as written by ToSaveString, e.g. "12,40". If either part fails to parse, the
	/// focal point resets to 0, 0 and nothing is painted; otherwise SetCurrentFocalPoint paints and
	/// spawns around it.
	/// </summary>
	public void FromSaveString(string saveString) {
		string[] coordinates = saveString.Split(',');
		if(!Int32.TryParse(coordinates[0], out world_x)) {
			world_x = 0;
			world_y = 0;
			return;
		}
		if(!Int32.TryParse(coordinates[1], out world_y)) {
			world_x = 0;
			world_y = 0;
			return;
		}
		SetCurrentFocalPoint(world_x, world_y);
	}

	public string ToSaveString() {
		return world_x + "," + world_y;
	}

	public bool IsSaveable() {
		return true;
	}

	public static void ClearInstance() {
		GameMap.instance = null;
	}
	
	public static GameMap GetInstance() {
		if(instance == null) {
			// Native Unity seems to be racing on our instance ordering
			// causing us to potentially get a stale reference if we
			// initialize and then get another GameMap instance prior to our
			// Awake call... this is a hack
			instance = FindObjectOfType(typeof(GameMap)) as GameMap;
		}
		return instance;
	}

	public bool HasExistingWorld() {
		return StorageMap.HasEntryFor(this);
	}

	#region VariableQualityObject

	/// <summary>
	/// Any level other than Low takes the high-quality depth, buffers and material, yet shadows
	/// turn on only for High.
	/// </summary>
	public override void OnInitializeToQuality(PlatformOptimizer.QualityLevel qualityLevel) {
		if(qualityLevel == PlatformOptimizer.QualityLevel.Low) {
			worldDepth = lowQuality_worldDepth;
			widthBuffer = lowQuality_widthBuffer;
			heightBuffer = lowQuality_heightBuffer;
			material = lowQuality_material;
		}
		else {
			worldDepth = highQuality_worldDepth;
			widthBuffer = highQuality_widthBuffer;
			heightBuffer = highQuality_heightBuffer;
			material = highQuality_material;
		}

		if(qualityLevel == PlatformOptimizer.QualityLevel.High) {
			ToggleRealtimeShadows(true);
		}
		else {
			ToggleRealtimeShadows(false);
		}
	}

	/// <summary>
	/// Applies to every Light found in the scene: soft shadows when on, none when off.
	/// </summary>
	public void ToggleRealtimeShadows(bool shadowsOn) {
		Light[] lights = FindObjectsOfType(typeof(Light)) as Light[];

		for(int ix = 0; ix < lights.Length; ix++) {
			if(!shadowsOn) {
				lights[ix].shadows = LightShadows.None;
			}
			else {
				lights[ix].shadows = LightShadows.Soft;
			}
		}

	}

	/// <summary>
	/// The current offset is read from the outgoing material, chosen by comparing it with
	/// lowQuality_material, and written to the incoming one with a texture-sized scale, so a switch
	/// during a move keeps the scroll position.
	/// </summary>
	public override void OnQualityLevelChanged(PlatformOptimizer.QualityLevel qualityLevel) {
		if(qualityLevel == PlatformOptimizer.QualityLevel.High) {
			ToggleRealtimeShadows(true);
		}
		else {
			ToggleRealtimeShadows(false);
		}

		// This gets called way too early
		if(groundTexture == null) {
			return;
		}
		
		Vector2 offsets = Vector2.zero;
		
		if(material == lowQuality_material) {
			offsets = material.GetTextureOffset("_Alpha");
		}
		else {
			offsets = material.GetTextureOffset("_BumpMap");
		}

		if(qualityLevel == PlatformOptimizer.QualityLevel.Low) {
			material = lowQuality_material;

			material.SetTextureScale("_Alpha", new Vector2(groundTexture.width, groundTexture.height));
			material.SetTextureOffset("_Alpha", offsets);
		}
		else {
			material = highQuality_material;

			material.SetTextureScale("_BumpMap", new Vector2(groundTexture.width, groundTexture.height));
			material.SetTextureOffset("_BumpMap", offsets);
		}
	}

	#endregion
}
