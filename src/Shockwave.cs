/*
 * Runs a one-shot blast centred on this object. Explode pushes nearby golf balls away and wobbles
 * nearby terrain props, then starts Grow. Grow holds the visual briefly, expands and fades it, and
 * destroys the object. Ball pushes run only on the server or outside an online game, and skip the
 * owner and any player whose ball is missing, holed or dead. Prop wobble runs on every machine.
 */
using System.Collections;
using Peltelix.Core;
using UnityEngine;


public class Shockwave : MonoBehaviour
{
    public float FuseTime = 2;
    public float StartRadius = 2;
    public float OuterRadius = 3;
    public float ShockwaveForce = 5;
    
    public float PersistDuration = 0.2f;
    public float GrowDuration = 0.5f;
    public float MaxGrowRadius = 4;

    public Renderer Graphics;

    public void Explode(PlayerInfo owner)
    {
        // Reading Renderer.material gives this renderer its own material instance, so the
        // sharedMaterial alpha writes in Grow fade only this shockwave.
        Graphics.material = Graphics.material;

        transform.localScale = new Vector3(StartRadius, StartRadius, StartRadius);

        Vector3 center = transform.position;
        float outerSqr = OuterRadius * OuterRadius;


        if (Peltelix.Multiplayer.Multiplayer.IsServer || !GameScene.InOnlineGame)
        {
            int playerIdx = GameScene.Players.IndexOf(owner);
            for (int i = 0; i < GameScene.NumPlayers; ++i)
            {
                PlayerInfo info = GameScene.Players[i];
                if (info == owner || info.Ball == null || info.BallInHole || info.Dead)
                {
                    continue;
                }

                float distSqr = info.Ball.transform.position.SquareDistance(center);
                if (distSqr >= outerSqr)
                {
                    continue;
                }

                Vector3 dir = info.Ball.transform.position - center;
                float dist = dir.magnitude;
                dir.Normalize();
                // Any direction less than 0.2 upward gets y forced to 0.707 and is renormalized,
                // which adds lift: a flat (1,0,0) becomes about (0.82,0.58,0), roughly 35 degrees
                // up.
                if (dir.y <= 0.2f)
                {
                    dir.y = 0.707f;
                }

                dir.Normalize();
                float force = MathHelper.MapValueOntoRange(dist, StartRadius, OuterRadius, ShockwaveForce, 0);
                // Pushes weaker than 1 are dropped, and the owner's list index is passed along
                // with the force.
                if (force > 1)
                    info.Ball.ApplyForce(force * dir, playerIdx);
            }
            
        }

        for (int i = 0; i < TerrainProp.WobbleProps.Count; i++)
        {
            TerrainProp prop = TerrainProp.WobbleProps[i];
            float propDistSqr = prop.Pos.SquareDistance(center);
            if (propDistSqr >= outerSqr)
            {
                continue;
            }

            float propDist = MathHelper.FastestSqrt(propDistSqr);
            // The arguments are reversed so intensity is 1 at StartRadius and 0 at OuterRadius;
            // with radii 2 and 3, a prop 2.5 away gets 0.5.
            float intensity = Mathf.InverseLerp(OuterRadius, StartRadius, propDist);

            prop.ApplyShockwave(center, intensity);
        }
        StartCoroutine(Grow());
    }


    IEnumerator Grow()
    {
        GameTimer timer = new GameTimer(PersistDuration);
        while (!timer.Expired)
            yield return null;

        timer.Start(GrowDuration);
        float startAlpha = Graphics.sharedMaterial.GetFloat("_FinalAlpha");

        while (!timer.Expired)
        {
            float size = Mathf.Lerp(StartRadius, MaxGrowRadius, timer.ElapsedFraction);
            transform.localScale = new Vector3(size, size, size);
            Graphics.sharedMaterial.SetFloat("_FinalAlpha", Mathf.Lerp(startAlpha, 0, timer.ElapsedFraction));
            yield return null;
        }

        Destroy(gameObject);
    }
}
