/*
 * Holds a versioned, JSON-serialized catalogue of ship asset entries keyed by identifier. Private
 * fields are serialized through JsonProperty, and the parameterless constructor lets the JSON
 * deserializer fill them. AddShipEntry keeps the first entry for each identifier and ignores later
 * duplicates. GetShipEntries returns the entries as a new list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Selbevex.Scripts.DataContainers
{
    public class AssetEntry
    {
        public string Identifier;
    }
    
    public class ShipAssetEntry : AssetEntry
    {
        public int Id;
        public long AvailableTimestamp;
        public Price Price;
        public string Description;
        public bool New;
    }
    
    public class AssetInfo
    {
        [JsonProperty] private int _version;
        [JsonProperty] private Dictionary<string, ShipAssetEntry> _ships;
        [JsonIgnore] public int Version => _version;

        /// <summary>
        /// Leaves _ships null, so AddShipEntry and GetShipEntries depend on deserialization having
        /// filled it.
        /// </summary>
        public AssetInfo()
        {
        }

        public AssetInfo(int version)
        {
            _version = version;
            _ships = new Dictionary<string, ShipAssetEntry>();
        }

        public void AddShipEntry(ShipAssetEntry entry)
        {
            if (!_ships.ContainsKey(entry.Identifier))
            {
                _ships.Add(entry.Identifier, entry);
            }
        }

        public List<ShipAssetEntry> GetShipEntries()
        {
            return _ships.Values.ToList();
        }
    }
}
