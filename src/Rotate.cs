/*
 * Spins the object about world up at m_rotateSpeed degrees per second; with a positive
 * AccelerationDuration each enable starts from 0 and ramps up, e.g. 90 over 2 seconds adds 45 per
 * second.
 */
using UnityEngine;



public class Rotate : MonoBehaviour
{
    public float m_rotateSpeed = 90.0f;
    public float AccelerationDuration = 0;

    float _rotateSpeed;
    float _speedInc;

    void OnEnable()
    {
        // With a zero duration, speed starts at full and _speedInc keeps its previous value (0 at
        // first), so MoveTowards leaves speed at full.
        _rotateSpeed = (AccelerationDuration == 0) ? m_rotateSpeed : 0;
        if (AccelerationDuration > 0)
        {
            _speedInc = Mathf.Abs(m_rotateSpeed / AccelerationDuration);
        }
    }

    void Update()
    {
        _rotateSpeed = Mathf.MoveTowards(_rotateSpeed, m_rotateSpeed, _speedInc * Time.deltaTime);
        transform.rotation = Quaternion.AngleAxis(_rotateSpeed * Time.deltaTime, Vector3.up) * transform.rotation;
    }
}
