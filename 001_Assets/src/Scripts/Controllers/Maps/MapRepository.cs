/*
 * Passes terrain lookups, saves and clearing straight to the MapStore instance captured when the
 * repository is built.
 */
using System.Collections.Generic;

namespace Controllers.Maps
{
    public class MapRepository
    {
        private readonly MapStore _mapStore = MapStore.Instance;

        public Terrain GetTerrainById(int terrainId)
        {
            return _mapStore.GetTerrainById(terrainId);
        }

        public void SaveTerrains(List<Terrain> terrains)
        {
            _mapStore.SaveTerrains(terrains);
        }
        
        public void Clear()
        {
            _mapStore.Clear();
        }
    }
}
