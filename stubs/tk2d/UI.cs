// Stand-in for the 2D Toolkit (tk2d) UI parts (scrollbar, progress bar, scrollable area), written for this project from its callers; not tk2d's code.
// Nothing is drawn: each part keeps its value. The scrollbar also follows the pointer held on its
// collider (its value is where the pointer is along the bar) and sends its scroll message.
using UnityEngine;

public class tk2dUIScrollbar : MonoBehaviour
{
    public enum Axes { XAxis, YAxis }

    [SerializeField] float _value;
    /// <summary>Length of the bar in local units, from the object's origin right (XAxis) or down (YAxis).</summary>
    public float scrollBarLength = 100f;
    public Axes scrollAxes = Axes.XAxis;
    /// <summary>Gets SendMessageOnScrollMethodName when the value changes.</summary>
    public GameObject SendMessageTarget;
    public string SendMessageOnScrollMethodName = "";

    Camera cam;
    bool dragging;

    public float Value
    {
        get { return _value; }
        set
        {
            value = Mathf.Clamp01(value);
            if (value == _value) return;
            _value = value;
            if (SendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnScrollMethodName))
                SendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this, SendMessageOptions.RequireReceiver);
        }
    }

    void OnDisable() { dragging = false; }

    void Update()
    {
        if (cam == null) cam = tk2dPointer.CameraFor(gameObject);
        if (Input.GetMouseButtonDown(0)) dragging = tk2dPointer.HitsFirst(cam, collider);
        else if (!Input.GetMouseButton(0)) dragging = false;
        if (!dragging || scrollBarLength <= 0f) return;
        var local = transform.InverseTransformPoint(cam.ScreenToWorldPoint(Input.mousePosition));
        Value = (scrollAxes == Axes.XAxis ? local.x : -local.y) / scrollBarLength;
    }
}

public class tk2dUIProgressBar : MonoBehaviour
{
    [SerializeField] float _value;
    /// <summary>Clipped to the value, from the left.</summary>
    public tk2dClippedSprite clippedSpriteBar;

    public float Value
    {
        get { return _value; }
        set
        {
            _value = Mathf.Clamp01(value);
            if (clippedSpriteBar != null) clippedSpriteBar.ClipRect = new Rect(0f, 0f, _value, 1f);
        }
    }
}

public class tk2dUIScrollableArea : MonoBehaviour
{
    public enum Axes { XAxis, YAxis }

    /// <summary>The object whose renderers are the scrolled content.</summary>
    public GameObject contentContainer;
    public Axes scrollAxes = Axes.YAxis;
    [SerializeField] float _contentLength;

    public float ContentLength { get { return _contentLength; } set { _contentLength = Mathf.Max(0f, value); } }

    /// <summary>The extent, along the scroll axis in this area's units, of the content's active renderers.</summary>
    public float MeasureContentLength()
    {
        var root = contentContainer != null ? contentContainer : gameObject;
        int axis = scrollAxes == Axes.XAxis ? 0 : 1;
        bool any = false;
        float min = 0f, max = 0f;
        foreach (var r in root.GetComponentsInChildren<Renderer>())
        {
            if (!r.enabled) continue;
            var b = r.bounds;
            min = any ? Mathf.Min(min, b.min[axis]) : b.min[axis];
            max = any ? Mathf.Max(max, b.max[axis]) : b.max[axis];
            any = true;
        }
        float s = Mathf.Abs(transform.lossyScale[axis]);
        return any ? (max - min) / (s > 0f ? s : 1f) : 0f;
    }
}
