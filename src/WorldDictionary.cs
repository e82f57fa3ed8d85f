/*
 * A registry of spawnable tile objects keyed by integer ID, built from the inspector's objectList.
 * Initialize loads each entry's saved spawn count, then fills an ID-to-prefab map, an ID-to-entry
 * map and per-type lists of entries that still had spawns left. Spawn requests filter a type's
 * list by a normalized proximity window and by remaining spawns, pick at random, and raise the
 * picked entry's count, which saves itself. GetObjectForID instantiates a prefab through
 * AssetPool, and DestroyObject hands an object back to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoldaVo.TidyTileMapper.Utilities;

public class WorldDictionary : MonoBehaviour
{
    public const int UNCAPPED = -1;

    static WorldDictionary instance = null;

    public DictionaryEntry[] objectList;
    Dictionary<int, TileBoundObject> objectDictionary = new Dictionary<int, TileBoundObject>();
    Dictionary<int, DictionaryEntry> entryPool = new Dictionary<int, DictionaryEntry>();

    Dictionary<EntryType, List<DictionaryEntry>> typedEntryPool = new Dictionary<EntryType, List<DictionaryEntry>>();

    bool initialized = false;

    /// <summary>
    /// A shared scratch list that GetValidEntries refills and returns on every call, so a returned
    /// list is valid only until the next query.
    /// </summary>
    List<DictionaryEntry> validEntries = new List<DictionaryEntry>();

    [System.Serializable]
    public class DictionaryEntry : ISaveable
    {
        public int ID;
        public TileBoundObject tileObject;
        public EntryType entryType;
        public int totalSpawns = UNCAPPED; 
        /// <summary>
        /// FromSaveString writes this field directly, so reading a save does not trigger the saving
        /// setter.
        /// </summary>
        private int _currentSpawnCount;
        public int currentSpawnCount {
            get
            {
                return _currentSpawnCount;
            }
            set
            {
                // Every assignment, including the increment made by a spawn, stores the entry
                // through StorageMap.
                _currentSpawnCount = value;
                StorageMap.SaveEntryFor(this);
            }
        }
        public float n_closestProximity;
        public float n_furthestProximity = 1.0f;

        public void Initialize()
        {
            if(StorageMap.HasEntryFor(this))
            {
                FromSaveString(StorageMap.GetEntryFor(this));
            }
        }

        public bool HasAvailableSpawns()
        {
            // UNCAPPED (-1) allows unlimited spawns; otherwise, with totalSpawns 3, a count of 2
            // passes and 3 does not.
            return totalSpawns == UNCAPPED || currentSpawnCount < totalSpawns;
        }

        public string GetKey()
        {
            return "S_" + ID;
        }
        
        public void FromSaveString(string saveString)
        {
            int.TryParse(saveString, out _currentSpawnCount);
        }

        public string ToSaveString()
        {
            return string.Empty + _currentSpawnCount;
        }

        public bool IsSaveable()
        {
            return true;
        }
    }

    public enum EntryType { Scenery, Friend, Pickup, Collectible, Player, Ancient_Cube, Ancient_Star, Other, Ancient_Trees, Stalker, Critter, Cube_And_Star }

    public int GetNumberOfObjects()
    {
        return objectDictionary.Count - 6;
    }
        
    public void Initialize()
    {
        // Runs once, and IDs must be unique because Dictionary.Add throws on a repeated ID.
        if (initialized)
            return;

        for (int i = 0; i < objectList.Length; i++)
        {
            objectList[i].Initialize();

            objectDictionary.Add(objectList[i].ID, objectList[i].tileObject);
            entryPool.Add(objectList[i].ID, objectList[i]);

            if(!typedEntryPool.ContainsKey(objectList[i].entryType))
            {
                typedEntryPool.Add(objectList[i].entryType, new List<DictionaryEntry>());
            }

            // Entries already exhausted by saved counts are left out, though every type present
            // still gets a list, which may be empty.
            if(objectList[i].HasAvailableSpawns())
            {
                typedEntryPool[objectList[i].entryType].Add(objectList[i]);
            }
        }

        initialized = true;
    }

    public TileBoundObject GetSpawnForType(EntryType spawnType, float n_proximityFromSpawn)
    {
        List<DictionaryEntry> entries = GetValidEntries(spawnType, n_proximityFromSpawn);

        if(entries.Count == 0)
        {
            return null;
        }

        int index = Random.Range(0, entries.Count);
        entries[index].currentSpawnCount++;

        TileBoundObject obj = entries[index].tileObject;
        // The count increment above is saved, and the ID is stamped onto the registered prefab's
        // own component; that prefab, not an instance, is returned.
        obj.objectID = entries[index].ID;
        return obj;
    }

    List<DictionaryEntry> GetValidEntries(EntryType spawnType, float n_proximityFromSpawn)
    {
        if (!typedEntryPool.ContainsKey(spawnType))
        {
            return new List<DictionaryEntry>();
        }

        validEntries.Clear();
        validEntries.AddRange(typedEntryPool[spawnType]);
       
        for (int i = 0; i < validEntries.Count; i++ )
        {
            // Both proximity bounds are inclusive: with bounds 0.2 and 0.6, a proximity of 0.5
            // keeps the entry and 0.7 drops it. Entries that ran out since Initialize are also
            // dropped here.
            if(n_proximityFromSpawn < validEntries[i].n_closestProximity ||
               n_proximityFromSpawn > validEntries[i].n_furthestProximity || 
               !validEntries[i].HasAvailableSpawns())
            {
                validEntries.RemoveAt(i);
                // Stepping back after RemoveAt makes sure the element shifted into slot i is
                // checked.
                i--;
            }
        }

        return validEntries;
    }

    /// <summary>
    /// Returns null when nothing is valid, and fewer than count objects when the valid entries run
    /// out; the same prefab can appear several times, and a count of 0 gives an empty list.
    /// </summary>
    public List<TileBoundObject> GetSpawnForType(EntryType spawnType, float n_proximityFromSpawn, int count)
    {
        List<DictionaryEntry> entries = GetValidEntries(spawnType, n_proximityFromSpawn);
        if(entries.Count == 0)
        {
            return null;
        }

        List<TileBoundObject> spawnObjects = new List<TileBoundObject>();

        for(int i = 0; i < count; i++)
        {
            int index = Random.Range(0, entries.Count);
            entries[index].currentSpawnCount++;
            spawnObjects.Add(entries[index].tileObject);
            spawnObjects[spawnObjects.Count - 1].objectID = entries[index].ID;

            //We have no more bo of this type that are available for display
            if (!entries[index].HasAvailableSpawns())
            {
                // Removing an exhausted entry from the working list keeps later picks within its
                // cap.
                entries.RemoveAt(index);
            }

            //We have run out of valid objects to spawn
            if(entries.Count == 0)
            {
                break;
            }
        }

        return spawnObjects;
    }

    /// <summary>
    /// Reads the per-type list built at Initialize, so entries that were already exhausted then are
    /// not included.
    /// </summary>
    public int[] GetObjectIDsForType(EntryType spawnType)
    {
        if (typedEntryPool.ContainsKey(spawnType))
        {
            List<DictionaryEntry> entries = typedEntryPool[spawnType];
            int[] ids = new int[entries.Count];
            for(int i = 0; i < entries.Count; i++)
            {
                ids[i] = entries[i].ID;
            }

            return ids;
        }

        return new int[0];
    }

    public DictionaryEntry GetEntryFor(int ID)
    {
        // Indexing throws KeyNotFoundException for an unregistered ID.
        return entryPool[ID];
    }

    public int GetSpawnLimitFor(int ID)
    {
        return entryPool[ID].totalSpawns;
    }

    public TileBoundObject GetObjectForID(int objectID)
    {
        return GetObjectForID(objectID, false);
    }
    	
    /// <summary>
    /// Returns null for an unknown ID, a missing prefab, or an instance without a TileBoundObject;
    /// the public overload never initializes the instance.
    /// </summary>
    TileBoundObject GetObjectForID(int objectID, bool initializeObject)
    {
        if(!objectDictionary.ContainsKey(objectID))
        {
            return null;
        }

        TileBoundObject obj = objectDictionary[objectID];
        if (obj == null)
        {
            return null;
        }

        GameObject instantiatedObject = AssetPool.Instantiate(obj.gameObject);
        TileBoundObject tbo = instantiatedObject.GetComponent<TileBoundObject>();
        if (tbo == null)
        {
            return null;
        }

        if(initializeObject)
        {
             tbo.Initialize();
        }
        return tbo;
    }

    public TileBoundObject GetObjectForID(int objectID, int x, int y)
    {
        TileBoundObject obj = GetObjectForID(objectID, false);
        if (obj == null)
        {
            return null;
        }

        return obj;
    }

    public void DestroyObject(TileBoundObject tbo)
    {
       // The object is cleaned before it is handed back to AssetPool.
       tbo.CleanObject();
       AssetPool.Destroy(tbo.gameObject);
    }

    public static void ClearInstance()
    {
        instance = null;
    }

    public static WorldDictionary GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType(typeof(WorldDictionary)) as WorldDictionary;
        }

        return instance;
    }


}
