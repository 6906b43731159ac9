/*
 * One ocean tile. Initialize places it by scaling its grid coordinate by oceanGridDistance, so
 * grid (2, 3) with spacing 5 gives world (10, 15). Each enable gives the renderer a new random
 * _RandomFloat in [0, 1] through a property block.
 */
using UnityEngine;

public class OceanGrid : MonoBehaviour {
  private static readonly int RandomFloat = Shader.PropertyToID ("_RandomFloat");
  public MeshRenderer oceanMeshRenderer;

  public PixCoord GridCoord { get; private set; }
  public PixCoord WorldCoord { get; private set; }
  public float GridHeight { get; private set; }

  private void OnEnable () {
    SetMeshRandomFloat ();
  }

  public void Initialize (PixCoord gridCoord, float gridHeight) {
    GridCoord = gridCoord;
    WorldCoord = GridCoord * MapUtils.MapSetting.oceanGridDistance;
    GridHeight = gridHeight;
  }

  public void Destroy () {
    if (gameObject != null) {
      // This call resolves to UnityEngine.Object.Destroy, not to this parameterless method.
      Destroy (gameObject);
    }
  }

  private void SetMeshRandomFloat () {
    var mesh = new MaterialPropertyBlock ();
    var randomFloat = Random.Range (0.0f, 1.0f);
    mesh.SetFloat (RandomFloat, randomFloat);
    oceanMeshRenderer.SetPropertyBlock (mesh);
  }
}
