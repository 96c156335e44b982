/*
 * Makes a breakable object that a golf ball smashes on contact. An object with a valid state flag
 * is smashed for good: the flag is set, the object is destroyed, and Start destroys it again once
 * the flag is set. Without a valid flag the object is only hidden, and it comes back when the map
 * resets.
 */
using System;
using Peltelix.Core;
using UnityEngine;


public class SmashObject : MonoBehaviour
{
    public enum ESmashType
    {
        None,
        Jar
    }

    public static Action<ESmashType> OnSmashed;

    public ESmashType SmashType;
    public ParticleGroup DestroyFx;
    public MeshRenderer Renderer;
    public StateFlagRef Flag;
    public bool SpawnsStar;
    public float SpawnHeightOffset;

    bool _smashed;
    private void Start()
    {
        if (Flag.IsSet)
        {
            Destroy(gameObject);
            return;
        }

        // The handler is removed in OnDestroy, and objects destroyed above never subscribe.
        GameScene.OnResetMap += OnResetMap;
    }

    private void OnDestroy()
    {
        GameScene.OnResetMap -= OnResetMap;
    }

    public void OnTriggerEnter(Collider other)
    {
        if (GolfBall.IsSimulating)
            return;

        // Blocks repeat smashes of a hidden, flag-less object until OnResetMap clears this.
        if (_smashed)
        {
            return;
        }

        if (other.GetComponent<GolfBall>() != null)
        {
            if (SmashType != ESmashType.None && OnSmashed != null && Renderer.enabled)
                OnSmashed(SmashType);
            if (DestroyFx != null)
            {
                // Detaching the effect keeps it playing after this object is destroyed.
                DestroyFx.transform.parent = null;
                DestroyFx.StartParticles();
            }

            if (Flag.IsValid)
            {
                if (SpawnsStar)
                {
                    GameScene.Instance.SpawnStar(transform.position + new Vector3(0, SpawnHeightOffset, 0), false);
                }
                Flag.SetBool(true, true);
                Destroy(gameObject);
            }
            else
            {
                _smashed = true;
                Renderer.enabled = false;
            }
        }
    }


    private void OnResetMap()
    {
        gameObject.SetActive(true);
        Renderer.enabled = true;
        _smashed = false;
    }
}
