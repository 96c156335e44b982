/*
 * Alternates which of two holes is open: one is blocked while the other is opened, and the pair
 * flips every FlipDuration seconds. A FlipDuration of zero or less creates no timer, so the
 * starting state set by Hole1Open stays fixed.
 */
using UnityEngine;

public class LinkedHolePair : MonoBehaviour
{
    public GolfHole Hole1;
    public GolfHole Hole2;
    public bool Hole1Open = false;
    public float FlipDuration = 10;
    GameTimer _timer;

    void Start()
    {
        if(FlipDuration > 0)
        {
            _timer = new GameTimer(FlipDuration);
        }
        UpdateHoles();
    }

    void Update()
    {
        if (_timer != null)
        {
            if (_timer.Expired)
            {
                // A fresh timer per flip keeps the period at FlipDuration.
                _timer = new GameTimer(FlipDuration);
                Hole1Open = !Hole1Open; 
                UpdateHoles();
            }
        }
    }

    void UpdateHoles()
    {
        if (Hole1Open)
        {
            Hole2.BlockHole();
            Hole1.OpenBlockedHole();
        }
        else
        {
            Hole1.BlockHole();
            Hole2.OpenBlockedHole();
        }
    }
}
