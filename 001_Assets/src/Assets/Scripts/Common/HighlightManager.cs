/*
 * Lifts game objects onto a highlight layer and later puts them back, recording in _gameObjectMap
 * how to undo each one. An object is either handed to the layer itself, with its former parent
 * remembered, or cloned onto the layer, with the original optionally hidden. Each highlight call
 * also sets the layer type. RevertGameObjects undoes every entry and sets the layer to None.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HighlightManager : Singleton<HighlightManager>
{
    public HighlightLayer highlightLayer;

    /// <summary>
    /// Keyed by the original object. The value holds either its former parent (IsParent true) or
    /// its clone (IsParent false), plus the original's activeSelf.
    /// </summary>
    private readonly Dictionary<GameObject, GameObjectState> _gameObjectMap = new Dictionary<GameObject, GameObjectState>();


    #region public method

    public void ShowHighlightLayer(HighlightLayer.LayerType layerType = HighlightLayer.LayerType.Full)
    {
        SetHighlightLayer(layerType);
    }


    public void HighlightGameObjects(List<GameObject> gameObjects, bool isClone = false, bool isHideCloned = true, HighlightLayer.LayerType layerType = HighlightLayer.LayerType.Full)
    {
        gameObjects.ForEach(go =>
        {
            RegisterHighlight(go, isClone, isHideCloned);
        });
        SetHighlightLayer(layerType);
    }

    public void RevertGameObjects()
    {
        // The keys are copied with ToList because UnregisterHighlight removes entries from the map
        // while the loop is running.
        _gameObjectMap.Keys.ToList().ForEach(UnregisterHighlight);
        SetHighlightLayer(HighlightLayer.LayerType.None);
    }

    public GameObject[] GetHighlightedGameObjects()
    {
        // Returns null when no layer is assigned.
        return highlightLayer != null ? highlightLayer.GetHighlightedGameObjects() : null;
    }

    #endregion

    #region private method

    private void RegisterHighlight(GameObject go, bool isClone, bool isHideCloned)
    {
        // Duplicates are ignored, so the state saved the first time is the one that is kept, and a
        // second call cannot overwrite the saved parent.
        if (_gameObjectMap.ContainsKey(go))
        {
            return;
        }
        GameObjectState gameObjectState = isClone ? CopyToHighlight(go, isHideCloned) : MoveToHighlight(go);
        _gameObjectMap.Add(go, gameObjectState);
    }

    private GameObjectState MoveToHighlight(GameObject go)
    {
        // The parent is read before the object is given to the layer so that MoveBackFromHighlight
        // can reparent it later. An object with no parent throws here.
        var parent = go.transform.parent.gameObject;
        var gameObjectState = new GameObjectState();
        gameObjectState.GameObject = parent;
        gameObjectState.IsParent = true;
        gameObjectState.IsActive = go.activeSelf;

        highlightLayer.AddToHighlightLayer(go);
        // Forced active while highlighted. The earlier activeSelf is saved above so it can be
        // restored.
        go.SetActive(true);


        return gameObjectState;

    }

    private GameObjectState CopyToHighlight(GameObject go, bool isHideCloned)
    {
        // The clone goes under the same parent with worldPositionStays true, so it starts at the
        // original's world position.
        var clone = Object.Instantiate(go, go.transform.parent.transform, true);
        highlightLayer.AddToHighlightLayer(clone);

        var gameObjectState = new GameObjectState();
        gameObjectState.GameObject = clone;
        gameObjectState.IsParent = false;
        // Records the original's active state, not the clone's.
        gameObjectState.IsActive = go.activeSelf;

        if (isHideCloned)
        {
            go.SetActive(false);
        }

        return gameObjectState;
    }

    private void UnregisterHighlight(GameObject go)
    {
        if (!_gameObjectMap.ContainsKey(go))
        {
            return;
        }

        _gameObjectMap.TryGetValue(go, out var gameObjectState);
        if (gameObjectState == null)
        {
            return;
        }

        if (gameObjectState.IsParent)
        {
            MoveBackFromHighlight(go, gameObjectState.GameObject);
        }
        else
        {
            RemoveFromHighlight(go, gameObjectState.GameObject);
        }

        // Runs after RemoveFromHighlight forced the original active, so an original that was
        // hidden by isHideCloned, or was already inactive, returns to its earlier state.
        go.SetActive(gameObjectState.IsActive);
        _gameObjectMap.Remove(go);
    }

    private static void MoveBackFromHighlight(GameObject go, GameObject parent)
    {
        go.transform.SetParent(parent.transform);
    }

    private static void RemoveFromHighlight(GameObject go, GameObject clone)
    {
        Object.Destroy(clone);
        go.SetActive(true);
    }

    private void SetHighlightLayer(HighlightLayer.LayerType layerType)
    {
        highlightLayer.SetLayer(layerType);
    }

    private class GameObjectState
    {
        public GameObject GameObject { get; set; }
        public bool IsParent { get; set; }
        public bool IsActive { get; set; }
    }

    #endregion


}
