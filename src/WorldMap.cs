using UnityEngine;

/// <summary>
/// The wrapping world of worldWidth x worldHeight nodes, kept through StorageMap. The spawn is at
/// (0, 0) and the end point, where the ancient star stands, at (worldWidth / 2, worldHeight / 2),
/// the farthest point of the world.
/// </summary>
public class WorldMap : MonoBehaviour
{
	static WorldMap instance = null;

	const string CUBE_X_KEY = "WM_CX";
	const string CUBE_Y_KEY = "WM_CY";

	public int worldWidth;
	public int worldHeight;

	public float startZoneRadius;
	public float endZoneRadius;

	/// <summary>
	/// Fresh ground; it must be neither strong nor black, or grass grows on it at once.
	/// </summary>
	public Color groundColor = Color.grey;

	// Each node rolls once for at most one of these bound kinds, so their sum is at most 1.
	public float sceneryChance;
	public float treeChance;
	public float friendChance;
	public float stalkerChance;

	public float buriedChance;
	public float critterChance;

	public PickupScoreMappings[] scoreMappings;

	[System.Serializable]
	public class PickupScoreMappings
	{
		public PickupType pickupType;
		int score;
		int total;

		public void IncrementScore(int amount)
		{
			score += amount;
			Save();
		}

		public float GetScore()
		{
			return score;
		}

		/// <summary>
		/// For World_Color the number of nodes in the world; otherwise how many the generator buried.
		/// </summary>
		public float GetTotal()
		{
			return total;
		}

		/// <summary>
		/// The World_Color score counts repaints of coloured ground, which means nothing to the
		/// player, so it shows as the completion in whole percent (as the ancient star measures it).
		/// </summary>
		public float GetPrintableScore()
		{
			if (pickupType == PickupType.World_Color)
			{
				return Mathf.Round(Mathf.Clamp01(score / (float)total) * 100f);
			}
			return score;
		}

		public void Reset()
		{
			score = 0;
			total = 0;
		}

		public void AddToTotal(int amount)
		{
			total += amount;
		}

		public void Save()
		{
			PreviewLabs.PlayerPrefs.SetInt("WM_S" + (int)pickupType, score);
			PreviewLabs.PlayerPrefs.SetInt("WM_T" + (int)pickupType, total);
		}

		public void Load()
		{
			score = PreviewLabs.PlayerPrefs.GetInt("WM_S" + (int)pickupType);
			total = PreviewLabs.PlayerPrefs.GetInt("WM_T" + (int)pickupType);
		}
	}

	/// <summary>
	/// True makes and saves a new world; false uses the saved one.
	/// </summary>
	public void Initialize(bool createNewWorld)
	{
		StorageMap.GetInstance().Initialize(worldWidth, worldHeight);

		for (int i = 0; i < scoreMappings.Length; i++)
		{
			if (createNewWorld)
			{
				scoreMappings[i].Reset();
			}
			else
			{
				scoreMappings[i].Load();
			}
		}

		if (createNewWorld)
		{
			GenerateWorld();
		}
	}

	void GenerateWorld()
	{
		WorldDictionary dictionary = WorldDictionary.GetInstance();
		int end_x = worldWidth / 2;
		int end_y = worldHeight / 2;
		float farthest = GetDistanceFrom(0, 0, end_x, end_y);

		// The ancient cube stands at a random point of the start zone other than the spawn.
		int r = (int)startZoneRadius;
		int cube_x, cube_y;
		do
		{
			cube_x = MapUtilities.WrapNumber(Random.Range(-r, r + 1), worldWidth);
			cube_y = MapUtilities.WrapNumber(Random.Range(-r, r + 1), worldHeight);
		}
		while ((cube_x == 0 && cube_y == 0) || !IsPointInStartZone(cube_x, cube_y));
		PreviewLabs.PlayerPrefs.SetInt(CUBE_X_KEY, cube_x);
		PreviewLabs.PlayerPrefs.SetInt(CUBE_Y_KEY, cube_y);

		for (int x = 0; x < worldWidth; x++)
		{
			for (int y = 0; y < worldHeight; y++)
			{
				float n = GetDistanceFrom(x, y, 0, 0) / farthest;
				// The spawn holds the player, whom the board then spawns from the node like any object.
				bool spawn = x == 0 && y == 0;

				TileBoundObject bound = null;
				if (x == cube_x && y == cube_y)
				{
					bound = dictionary.GetSpawnForType(WorldDictionary.EntryType.Ancient_Cube, n);
				}
				else if (x == end_x && y == end_y)
				{
					bound = dictionary.GetSpawnForType(WorldDictionary.EntryType.Ancient_Star, n);
				}
				else if (spawn)
				{
					bound = dictionary.GetSpawnForType(WorldDictionary.EntryType.Player, n);
				}
				else
				{
					bound = GetBoundSpawn(dictionary, n);
				}

				TileBoundObject buried = null;
				if (!spawn && Random.value < buriedChance)
				{
					buried = dictionary.GetSpawnForType(WorldDictionary.EntryType.Pickup, n);
					PickupObject pickup = buried as PickupObject;
					if (pickup != null && GetMappingForType(pickup.pickupType) != null)
					{
						GetMappingForType(pickup.pickupType).AddToTotal(1);
					}
				}

				WorldNode node = new WorldNode(x, y);
				node.InitializeNode(groundColor,
					bound == null ? WorldNode.NO_OBJECT : bound.objectID,
					buried == null ? WorldNode.NO_OBJECT : buried.objectID,
					!spawn && bound == null && Random.value < critterChance);
				StorageMap.GetInstance().SetItemAt(x, y, node, true);
			}
		}

		GetMappingForType(PickupType.World_Color).AddToTotal(worldWidth * worldHeight);
		for (int i = 0; i < scoreMappings.Length; i++)
		{
			scoreMappings[i].Save();
		}
	}

