// Stand-in for the Photon client library's common types (ExitGames.Client.Photon): the Hashtable that PUN and Photon
// Chat use for properties (a missing key reads as null), DebugLevel and ConnectionProtocol.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        /// <summary>Reading a key that is not there gives null, as with the old non-generic Hashtable.</summary>
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1 }
}
