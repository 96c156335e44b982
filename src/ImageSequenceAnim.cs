/*
 * Plays Frames in a loop on an Image using unscaled time, so Duration is one full loop whatever
 * the time scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ImageSequenceAnim : MonoBehaviour
{
    public Sprite[] Frames;
    [NonSerialized]
    private float _lastFrameTime = 0;
    [NonSerialized]
    private int _currentIndex = 0;
    [NonSerialized]
    private Image _sprite;
    public float Duration = 1;

    private void OnEnable()
    {
        _lastFrameTime = 0;
        _currentIndex = 0;
        _sprite = GetComponent<Image>();

        // Frames needs at least one entry here.
        if (_sprite != null)
        {
            _sprite.sprite = Frames[_currentIndex];
        }

    }

    // Update is called once per frame
    void Update()
    {
        // With Duration 1 and 10 frames, each frame lasts 0.1 s.
        float frameDuration = Duration / Frames.Length;
        if (Time.unscaledTime > _lastFrameTime + frameDuration)
        {
            int max = 10;
            int index;

            // Catches up at most ten frames per Update; if it is still behind, the clock is moved
            // to one frame past now instead of advancing further.
            for (index = 0; Time.unscaledTime > _lastFrameTime + frameDuration && index < max; index++)
            {
                _currentIndex++;
                if (_currentIndex >= Frames.Length)
                {
                    _currentIndex = 0;
                }

                _lastFrameTime += frameDuration;
            }

            if (index == max)
            {
                if (Time.unscaledTime > _lastFrameTime + frameDuration)
                {
                    _lastFrameTime = Time.unscaledTime + frameDuration;
                }
            }

            _sprite.sprite = Frames[_currentIndex];
        }
    }
}
