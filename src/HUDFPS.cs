/*
 * MonoBehaviour exposing UpdateInterval and FontSize as inspector settings only.
 */
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
	public float UpdateInterval = 0.5F;
	public int FontSize = 20;
}
