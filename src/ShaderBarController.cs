using UnityEngine;

/// <summary>
/// A bar drawn by a shader: its value, 0 to 1, goes to the material.
/// </summary>
public class ShaderBarController : MonoBehaviour
{
    private float value;

    public float Value
    {
        get { return value; }
        set
        {
            this.value = Mathf.Clamp01(value);
            if (renderer != null)
                renderer.material.SetFloat("_Value", this.value);
        }
    }
}
