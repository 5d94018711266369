using UnityEngine;

/// <summary>
/// Effects of map objects.
/// </summary>
public static class ClickerObjectBase
{
    private const string PoolName = "particles";
    private const float PuffLifetime = 3f;

    /// <summary>
    /// Plays the named particle prefab ("Puff" by default) of the "particles" pool at the position;
    /// it goes back to the pool a few seconds later. Nothing happens without that pool or prefab.
    /// </summary>
    public static void PlayPuff(Vector3 _position, string _name = null)
    {
        SpawnPool pool;
        if (!PoolManager.Pools.TryGetValue(PoolName, out pool) || pool == null)
            return;
        string prefabName = string.IsNullOrEmpty(_name) ? "Puff" : _name;
        if (!pool.prefabPools.ContainsKey(prefabName))
            return;

        Transform puff = pool.Spawn(prefabName);
        if (puff == null)
            return;
        puff.position = _position;
        foreach (var particles in puff.GetComponentsInChildren<ParticleSystem>(true))
            particles.Play();
        pool.Despawn(puff, PuffLifetime);
    }
}
