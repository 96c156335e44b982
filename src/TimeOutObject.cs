/*
 * Deactivates its GameObject once Duration seconds of game time pass after each enable, restarting
 * the timer on every enable.
 */
using UnityEngine;

public class TimeOutObject : MonoBehaviour
{
    public float Duration = 5;
    private GameTimer _timer;
    private void OnEnable()
    {
        _timer = new GameTimer(Duration);
    }

    private void Update()
    {
        if (_timer.Expired)
        {
            gameObject.SetActive(false);
        }
    }
}
