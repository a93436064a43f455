using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path drawn on a map view: its children, in order, are the points enemies walk through.
/// </summary>
public class EditablePath : MonoBehaviour
{
    public int Id;

    public List<Vector2> GetPointPositions()
    {
        var points = new List<Vector2>();
        foreach (Transform point in transform)
            points.Add(point.position);
        return points;
    }
}
