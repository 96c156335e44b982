/*
 * Extends ParticleGroup so each play, after SprayDelay, registers a spray with GameScene at this
 * transform, updates its radius and fade every frame for SprayDuration, then unregisters it.
 */
using UnityEngine;

public class SprayParticleGroup : ParticleGroup
{
    public float SprayRadius = 0.5f;
    public float SprayDelay = 0.5f;
    public float SprayDuration = 0.7f;

    public AnimationCurve SprayFadeCurve;
    public AnimationCurve SprayRadiusCurve;

    /// <summary>
    /// Unregisters in case the object is destroyed mid-spray.
    /// </summary>
    void OnDestroy()
    {
        GameScene.UnregisterSpray(transform);
    }

    public override void OnPlay()
    {
        StartCoroutine(DoSpray());
    }

    private System.Collections.IEnumerator DoSpray()
    {
        var timer = new GameTimer(SprayDelay);
        while (!timer.Expired)
            yield return null;

        timer.Start(this.SprayDuration);

        GameScene.RegisterSpray(transform, SprayRadius, 1.0f);
        while (!timer.Expired)
        {
            // Curves are sampled at the elapsed fraction: with SprayRadius 0.5 and a curve value
            // of 0.6 halfway through, the radius is 0.3.
            var sprayRadius = SprayRadiusCurve.Evaluate(timer.ElapsedFraction) * this.SprayRadius;
            var fade = SprayFadeCurve.Evaluate(timer.ElapsedFraction);

            GameScene.UpdateSpray(transform, sprayRadius, fade);
            yield return null;
        }

        GameScene.UnregisterSpray(transform);
    }
}