	TileBoundObject GetBoundSpawn(WorldDictionary dictionary, float n)
	{
		float roll = Random.value;
		if (roll < sceneryChance)
		{
			return dictionary.GetSpawnForType(WorldDictionary.EntryType.Scenery, n);
		}
		roll -= sceneryChance;
		if (roll < treeChance)
		{
			return dictionary.GetSpawnForType(WorldDictionary.EntryType.Ancient_Trees, n);
		}
		roll -= treeChance;
		if (roll < friendChance)
		{
			return dictionary.GetSpawnForType(WorldDictionary.EntryType.Friend, n);
		}
		roll -= friendChance;
		if (roll < stalkerChance)
		{
			return dictionary.GetSpawnForType(WorldDictionary.EntryType.Stalker, n);
		}
		return null;
	}

	public WorldNode GetNodeAt(int x, int y)
	{
		return StorageMap.GetInstance().GetItemAt(x, y);
	}

	public void SetNodeAt(int x, int y, WorldNode node, bool save)
	{
		StorageMap.GetInstance().SetItemAt(x, y, node, save);
	}

	/// <summary>
	/// Null when the scene sets no mapping for the type.
	/// </summary>
	public PickupScoreMappings GetMappingForType(PickupType pickupType)
	{
		for (int i = 0; i < scoreMappings.Length; i++)
		{
			if (scoreMappings[i].pickupType == pickupType)
			{
				return scoreMappings[i];
			}
		}
		return null;
	}

	public bool IsPointInStartZone(int x, int y)
	{
		return GetDistanceFrom(x, y, 0, 0) <= startZoneRadius;
	}

	public bool IsPointInEndZone(int x, int y)
	{
		return GetDistanceFrom(x, y, worldWidth / 2, worldHeight / 2) <= endZoneRadius;
	}

	/// <summary>
	/// Straight-line distance the short way round the wrapping world on each axis.
	/// </summary>
	public float GetDistanceFrom(int x1, int y1, int x2, int y2)
	{
		int dx = MapUtilities.WrapNumber(x1 - x2, worldWidth);
		int dy = MapUtilities.WrapNumber(y1 - y2, worldHeight);
		dx = System.Math.Min(dx, worldWidth - dx);
		dy = System.Math.Min(dy, worldHeight - dy);
		return Mathf.Sqrt(dx * dx + dy * dy);
	}

	public void RemoveAncientCube()
	{
		int x = PreviewLabs.PlayerPrefs.GetInt(CUBE_X_KEY);
		int y = PreviewLabs.PlayerPrefs.GetInt(CUBE_Y_KEY);
		WorldNode node = GetNodeAt(x, y);

		GameTile tile = GetBoardTileAt(x, y);
		if (tile != null && tile.HasBoundObject() && tile.GetBoundObject().objectID == node.boundObjectIndex)
		{
			TileBoundObject cube = tile.GetBoundObject();
			GameMap.GetInstance().SetBoundObjectAt(tile.x, tile.y, null, true);
			cube.RemoveFromWorld();
		}

		node.boundObject = null;
		SetNodeAt(x, y, node, true);
	}

	/// <summary>
	/// Runs after the ancient star has left its node; the Cube_And_Star entry takes its place, and
	/// appears at once when the node is on the board.
	/// </summary>
	public void PlaceCubeAndStar()
	{
		int id = WorldDictionary.GetInstance().GetObjectIDsForType(WorldDictionary.EntryType.Cube_And_Star)[0];
		int x = worldWidth / 2;
		int y = worldHeight / 2;

		GameTile tile = GetBoardTileAt(x, y);
		if (tile != null)
		{
			GameMap.GetInstance().SpawnPickupObject(id, tile.x, tile.y, false);
		}

		WorldNode node = GetNodeAt(x, y);
		node.boundObjectIndex = id;
		SetNodeAt(x, y, node, true);
	}

	/// <summary>
	/// The board tile showing this world point, or null when it is off the board.
	/// </summary>
	GameTile GetBoardTileAt(int x, int y)
	{
		int map_x, map_y;
		GameMap.GetInstance().WorldToMapCoordinates(x, y, out map_x, out map_y);
		return GameMap.GetInstance().GetTileAt(map_x, map_y);
	}

	public static void ClearInstance()
	{
		instance = null;
	}

	public static WorldMap GetInstance()
	{
		if (instance == null)
		{
			instance = FindObjectOfType(typeof(WorldMap)) as WorldMap;
		}
		return instance;
	}
}
