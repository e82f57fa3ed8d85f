/*
 * Caches world nodes by wrapped (x, y) coordinate, loading each from the PreviewLabs PlayerPrefs
 * store on first read and writing dirty nodes back. Each cache entry tracks an age, reset whenever
 * the node is read or set, and a time since its last save. UpdateMap, run each frame, saves
 * entries past saveFrequency and evicts entries past ageBeforeDeletion, saving them first if
 * dirty. SaveAll commits the store every commitFrequency seconds and on pause or quit. Static
 * helpers store any ISaveable under its own key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StorageMap : MonoBehaviour
{
    static StorageMap instance = null;
    public int width;
    public int height;
    public void DeleteAll()
    {
        nodeMap.Clear();
    }

    /// <summary>
    /// Deletes only when the object is saveable and its key exists.
    /// </summary>
    public static void RemoveSaveFor(ISaveable sObject)
    {
        if (sObject.IsSaveable() && HasEntryFor(sObject))
        {
            string key = sObject.GetKey();
			PreviewLabs.PlayerPrefs.DeleteKey(key);
        }
    }

    public static bool HasEntryFor(ISaveable sObject)
    {
        if (sObject.IsSaveable() == false)
        {
            return false;
        }
		return PreviewLabs.PlayerPrefs.HasKey(sObject.GetKey());
    }

    public static string GetEntryFor(ISaveable sObject)
    {
        if (sObject.IsSaveable() == false)
        {
            return null;
        }
		return PreviewLabs.PlayerPrefs.GetString(sObject.GetKey());
    }

    public static void SaveEntryFor(ISaveable sObject)
    {
        if (sObject.IsSaveable() == false)
        {
            return;
        }
		PreviewLabs.PlayerPrefs.SetString(sObject.GetKey(), sObject.ToSaveString());
    }

    /// <summary>
    /// For example, (3, 7) gives "3_7"; LoadNodeAt looks up saved data under this key.
    /// </summary>
    public static string GetNodeKeyFor(int x, int y)
    {
        return x + "_" + y;
    }

    /// <summary>
    /// When save is true, a dirty node is written before the entry is dropped; the store is not
    /// committed here.
    /// </summary>
    public void ClearNode(Vector2 key, bool save)
    {
        if (nodeMap.ContainsKey(key))
        {
            WorldNode node = nodeMap[key].node;
            if (save && node != null && node.IsDirty())
            {
                SaveNode(node);
            }
            nodeMap.Remove(key);
        }
    }

    public void Initialize(int width, int height)
    {
        this.width = width;
        this.height = height;
    }

    public void SetItemAt(int x, int y, WorldNode item)
    {
        SetItemAt(x, y, item, true);
    }
    /// <summary>
    /// Wraps the coordinates the same way GetItemAt does, so both address the same entry. When
    /// saveNode is true, item is marked dirty and written at once, so it must not be null then.
    /// </summary>
    public void SetItemAt(int x, int y, WorldNode item, bool saveNode)
    {

        x = MapUtilities.WrapNumber(x, width);
        y = MapUtilities.WrapNumber(y, height);

        Vector2 key = new Vector2(x, y);
        if (nodeMap.ContainsKey(key))
        {
            nodeMap[key].node = item;
        }
        else
        {
            nodeMap.Add(key, new NodeAgeEntry(key, item));
        }

        if (saveNode)
        {
            item.SetDirty(true);
            SaveNode(item);
        }
        RefreshNodeAt(key);
    }

    /// <summary>
    /// Equality is exact on both components. The hash truncates x * 10 + y, so (3, 7) gives 37; (0,
    /// 37) shares that hash, and Equals then tells them apart.
    /// </summary>
    public class Vector2Comparer : IEqualityComparer<Vector2>
    {      
        public bool Equals(Vector2 a, Vector2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public int GetHashCode(Vector2 obj)
        {
            return (int)(obj.x * 10 + obj.y);
        }
    }

    /// <summary>
    /// Both timers start at a random value between -3 and 0, which spreads the saves and evictions
    /// of entries created in the same frame.
    /// </summary>
    [System.Serializable]
    public class NodeAgeEntry
    {
        public Vector2 nodeKey;
        public WorldNode node;
        public float age;
        public float timeSinceLastSave;

        public NodeAgeEntry(Vector2 key, WorldNode node)
        {
            nodeKey = key;
            this.node = node;
            RefreshNode();
            WasSaved();
        }

        public void RefreshNode()
        {
            age = -(Random.value * 3f);
        }

        public void WasSaved()
        {
            timeSinceLastSave = -(Random.value * 3f);
        }

        /// <summary>
        /// Strictly greater: an entry saves only once it is past the interval.
        /// </summary>
        public bool ShouldSave(float timeToLife)
        {
            return timeSinceLastSave > timeToLife;
        }
        public void UpdateNode(float deltaTime)
        {
            age += deltaTime;
            timeSinceLastSave += deltaTime;
        }

        public bool IsDead(float timeToLife)
        {
            return age >= timeToLife;
        }
    }
    /// <summary>
    /// Entries may hold a null node for coordinates with no saved data, so misses are cached too.
    /// </summary>
    public Dictionary<Vector2, NodeAgeEntry> nodeMap = new Dictionary<Vector2, NodeAgeEntry>(new Vector2Comparer());

    private void RefreshNodeAt(Vector2 key)
    {
        if (nodeMap.ContainsKey(key))
        {
            nodeMap[key].RefreshNode();
        }
    }

    /// <summary>
    /// With these defaults, an entry created with age -2 and not read again is evicted after 7
    /// seconds, long before its 30-second save.
    /// </summary>
    public float ageBeforeDeletion = 5f;
    public float saveFrequency = 30f;
    public float commitFrequency = 60f;

    float lastCommit;
    void OnApplicationPause(bool pause)
    {
        
        if (pause )
        {
            SaveAll();
        }
    }

    void OnApplicationQuit()
    {
        SaveAll();
    }
    
    void Update()
    {
        UpdateMap(Time.deltaTime);
    }

    /// <summary>
    /// Keys are collected first and removed after the loop, because removing from a Dictionary
    /// while enumerating it throws.
    /// </summary>
    public void UpdateMap(float deltaTime)
    {
        lastCommit += deltaTime;
        if (lastCommit >= commitFrequency)
        {            
            lastCommit = 0;
            SaveAll();
        }

        List<Vector2 > killList = new List<Vector2>();
        foreach (NodeAgeEntry entry in nodeMap.Values)
        {
            entry.UpdateNode(deltaTime);
            if (entry.IsDead(ageBeforeDeletion))
            {
                killList.Add(entry.nodeKey);
            }
			if (entry.ShouldSave(saveFrequency))
			{
				SaveNode(entry.node);
                entry.WasSaved();
			}
        }

        for (int i = 0; i < killList.Count; i++)
        {
            ClearNode(killList[i], true);
        }
    }
	/// <summary>
	/// Also resets each entry's age, so nothing is evicted right after a full save.
	/// </summary>
	public void SaveAll()
    {
		Debug.Log("Saving all");
		foreach (NodeAgeEntry entry in nodeMap.Values)
		{
			SaveNode(entry.node);
            entry.RefreshNode();
		}
		Debug.Log("Finalizing saves");
        FinalizeSaves();
    }

    /// <summary>
    /// Resets the scene instance's commit timer, so the periodic commit restarts its count after
    /// any full save.
    /// </summary>
    static void FinalizeSaves()
    {
        GetInstance().lastCommit = 0;
		Debug.Log("Playerprefs saving");
		PreviewLabs.PlayerPrefs.Save();


        Debug.Log("Showing saved hub");
		CaS_UILayout.GetInstance().ShowSavedHub();
    }

    /// <summary>
    /// Skips null and clean nodes, and clears the dirty flag after writing, so repeated calls write
    /// only changed nodes.
    /// </summary>
    void SaveNode(WorldNode node)
    {  
        if (node != null && node.IsDirty())
        {
            string key = node.GetKey();
            string data = node.ToSaveString();
            PreviewLabs.PlayerPrefs.SetString(key, data);
            node.SetDirty(false);
        }
    }

    WorldNode LoadNodeAt(int x, int y)
    {
        string key = GetNodeKeyFor(x, y);
        if (PreviewLabs.PlayerPrefs.HasKey(key))
        {
            string nodeData = PreviewLabs.PlayerPrefs.GetString(key);

            return new WorldNode(x,y, nodeData);
        }
        return null;
    }

    /// <summary>
    /// A hit refreshes the entry's age but not its save timer. A miss loads from the store and
    /// caches the result even when it is null, so later reads of that coordinate return null
    /// without another store lookup until the entry is evicted.
    /// </summary>
    public WorldNode GetItemAt(int x, int y)
    {
        //Wrapping for negative numbers
        x = MapUtilities.WrapNumber(x, width);
        y = MapUtilities.WrapNumber(y, height);



        Vector2 key = new Vector2(x, y);
        if (nodeMap.ContainsKey(key))
        {
            NodeAgeEntry entry = nodeMap[key];
            entry.RefreshNode();
            return entry.node;
        }
        else
        {
            WorldNode newItem = LoadNodeAt(x, y);

            nodeMap.Add(key, new NodeAgeEntry(key, newItem));

            return newItem;
        }



    }

    static public void ClearInstance()
    {
        instance = null;
    }

    static public StorageMap GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType(typeof(StorageMap)) as StorageMap;
        }

        return instance;

    }
}
