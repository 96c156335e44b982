/*
 * Rebuilds prefab copies on Awake from a serialized list, placing each copy under this object at
 * its stored position, Euler rotation and uniform scale.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericObjectCompressor : SceneBuildConverter
{
    [System.Serializable]
    public class Item
    {
        public Vector3 Pos;
        public Vector3 Rot;
        public float Scale;
    }

    public List<Item> Items = new List<Item>();

    public GameObject Prefab;

    private void Awake()
    {
        ReCreate();
    }

    public void ReCreate()
    {
        for (var i = 0; i < Items.Count; i++)
        {
            var item = Items[i];

            var pos = item.Pos;
            var rot = Quaternion.Euler(item.Rot);
            
            // Pos and Rot are applied as world-space values here, while the scale below is set as
            // local scale.
            var obj = Instantiate(Prefab, pos, rot, transform);
            
            var scale = item.Scale;
            // A stored Scale of 2 gives (2, 2, 2).
            obj.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
