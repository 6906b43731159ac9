/*
 * Builds a configured Hexagon for a map cell, reusing a pooled object from the recycler when one
 * is available, and sends hexagons back to that pool, or destroys them when there is no pool or it
 * refuses them.
 */
using UnityEngine;

public class HexagonFactory : Singleton<HexagonFactory> {
    private const string HexagonRecycleKey = "hexagon";

    public GameObject mapContainer;
    public GameObject hexagonPrefab;
    public GameObjectRecycler hexagonRecycler;

    /// <summary>
    /// Returns null if either the container or the prefab is unset; otherwise the builder gets a
    /// recycled object with isHexagonNew false, or the prefab itself with isHexagonNew true.
    /// </summary>
    public Hexagon CreateHexagon(string gcId, HexCoord hexCoord, HexData hexData) {
        if (mapContainer == null) { return null; }
        if (hexagonPrefab == null) { return null; }

        GameObject gameObject = null;
        var isHexagonNew = true;
        if (hexagonRecycler != null) {
            gameObject = hexagonRecycler.AcquireGameObject(HexagonRecycleKey);
        }

        if (gameObject == null) {
            gameObject = hexagonPrefab;
        } else {
            isHexagonNew = false;
        }

        return new HexagonBuilder(hexCoord, gameObject, mapContainer, isHexagonNew)
            .SetData(gcId, hexData)
            .RefreshStatus()
            .RenderTerrain()
            .RenderLandStatus()
            .RenderLandFlag()
            .AdjustHeight()
            .Build();
    }

    public void RecycleHexagon(Hexagon hexagon) {
        if (hexagonRecycler == null ||
            !hexagonRecycler.RecycleGameObject(HexagonRecycleKey, hexagon.gameObject)) {
            if (hexagon.gameObject != null) {
                GameObject.Destroy(hexagon.gameObject);
            }
        }
    }
}
