// Stand-in for the 2D Toolkit (tk2d) button of the Unity 4 era, written for this project from its callers; not tk2d's code.
// Each frame the button reads the pointer (UnityEngine.Input). A press whose ray from the view
// camera hits this button's collider first swaps to the down sprite and raises ButtonDownEvent.
// The release raises ButtonUpEvent; over the collider it then shows the pressed sprite, sends
// messageName to targetObject and raises ButtonPressedEvent in that frame, as tk2d does, and goes
// back to the up sprite after pressedWaitTime. A release elsewhere only cancels (the up sprite
// comes back).
using System.Collections;
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
    public delegate void ButtonHandlerDelegate(tk2dButton source);

    /// <summary>The camera that shows the button; when unset, the first enabled one that renders its layer.</summary>
    public Camera viewCamera;
    public GameObject targetObject;
    public string messageName = "";
    /// <summary>Sprite names for the sprite on this object; an empty name leaves the sprite as it is.</summary>
    public string buttonDownSprite = "", buttonUpSprite = "", buttonPressedSprite = "";
    public float pressedWaitTime = 0.3f;

    public event ButtonHandlerDelegate ButtonDownEvent;
    public event ButtonHandlerDelegate ButtonUpEvent;
    public event ButtonHandlerDelegate ButtonPressedEvent;

    bool held, pressing;

    void OnEnable() { held = pressing = false; }
    void OnDisable() { held = false; }

    void Start()
    {
        if (viewCamera == null) viewCamera = tk2dPointer.CameraFor(gameObject);
    }

    void Update()
    {
        if (viewCamera == null) viewCamera = tk2dPointer.CameraFor(gameObject);
        if (pressing) return;
        if (Input.GetMouseButtonDown(0))
        {
            held = tk2dPointer.HitsFirst(viewCamera, collider);
            if (!held) return;
            Swap(buttonDownSprite);
            if (ButtonDownEvent != null) ButtonDownEvent(this);
        }
        else if (held && Input.GetMouseButtonUp(0))
        {
            held = false;
            bool over = tk2dPointer.HitsFirst(viewCamera, collider);
            if (ButtonUpEvent != null) ButtonUpEvent(this);
            if (over) StartCoroutine(Pressed());
            else Swap(buttonUpSprite);
        }
    }

    IEnumerator Pressed()
    {
        pressing = true;
        Swap(buttonPressedSprite);
        if (targetObject != null && !string.IsNullOrEmpty(messageName)) targetObject.SendMessage(messageName);
        if (ButtonPressedEvent != null) ButtonPressedEvent(this);
        yield return new WaitForSeconds(pressedWaitTime);
        pressing = false;
        Swap(buttonUpSprite);
    }

    void Swap(string spriteName)
    {
        var sprite = GetComponent<tk2dBaseSprite>();
        if (sprite != null && !string.IsNullOrEmpty(spriteName)) sprite.SetSprite(spriteName);
    }
}

/// <summary>Hit-tests the pointer for the tk2d input parts.</summary>
internal static class tk2dPointer
{
    /// <summary>The first enabled camera (by depth) that renders the object's layer.</summary>
    internal static Camera CameraFor(GameObject go)
    {
        foreach (var cam in Camera.allCameras)
            if ((cam.cullingMask & (1 << go.layer)) != 0) return cam;
        return null;
    }

    /// <summary>Whether the pointer's ray from cam hits this collider before any other the camera sees.</summary>
    internal static bool HitsFirst(Camera cam, Collider target)
    {
        if (cam == null || target == null) return false;
        RaycastHit hit;
        var ray = cam.ScreenPointToRay(Input.mousePosition);
        return Physics.Raycast(ray, out hit, float.PositiveInfinity, cam.cullingMask & Physics.DefaultRaycastLayers) && hit.collider == target;
    }
}
