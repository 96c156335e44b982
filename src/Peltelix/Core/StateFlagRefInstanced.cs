/*
 * Gives a flag reference its own copy of the referenced StateList for each instance id. A static
 * cache keyed by id maps each source list to its copy, so every reference initialised with the
 * same id and source list shares one copy, while other ids get separate copies.
 */
using System.Collections.Generic;

namespace Peltelix.Core
{
    [System.Serializable]
    public class StateFlagRefInstanced : StateFlagRef
    {
        class InstanceData
        {
            public int Id;
            public List<StateList> SourceLists = new ();
            public List<StateList> DestLists = new ();
        }
        
        int _id = -1;
        public int Id => _id;
        
        static Dictionary<int, InstanceData> _instances = new ();

        public void Init(int id)
        {
            Init((StateFlagRef)this, id);
        }

        public void Init(StateFlagRef source, int id)
        {
            _id = id;
            Name = source.Name;

            if (!_instances.TryGetValue(id, out var data))
            {
                data = new InstanceData();
                data.Id = id;
                _instances[id] = data;
            }

            var exists = false;
            for (var i = 0; i < data.SourceLists.Count; ++i)
            {
                // SourceLists and DestLists are parallel: the copy made from the list at an index
                // sits at the same index in DestLists.
                if (data.SourceLists[i] == source.List)
                {
                    exists = true;
                    List = data.DestLists[i];
                }
            }

            if (!exists)
            {
                List = UnityEngine.Object.Instantiate(source.List);
                List.Init();
                // Instantiate names the copy after the source with "(Clone)" appended, so a list
                // named Doors under id 3 becomes _Doors(Clone)_3.
                List.name = $"_{List.name}_{id}";
                data.SourceLists.Add(source.List);
                data.DestLists.Add(List);
            }
        }
    }
}
