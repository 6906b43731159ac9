/*
 * Creates or moves a hexagon GameObject to the pixel position of a hex coordinate under the map
 * container. The caller then chains data assignment and rendering steps on its Hexagon component,
 * and Build returns it. Each step forwards to the component at once, so the steps run in the order
 * they are chained.
 */
using UnityEngine;

public class HexagonBuilder
{
    private readonly Hexagon _hexagon;

    public HexagonBuilder(HexCoord hexCoord, GameObject hexagonProto, GameObject mapContainer, bool isProtoPrefab = true)
    {
        GameObject hexagonGo;
        // When isProtoPrefab is false, the object passed in is itself moved and reused, not
        // copied.
        if (isProtoPrefab)
        {
            hexagonGo = Object.Instantiate(hexagonProto, (Coord)hexCoord.ToPix(), hexagonProto.transform.rotation);
        }else{
            hexagonGo = hexagonProto;
            hexagonGo.transform.position = (Coord)hexCoord.ToPix();
        }
        // SetParent keeps the world position that was just set.
        hexagonGo.transform.SetParent(mapContainer.transform);
        _hexagon = hexagonGo.GetComponent<Hexagon>();
        _hexagon.HexCoord = hexCoord;
    }

    public HexagonBuilder SetData(string gcId, HexData hexData)
    {
        _hexagon.GcId = gcId;
        _hexagon.HexData = hexData;
        return this;
    }

    public HexagonBuilder RefreshStatus()
    {
        _hexagon.RefreshStatus();
        return this;
    }

    public HexagonBuilder RenderTerrain()
    {
        _hexagon.RenderTerrain();
        return this;
    }

    public HexagonBuilder RenderLandStatus()
    {
        _hexagon.RenderLandStatus();
        return this;
    }

    public HexagonBuilder RenderLandFlag()
    {
        _hexagon.RenderLandFlag();
        return this;
    }

    public HexagonBuilder AdjustHeight()
    {
        _hexagon.AdjustHeight();
        return this;
    }

    public Hexagon Build()
    {
        return _hexagon;
    }
}
