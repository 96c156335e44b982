/*
 * Sets up the ground under the level for the current game mode and keeps a per-scene Instance for
 * PlayDeathFX and PlayRespawnFX. Awake pre-spawns fixed pools of death and respawn effects and
 * hooks ShaderBubble's change event, whose handler toggles the Tron ground and a shader keyword on
 * the normal ground's material.
 */
using System.Collections.Generic;
using UnityEngine;

// Handle dead ground special-FX at the bottom of level.

public class DeadGround : MonoBehaviour
{
    public GameObject   NormalGround;
    public GameObject   DeathGround;

    public GameObject   TronGround;

    public ParticleGroup    DeathFXPrefab;
    public ParticleGroup    RespawnFXPrefab;

    public int      NumDeathFXToSpawn = 5;

    List<ParticleGroup>     _deathFX = new List<ParticleGroup>();
    List<ParticleGroup>     _respawnFX = new List<ParticleGroup>();

    public static DeadGround    Instance { get; private set; }

    public void     Awake()
    {
        Instance = this;

        // Death ground shows only in Battle and normal ground only in Normal; any other mode
        // leaves both inactive.
        DeathGround.SetActive( GameScene.GetGameMode() == GameScene.EGameMode.Battle );
        NormalGround.SetActive( GameScene.GetGameMode() == GameScene.EGameMode.Normal );

        // Pools are built once here, so at most NumDeathFXToSpawn of each effect can play at the
        // same time.
        for (int i = 0; i < NumDeathFXToSpawn; ++i)
        {
            _deathFX.Add( Instantiate( DeathFXPrefab ) );
            _respawnFX.Add( Instantiate( RespawnFXPrefab ) );
        }

        if (GameScene.CurrentHole != null && GameScene.CurrentHole.GroundMaterialOverride != null)
        {
            NormalGround.GetComponent<MeshRenderer>().sharedMaterial = GameScene.CurrentHole.GroundMaterialOverride;
        }

        ShaderBubble.OnNumBubblesChanged += OnNumShaderBubblesChanged;
        // Called once directly so the Tron ground state is right before any bubble count change.
        OnNumShaderBubblesChanged();
    }

    void OnDestroy()
    {
        ShaderBubble.OnNumBubblesChanged -= OnNumShaderBubblesChanged;

        // Only clears Instance if a newer DeadGround has not already replaced it.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void  OnNumShaderBubblesChanged()
    {
        // With bubbles present, the Tron ground shows unless the hole disables it, and then the
        // normal ground's material gets OVERRIDE_SHADER_BUBBLE enabled instead.
        if (ShaderBubble.NumBubbles > 0)
        {
            var groundRdr = NormalGround.GetComponent<Renderer>();

            if (GameScene.CurrentHole != null && GameScene.CurrentHole.DisableTronGround)
            {
                TronGround.SetActive( false );
                if (groundRdr)
                {
                    // Renderer.material gives this renderer its own material instance, so the
                    // keyword never changes the shared material.
                    groundRdr.material.EnableKeyword( "OVERRIDE_SHADER_BUBBLE" );
                }
            }
            else
            {
                TronGround.SetActive( true );
                if (groundRdr)
                {
                    groundRdr.material.DisableKeyword( "OVERRIDE_SHADER_BUBBLE" );
                }
            }
        }
        else
        {
            TronGround.SetActive( false );
        }
    }

    /// <summary>
    /// Uses the first pooled effect whose object is inactive; when every one is active the request
    /// is dropped.
    /// </summary>
    public void     PlayDeathFX( Vector3 pos )
    {
        for (int i = 0; i < _deathFX.Count; ++i)
        {
            if (!_deathFX[i].gameObject.activeSelf)
            {
                if (DeathGround.activeInHierarchy)
                {
                    // Snaps the effect to 0.01 above the death ground so it sits on that surface
                    // rather than at the ball's height.
                    pos.y = DeathGround.transform.position.y + 0.01f;
                }
                _deathFX[i].transform.position = pos;
                _deathFX[i].StartParticles();
                return;
            }
        }
    }

    public void     PlayRespawnFX( Vector3 pos )
    {
        for (int i = 0; i < _respawnFX.Count; ++i)
        {
            if (!_respawnFX[i].gameObject.activeSelf)
            {
                _respawnFX[i].transform.position = pos;
                _respawnFX[i].StartParticles();
                return;
            }
        }
    }
}
