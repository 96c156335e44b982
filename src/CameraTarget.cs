/*
 * Data-only component holding a flag and a CutCamera reference, with no behaviour.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
	public bool UseCutCamera;

	public CutCamera Camera;
}
