/*
 * Keeps a static list of spawned instances for each ParticleGroup prefab, so effects can be reused
 * instead of instantiated every time. PoolFX pre-creates a batch of inactive copies. PlayFX hands
 * out the first copy whose GameObject is inactive, then positions and starts it; it instantiates
 * and keeps a new copy only when no copy is free. Both methods first drop entries whose objects
 * were destroyed, since the static dictionary outlives any scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleGroupPool
{
    class Pool
    {
        public List<ParticleGroup> Particles = new List<ParticleGroup>();
    }
    /// <summary>
    /// Keyed by prefab reference, so two different prefab assets never share a pool.
    /// </summary>
    static Dictionary<ParticleGroup, Pool> _pools = new Dictionary<ParticleGroup, Pool>();

    public static void PoolFX(ParticleGroup prefab)
    {
        Pool pool = null;
        if (!_pools.TryGetValue(prefab, out pool))
        {
            pool = new Pool();
            _pools[prefab] = pool;
        }
        else
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited; a destroyed
            // Unity object compares equal to null here.
            for (int i = pool.Particles.Count-1; i >= 0; i--)
            {
                if (pool.Particles[i] == null)
                {
                    pool.Particles.RemoveAt(i);
                }
            }
        }

        // Each call adds GameScene.NumPlayers more inactive copies, even if the pool already holds
        // some.
        for (int i = 0; i < GameScene.NumPlayers; i++)
        {
            ParticleGroup group = GameObject.Instantiate(prefab);
            pool.Particles.Add(group);
            group.gameObject.SetActive(false);
        }
    }

    public static void PlayFX(ParticleGroup prefab, Vector3 pos)
    {
        Pool pool = null;
        if (!_pools.TryGetValue(prefab, out pool))
        {
            pool = new Pool();
            _pools[prefab] = pool;
        }
        else
        {
            for (int i = pool.Particles.Count - 1; i >= 0; i--)
            {
                if (pool.Particles[i] == null)
                {
                    pool.Particles.RemoveAt(i);
                }
            }
        }

        for (int i = 0; i < pool.Particles.Count; i++)
        {
            ParticleGroup group = pool.Particles[i];
            // Only inactive copies are reused, so a group that is still active is never moved
            // while it plays.
            if (!group.gameObject.activeSelf)
            {
                if (group.CanRotate)
                {
                    group.transform.forward = Vector3.up;
                }
                group.transform.position = pos;
                group.StartParticles();
                return;
            }
        }

        ParticleGroup newGroup = GameObject.Instantiate(prefab);
        pool.Particles.Add(newGroup);
        if (newGroup.CanRotate)
        {
            newGroup.transform.forward = Vector3.up;
        }
        newGroup.transform.position = pos;
        newGroup.StartParticles();
        return;
    }
}
