using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Knows the scene's cameras and finds the MouseEventReceiver under a screen point: the camera drawn
/// last is asked first, and the nearest collider it draws decides; one without a receiver (a
/// button) keeps the pointer from what lies below.
/// </summary>
public class CamerasManager : MonoBehaviour
{
    public static CamerasManager instance;

    private readonly List<Camera> cameras = new List<Camera>();

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void AddCamera(Camera cam)
    {
        if (!cameras.Contains(cam))
            cameras.Add(cam);
    }

    public void DeleteCamera(Camera cam)
    {
        cameras.Remove(cam);
    }

    public MouseEventReceiver GetMouseEventReceiver(Vector3 screenPoint, out Vector3 worldPoint)
    {
        worldPoint = Vector3.zero;
        foreach (var cam in cameras.Where(c => c != null && c.enabled && c.gameObject.activeInHierarchy).OrderByDescending(c => c.depth))
        {
            RaycastHit hit;
            if (!Physics.Raycast(cam.ScreenPointToRay(screenPoint), out hit, float.PositiveInfinity, cam.cullingMask))
                continue;
            var receiver = hit.collider.GetComponent<MouseEventReceiver>();
            worldPoint = hit.point;
            return receiver != null && receiver.enabled ? receiver : null;
        }
        return null;
    }
}
