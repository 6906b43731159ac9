using Debug_ = UnityEngine.Debug;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is a large z for visible highlighted item
/// </summary>
public class HighlightLayer : MonoBehaviour
{

  public enum LayerType {
    /// <summary>
    /// Show object normally
    /// </summary>
    None,
    /// <summary>
    /// All objects are unusable(except highlighted one), and appeared fully black (totally overlaped).
    /// </summary>
    Full,
    /// <summary>
    /// All objects are unusable(except highlighted one). Appear like a filled square with hole on it.
    /// </summary>
    Hole,
    /// <summary>
    /// All objects are usable. 
    /// </summary>
    Transparent,
  }

  [SerializeField] public GameObject maskFull;
  [SerializeField] public GameObject maskHole;
  [SerializeField] public GameObject maskTransparent;
  [SerializeField] public GameObject container;

  void Awake() {
    Assert();

    SetLayer(LayerType.None);
  }

  public void AddToHighlightLayer(GameObject go)
  {
    go.transform.SetParent(container.transform);
  }

  public void SetLayer(LayerType type)
  {
    switch (type) {
      case LayerType.None:
        maskFull.gameObject.SetActive(false);
        maskHole.gameObject.SetActive(false);
        maskTransparent.gameObject.SetActive(false);
        break;
      case LayerType.Full:
        maskFull.gameObject.SetActive(true);
        maskHole.gameObject.SetActive(false);
        maskTransparent.gameObject.SetActive(false);
        break;
      case LayerType.Hole:
        maskFull.gameObject.SetActive(false);
        maskHole.gameObject.SetActive(true);
        maskTransparent.gameObject.SetActive(false);
        break;
      case LayerType.Transparent:
        maskFull.gameObject.SetActive(false);
        maskTransparent.gameObject.SetActive(true);
        maskHole.gameObject.SetActive(false);
        break;
    }
  }

  /// <summary>
  /// Return an array of gameobject currently being Highlighted by AddToHighlightLayer.
  /// List count might change since the Highlighted Object may be animate and deactivated at the end
  /// (thus removed from container)
  /// </summary>
  public GameObject[] GetHighlightedGameObjects() {
    if (container == null) {
      return null;
    }
    var list = new List<GameObject>();
    foreach (Transform child in container.transform) {
      list.Add(child.gameObject);
    }
    return list.ToArray();
  }

  void Assert() {
  }

#if UNITY_EDITOR
  [ContextMenu("Editor_ToNone")]
  public void Editor_SetLayerNone() {
    SetLayer(LayerType.None);
  }
  [ContextMenu("Editor_ToFull")]
  public void Editor_SetLayerFull() {
    SetLayer(LayerType.Full);
  }
  [ContextMenu("Editor_ToHole")]
  public void Editor_SetLayerHole() {
    SetLayer(LayerType.Hole);
  }
  [ContextMenu("Editor_ToTransparent")]
  public void Editor_SetLayerTransparent() {
    SetLayer(LayerType.Transparent);
  }
#endif
}
