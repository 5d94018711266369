// Stand-in for the PoolManager asset: PoolManager, SpawnPoolsDict, SpawnPool, PrefabPool.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager
{
    public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

/// <summary>The pools by name; destroyed pools count as absent.</summary>
public class SpawnPoolsDict
{
    readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

    public SpawnPool this[string key] => TryGetValue(key, out var pool) ? pool : throw new KeyNotFoundException("No SpawnPool named '" + key + "'.");

    public bool TryGetValue(string poolName, out SpawnPool spawnPool)
    {
        if (pools.TryGetValue(poolName, out spawnPool) && spawnPool != null)
        {
            return true;
        }
        pools.Remove(poolName);
        spawnPool = null;
        return false;
    }

    /// <summary>A new GameObject "NAME Pool" with a SpawnPool, registered under that name.</summary>
    public SpawnPool Create(string poolName)
    {
        return pools[poolName] = new GameObject(poolName + " Pool").AddComponent<SpawnPool>();
    }

    internal void Clear() => pools.Clear();
}

/// <summary>Instances of one prefab: those handed out (spawned) and those waiting, inactive, for reuse (despawned).</summary>
public class PrefabPool
{
    public Transform prefab;
    public int preloadAmount = 1;

    public PrefabPool(Transform prefab)
    {
        this.prefab = prefab;
    }

    public List<Transform> spawned { get; } = new List<Transform>();
    internal readonly List<Transform> despawned = new List<Transform>();

    internal Transform TakeDespawned()
    {
        despawned.RemoveAll(t => t == null);
        var instance = despawned.Count > 0 ? despawned[0] : null;
        despawned.Remove(instance);
        return instance;
    }
}

/// <summary>
/// Spawn reuses a despawned instance of the prefab or instantiates one, places it, puts it under
/// the pool (unless dontReparent) and activates it; Despawn deactivates it and keeps it for reuse.
/// </summary>
public sealed class SpawnPool : MonoBehaviour
{
    public bool dontReparent;

    public Dictionary<string, PrefabPool> prefabPools { get; } = new Dictionary<string, PrefabPool>();

    public void CreatePrefabPool(PrefabPool prefabPool)
    {
        prefabPools[prefabPool.prefab.name] = prefabPool;
        for (int i = 0; i < prefabPool.preloadAmount; i++)
        {
            var instance = Instantiate(prefabPool.prefab);
            instance.gameObject.SetActive(false);
            instance.SetParent(transform, false);
            prefabPool.despawned.Add(instance);
        }
    }

    public Transform Spawn(string prefabName)
    {
        if (!prefabPools.TryGetValue(prefabName, out var prefabPool))
        {
            Debug.LogError(name + ": no prefab pool named '" + prefabName + "'.");
            return null;
        }
        return SpawnFrom(prefabPool, prefabPool.prefab.position, prefabPool.prefab.rotation);
    }

    public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
    {
        if (!prefabPools.TryGetValue(prefab.name, out var prefabPool))
        {
            prefabPool = new PrefabPool(prefab);
            CreatePrefabPool(prefabPool);
        }
        return SpawnFrom(prefabPool, pos, rot);
    }

    Transform SpawnFrom(PrefabPool prefabPool, Vector3 pos, Quaternion rot)
    {
        var instance = prefabPool.TakeDespawned() ?? Instantiate(prefabPool.prefab);
        if (!dontReparent)
        {
            instance.SetParent(transform, true);
        }
        instance.position = pos;
        instance.rotation = rot;
        prefabPool.spawned.Add(instance);
        instance.gameObject.SetActive(true);
        return instance;
    }

    /// <summary>Despawns the instance after that much game time.</summary>
    public void Despawn(Transform instance, float seconds)
    {
        if (seconds <= 0f)
        {
            DespawnNow(instance);
            return;
        }
        StartCoroutine(DespawnLater(instance, seconds));
    }

    /// <summary>Despawns the instance at once and puts it under parent.</summary>
    public void Despawn(Transform instance, Transform parent)
    {
        if (DespawnNow(instance))
        {
            instance.SetParent(parent);
        }
    }

    IEnumerator DespawnLater(Transform instance, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        DespawnNow(instance);
    }

    bool DespawnNow(Transform instance)
    {
        foreach (var prefabPool in prefabPools.Values)
        {
            if (prefabPool.spawned.Remove(instance))
            {
                instance.gameObject.SetActive(false);
                if (!dontReparent)
                {
                    instance.SetParent(transform, false);
                }
                prefabPool.despawned.Add(instance);
                return true;
            }
        }
        Debug.LogError(name + ": " + (instance != null ? instance.name : "null") + " was not spawned by this pool.");
        return false;
    }
}
