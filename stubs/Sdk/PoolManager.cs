/*
 * Stand-in for the small object-pool utility the game uses (PoolManager, global namespace). Each
 * prefab has a pool of clones: spawning reuses an inactive clone or makes a new one, releasing
 * deactivates the clone back into its pool, and an object that came from no pool is destroyed.
 * Instance is made when first needed and made again after its object is destroyed (for example
 * by EngineLoop.Reset), with empty pools.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    private static PoolManager _instance;

    private readonly Dictionary<GameObject, List<GameObject>> _pools = new Dictionary<GameObject, List<GameObject>>();
    private readonly Dictionary<GameObject, Transform> _parents = new Dictionary<GameObject, Transform>();
    private readonly Dictionary<GameObject, GameObject> _prefabOfClone = new Dictionary<GameObject, GameObject>();

    public static PoolManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new GameObject("PoolManager").AddComponent<PoolManager>();

            return _instance;
        }
    }

    /// <summary>
    /// Adds size inactive clones of the prefab to its pool, under parent when one is given.
    /// </summary>
    public static void WarmPool(GameObject prefab, int size, Transform parent = null)
    {
        Instance.warmPool(prefab, size, parent);
    }

    public static GameObject SpawnObject(GameObject prefab)
    {
        return Instance.spawnObject(prefab, null, null);
    }

    public static GameObject SpawnObject(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return Instance.spawnObject(prefab, position, rotation);
    }

    public static void ReleaseObject(GameObject clone)
    {
        Instance.releaseObject(clone);
    }

    public void releaseObject(GameObject clone)
    {
        if (_prefabOfClone.ContainsKey(clone))
            clone.SetActive(false);
        else
            Destroy(clone);
    }

    private void warmPool(GameObject prefab, int size, Transform parent)
    {
        if (parent != null)
            _parents[prefab] = parent;

        for (var i = 0; i < size; i++)
            CreateClone(prefab, null, null).SetActive(false);
    }

    private GameObject spawnObject(GameObject prefab, Vector3? position, Quaternion? rotation)
    {
        GameObject clone = null;
        if (_pools.TryGetValue(prefab, out var pool))
        {
            pool.RemoveAll(item => item == null);
            clone = pool.Find(item => !item.activeSelf);
        }

        if (clone == null)
            clone = CreateClone(prefab, position, rotation);

        if (position.HasValue)
            clone.transform.position = position.Value;
        if (rotation.HasValue)
            clone.transform.rotation = rotation.Value;

        clone.SetActive(true);
        return clone;
    }

    /// <summary>
    /// A new clone is made at the given place (if any), so its Awake and OnEnable already see it.
    /// </summary>
    private GameObject CreateClone(GameObject prefab, Vector3? position, Quaternion? rotation)
    {
        if (!_pools.TryGetValue(prefab, out var pool))
        {
            pool = new List<GameObject>();
            _pools[prefab] = pool;
        }

        _parents.TryGetValue(prefab, out var parent);
        GameObject clone;
        if (position.HasValue)
            clone = parent != null
                ? Instantiate(prefab, position.Value, rotation ?? prefab.transform.rotation, parent)
                : Instantiate(prefab, position.Value, rotation ?? prefab.transform.rotation);
        else
            clone = parent != null ? Instantiate(prefab, parent) : Instantiate(prefab);

        pool.Add(clone);
        _prefabOfClone[clone] = prefab;
        return clone;
    }
}
