/*
 * Uses one shared dictionary; SaveTerrains merges into it, a repeated id overwrites the earlier
 * terrain, and Clear empties it.
 */
using System.Collections.Generic;

namespace Controllers.Maps
{
    /// <summary>
    /// Keeps the terrains the server sent, by id.
    /// </summary>
    public class MapStore
    {
        public static MapStore Instance { get; } = new MapStore();

        private readonly Dictionary<int, Terrain> _terrains = new Dictionary<int, Terrain>();

        public Terrain GetTerrainById(int terrainId)
        {
            // An id never saved, or cleared since, gives null rather than throwing.
            return _terrains.TryGetValue(terrainId, out var terrain) ? terrain : null;
        }

        public void SaveTerrains(List<Terrain> terrains)
        {
            foreach (var terrain in terrains)
            {
                _terrains[terrain.id] = terrain;
            }
        }

        public void Clear()
        {
            _terrains.Clear();
        }
    }
}
