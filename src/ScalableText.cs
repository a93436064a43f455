using UnityEngine;

/// <summary>
/// Shrinks its text mesh so the text fits maxWidth.
/// </summary>
public class ScalableText : MonoBehaviour
{
    public float maxWidth = 100f;

    public void Rescale()
    {
        var mesh = GetComponent<tk2dTextMesh>();
        if (mesh == null)
            return;
        float width = mesh.GetEstimatedMeshBoundsForString(mesh.text).size.x;
        float k = width > maxWidth ? maxWidth / width : 1f;
        mesh.scale = new Vector3(k, k, 1f);
    }
}
