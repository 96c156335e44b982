// Stand-in for Exit Games' ExitGames.Client.Photon.Hashtable (Photon's property table), written from the callers.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    // A Dictionary<object, object> whose indexer returns null for a missing key, as Photon's does.
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public new object this[object key]
        {
            get { object value; return key != null && TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var pair in this) parts.Add(pair.Key + "=" + pair.Value);
            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
