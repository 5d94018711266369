using UnityEngine;

/// <summary>
/// Effects of map objects.
/// </summary>
public static class ClickerObjectBase
{
    /// <summary>
    /// Plays the named particle prefab ("Puff" by default) of the "particles" pool at the position;
    /// it goes back to the pool 3 s later. Nothing happens without that pool or prefab.
    /// </summary>
    public static void PlayPuff(Vector3 _position, string _name = "Puff")
    {
        SpawnPool pool;
        if (!PoolManager.Pools.TryGetValue("particles", out pool) || !pool.prefabPools.ContainsKey(_name))
            return;

        Transform puff = pool.Spawn(_name);
        puff.position = _position;
        foreach (var particles in puff.GetComponentsInChildren<ParticleSystem>(true))
            particles.Play();
        pool.Despawn(puff, 3f);
    }
}
