/*
 * Sets a renderer's sorting layer and derives its draw order from world y, so objects lower on
 * screen draw in front. Static objects compute the order once in Awake; the others recompute it
 * every LateUpdate.
 */
using UnityEngine;

public class DrawSorter : MonoBehaviour
{
    public bool IsStatic = true;
    public string SortingLayerName = "Units";
    public int OrderCorrection;
    
    private Renderer _renderer;
    private Transform _transform;

    private void Awake()
    {
        _renderer = renderer;
        _transform = transform;
        _renderer.sortingLayerName = SortingLayerName;
        // The cast truncates toward zero, so y 3.7 gives -3 and y -2.5 gives 2 before
        // OrderCorrection is added.
        _renderer.sortingOrder = (int)(-_transform.position.y) + OrderCorrection;
    }

    private void LateUpdate()
    {
        if (IsStatic) return;
        _renderer.sortingOrder = (int)(-_transform.position.y) + OrderCorrection;
    }
}
