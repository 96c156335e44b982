/*
 * Redraws a full-size ring on every render, and its inner edge wobbles as the noise sample point
 * circles over time. Create builds a ready object with the SimpleTransparent material from
 * Resources and an audio source.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StaticSoundWave : SoundWave {
	private float t = 0f;
	public float NoiseVariation = 3.0f;

	public static StaticSoundWave Create()
	{
		GameObject go = new GameObject ();
		go.AddComponent<MeshFilter> ();
		go.AddComponent<MeshRenderer> ().material = (Material)Resources.Load ("SimpleTransparent", typeof(Material));
		go.AddComponent<AudioSource> ();
		return go.AddComponent<StaticSoundWave> ();
	}

	protected override float GetNoise(float x, float z)
	{
		return Mathf.PerlinNoise (x + Mathf.Sin(t) * NoiseVariation, z + Mathf.Cos(t) * NoiseVariation) * NoiseAmplitude;
	}

	void Update () {
    }

    void OnRenderObject() {
        t += Time.deltaTime;
        DrawSoundWave_PG(transform.position, SoundWaveMaxDistance, waveColor);
    }
}
