using UnityEngine;

/// <summary>
/// An enemy's path through its points, walked by distance along it.
/// </summary>
public class BSpline
{
    public Vector3[] pts;
    private readonly float[] lengths;
    private readonly float totalLength;

    public BSpline(Vector2[] points)
    {
        pts = new Vector3[points.Length];
        lengths = new float[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            pts[i] = points[i];
            if (i > 0)
                totalLength += Vector3.Distance(pts[i - 1], pts[i]);
            lengths[i] = totalLength;
        }
    }

    /// <summary>
    /// The point that lies distance along the path; end is true once the path is walked out.
    /// </summary>
    public Vector3 GetPointByDistance(float distance, out bool end)
    {
        end = distance >= totalLength;
        if (end)
            return pts[pts.Length - 1];
        if (distance <= 0f)
            return pts[0];
        int i = 1;
        while (lengths[i] < distance)
            i++;
        float segment = lengths[i] - lengths[i - 1];
        return Vector3.Lerp(pts[i - 1], pts[i], segment > 0f ? (distance - lengths[i - 1]) / segment : 1f);
    }

    public float RemainingDistance(float distance)
    {
        return Mathf.Max(totalLength - distance, 0f);
    }
}
