using UnityEngine;

/// <summary>
/// Tints a land's mesh by its cell id.
/// </summary>
public class ChangeColor : MonoBehaviour
{
    private static readonly int CellId = Shader.PropertyToID("_CellId");
    public MeshRenderer landMeshRenderer;

    public void UpdateColor(int cellId)
    {
        var block = new MaterialPropertyBlock();
        block.SetFloat(CellId, cellId);
        landMeshRenderer.SetPropertyBlock(block);
    }
}
