/*
 * Component with no fields or methods; adding it to an object adds no behaviour.
 */
using UnityEngine;

public class SceneBuildConverter : MonoBehaviour
{
}
