/*
 * Forwards GolfBall entries to its CheatEnabler except during ball simulation; the enabler toggles
 * these lists only when this trigger is next in sequence.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheatTrigger : MonoBehaviour
{
	public CheatEnabler Cheater;

	public List<GameObject> ObjectsToActivateUponCompletion = new List<GameObject>();

	public List<GameObject> ObjectsToDeactivateUponCompletion = new List<GameObject>();

	private void OnTriggerEnter(Collider other)
	{
		if (!GolfBall.IsSimulating && other.GetComponent<GolfBall>() != null)
		{
			Cheater.OnTriggerEntered(this);
		}
	}
}
