/*
 * Empty marker component that holds no data or behaviour.
 */
using UnityEngine;

public class FakeBlock : MonoBehaviour { }
