// Stand-in for the UnityEngine.Audio namespace (AudioMixerSnapshot: a transition does nothing, no sound), written from the game's callers.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public AudioMixerSnapshot() { }
        public void TransitionTo(float timeToReach) { }
    }
}
