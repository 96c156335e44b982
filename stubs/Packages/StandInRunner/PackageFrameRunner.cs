// Stand-in for the packages' own per-frame drivers (PUN's hidden PhotonHandler object, Master Audio's playing sound
// variations with their Update): one hidden, kept-across-scenes object whose Update gives MasterAudio's sound timers
// and Photon's deferred callbacks a tick once per frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityStubs.Packages
{
    public sealed class PackageFrameRunner : MonoBehaviour
    {
        private static PackageFrameRunner _instance;
        private static readonly List<Action> _ticks = new List<Action>();
        private static int _lastFrame = -1;

        // Adds a per-frame tick (once) and makes sure the runner object exists.
        public static void Register(Action tick)
        {
            if (!_ticks.Contains(tick)) _ticks.Add(tick);
            Ensure();
        }

        public static void Ensure()
        {
            if (_instance != null) return;
            var go = new GameObject("PackageFrameRunner");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<PackageFrameRunner>();
        }

        private void Update()
        {
            if (_lastFrame == Time.frameCount) return;
            _lastFrame = Time.frameCount;
            foreach (var tick in _ticks.ToArray()) tick();
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }
    }
}
