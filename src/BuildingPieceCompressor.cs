/*
 * Rebuilds prefab instances at startup from compact data: each group holds one XZ position and a
 * list of entries, and each entry spawns one child of this object in that column.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingPieceCompressor : SceneBuildConverter
{
	[System.Serializable]
	public class XZGroup
	{
		public Vector2 XZPos;

		/// <summary>
		/// Each entry packs world height in x, yaw in degrees in y and uniform scale in z.
		/// </summary>
		public List<Vector3> YYawScale = new List<Vector3>();
	}

	public List<XZGroup> Groups = new List<XZGroup>();

	public GameObject Prefab;

	private void Awake()
	{
		ReCreate();
	}

	public void ReCreate()
	{
		for (int i = 0; i < Groups.Count; i++)
		{
			XZGroup xZGroup = Groups[i];
			Vector3 position = new Vector3(xZGroup.XZPos.x, 0f, xZGroup.XZPos.y);
			for (int j = 0; j < xZGroup.YYawScale.Count; j++)
			{
				position.y = xZGroup.YYawScale[j].x;
				Quaternion rotation = Quaternion.Euler(0f, xZGroup.YYawScale[j].y, 0f);
				GameObject gameObject = Object.Instantiate(Prefab, position, rotation, base.transform);
				float z = xZGroup.YYawScale[j].z;
				gameObject.transform.localScale = new Vector3(z, z, z);
			}
		}
	}
}
