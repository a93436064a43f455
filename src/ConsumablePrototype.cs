using UnityEngine;

/// <summary>
/// Holds references to a count label and an icon; Start and Update do nothing.
/// </summary>
public class ConsumablePrototype : MonoBehaviour
{
    public tk2dTextMesh countTextMesh;
    public tk2dSprite icon;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
