// Stand-in for part of the vendored tile-mapper library: keeps destroyed copies of prefabs for reuse.
using System.Collections.Generic;
using UnityEngine;

namespace SoldaVo.TidyTileMapper.Utilities
{
	public static class AssetPool
	{
		static bool pooling;
		static Dictionary<GameObject, GameObject> prefabOfCopy = new Dictionary<GameObject, GameObject>();
		static Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

		public static void EnablePooling()
		{
			pooling = true;
		}

		public static void DisableAssetExpiry()
		{
		}

		/// <summary>
		/// Reuses the most recently pooled copy of the prefab while pooling is on; copies destroyed
		/// by other means meanwhile read as null and are dropped.
		/// </summary>
		public static GameObject Instantiate(GameObject prefab)
		{
			List<GameObject> pool;
			if (pooling && pools.TryGetValue(prefab, out pool))
			{
				while (pool.Count > 0)
				{
					GameObject pooled = pool[pool.Count - 1];
					pool.RemoveAt(pool.Count - 1);
					if (pooled != null)
					{
						pooled.SetActive(true);
						return pooled;
					}
				}
			}

			GameObject copy = (GameObject)Object.Instantiate(prefab);
			prefabOfCopy[copy] = prefab;
			return copy;
		}

		/// <summary>
		/// A pooled copy is deactivated and detached, so it leaves with no parent and survives the
		/// destruction of what it was attached to.
		/// </summary>
		public static void Destroy(GameObject copy)
		{
			GameObject prefab;
			if (!pooling || !prefabOfCopy.TryGetValue(copy, out prefab))
			{
				prefabOfCopy.Remove(copy);
				Object.Destroy(copy);
				return;
			}

			copy.SetActive(false);
			copy.transform.parent = null;
			if (!pools.ContainsKey(prefab))
			{
				pools[prefab] = new List<GameObject>();
			}
			pools[prefab].Add(copy);
		}

		public static void UpdatePool(float deltaTime)
		{
		}

		/// <summary>
		/// Destroys every pooled copy and forgets every prefab, as on a restart; copies still live
		/// are destroyed outright when they come back.
		/// </summary>
		public static void ClearPools()
		{
			foreach (List<GameObject> pool in pools.Values)
			{
				foreach (GameObject pooled in pool)
				{
					Object.Destroy(pooled);
				}
			}
			pools.Clear();
			prefabOfCopy.Clear();
		}
	}
}
