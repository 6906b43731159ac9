/*
 * Places a single select-pointer instance on a chosen hexagon. RenderSelectPointerOn destroys the
 * previous instance and spawns a new one at the hexagon's pixel position. It then calls
 * UpdateSelectPointerOn, which sets the instance's z from the hexagon's heights and its character
 * image from the hexagon data. UpdateSelectPointerOn alone reuses the current instance.
 */
using UnityEngine;

public class SelectPointerRenderer : Singleton<SelectPointerRenderer>
{
    public float selectPointerBaseHeightMargin = 0.7f;
    public float nonWildLandHeightMargin = 0.3f;
    public GameObject selectPointerContainer;
    public GameObject selectPointerPrefab;
    private GameObject _selectPointerGo;
    private SelectPointer _selectPointer;

    /// <summary>
    /// Render SelectPointer prefab instance on specified hexagon.
    /// </summary>
    public void RenderSelectPointerOn(Hexagon hexagon, bool isShowPointer = true)
    {
        MoveSelectPointerTo(hexagon.HexCoord);
        UpdateSelectPointerOn(hexagon, isShowPointer);
    }

    /// <summary>
    /// Update SelectPointer prefab instance on specified hexagon.
    /// </summary>
    public void UpdateSelectPointerOn(Hexagon hexagon, bool isShowPointer = true)
    {
        UpdateSelectPointerHeight(CalcSelectPointerBaseHeight(hexagon), CalcSelectPointerHeight(hexagon));
        UpdateSelectPointerCharacterImage(hexagon);

        if (!isShowPointer)
        {
            _selectPointer.HidePointer();
        }
    }

    public void DestroySelectPointer()
    {
        if (_selectPointerGo != null)
        {
            Destroy(_selectPointerGo);
        }

        _selectPointerGo = null;
    }
    
    private void MoveSelectPointerTo(HexCoord hexCoord)
    {
        // Without a prefab the old pointer is neither moved nor destroyed, so the following update
        // still applies to it.
        if (selectPointerPrefab == null)
        {
            return;
        }

        if (_selectPointerGo != null)
        {
            Destroy(_selectPointerGo);
        }

        _selectPointerGo = Instantiate(selectPointerPrefab,
            (Coord)hexCoord.ToPix(), selectPointerPrefab.transform.rotation);

        _selectPointer = _selectPointerGo.GetComponent<SelectPointer>();

        if (selectPointerContainer != null)
        {
            // Assigning parent keeps the world position set by Instantiate.
            _selectPointerGo.transform.parent = selectPointerContainer.transform;
        }
    }

    private void UpdateSelectPointerHeight(float baseHeight, float pointerHeight)
    {
        if (_selectPointerGo == null || _selectPointer == null)
        {
            return;
        }

        var position = _selectPointerGo.transform.position;

        position.z = baseHeight;
        _selectPointerGo.transform.position = position;
        _selectPointer.SetPointerHeight(pointerHeight);
    }

    /// <summary>
    /// A base height of 1.0 gives 1.0 + 0.7 = 1.7 on wild land and 2.0 on other land.
    /// </summary>
    private float CalcSelectPointerBaseHeight(Hexagon hexagon)
    {
        var baseHeight = hexagon.BaseHeight + selectPointerBaseHeightMargin;

        if (!hexagon.IsWild)
        {
            baseHeight += nonWildLandHeightMargin;
        }

        return baseHeight;
    }

    /// <summary>
    /// Sets the inner pointer's local z: terrain height plus land status height.
    /// </summary>
    private static float CalcSelectPointerHeight(Hexagon hexagon)
    {
        return hexagon.TerrainHeight + hexagon.LandStatusHeight;
    }

    private void UpdateSelectPointerCharacterImage(Hexagon hexagon)
    {
        if (_selectPointer == null)
        {
            return;
        }

        // Wild hexes pass 0, which hides the character image.
        var characterId = hexagon.HexData.isWild ? 0 : hexagon.HexData.characterId;
        _selectPointer.SetGcImage(characterId);
    }
}
