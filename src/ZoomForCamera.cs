/*
 * Base for the map camera's pan and zoom. Awake records the starting orthographic size and the
 * rectangle the camera then sees, and Alignment keeps later zoom and position inside those limits.
 * Subclasses feed input into Zoom and Drag and call Alignment each frame. Update here drives the
 * double-tap timer and the smooth auto zoom started by Maximize or Minimize, and prevFramePivot is
 * shared with subclasses as the world point a drag is measured from.
 */
using System.Xml.Serialization;
using UnityEngine;

public class ZoomForCamera : MonoBehaviour
{
    private new Camera camera;
    private float top, bottom, left, right;
    protected float initOrthoSize;
    public float maxZoomCoef = 2f;

    public float GetInitOrthoSize()
    {
        return initOrthoSize;
    }

    public float GetZoomCoef()
    {
        // Equals 1 at the starting size and rises to maxZoomCoef when fully zoomed in.
        return initOrthoSize / camera.orthographicSize;
    }

    private bool active = true;
    public bool Active
    {
        get { return active; }
        set 
        {
            // ResetCurrent runs before the new value is stored, and only when the value actually
            // changes.
            if (value != active)
            {
                ResetCurrent();
            }
            active = value; 
        }
    }

    protected virtual void Awake()
    {
        camera = GetComponent<Camera>();
        initOrthoSize = camera.orthographicSize;
        top = transform.position.y + initOrthoSize;
        bottom = transform.position.y - initOrthoSize;
        right = transform.position.x + initOrthoSize * camera.aspect;
        left = transform.position.x - initOrthoSize * camera.aspect;        
    }

    protected virtual void Start()
    {
        
    }

    public void Alignment()
    {
        Vector3 position = transform.position;

        // Example: with a starting size of 10 and maxZoomCoef 2, the size is clamped to the range
        // 5 to 10.
        if (camera.orthographicSize < initOrthoSize / maxZoomCoef)
            camera.orthographicSize = initOrthoSize / maxZoomCoef;
        if (camera.orthographicSize > initOrthoSize)
            camera.orthographicSize = initOrthoSize;

        float height = camera.orthographicSize;
        float width = height * camera.aspect;

        if (position.x - width < left)
            position.x = left + width;
        if (position.x + width > right)
            position.x = right - width;
        if (position.y + height > top)
            position.y = top - height;
        if (position.y - height < bottom)
            position.y = bottom + height;

        // Any correction to the position is added to prevFramePivot too, so the next drag delta is
        // not thrown off by the clamp.
        prevFramePivot = prevFramePivot + position - transform.position;

        transform.position = position;
    }

    public void Zoom(Vector3 pivot, float coef)
    {
        // A coef above 1 zooms in. With coef 2 the size halves and the camera's offset from the
        // pivot halves, so the pivot stays at the same spot on screen; z is kept.
        float sizeCoef = 1f / coef;
        camera.orthographicSize *= sizeCoef;

        Vector3 cameraDir = transform.position - pivot;
        Vector3 newPos = cameraDir * sizeCoef;
        float zPos = transform.position.z;
        transform.position = pivot + newPos;
        Vector3 currentTransformPos = transform.position;
        currentTransformPos.z = zPos;
        transform.position = currentTransformPos;
    }

    protected void Drag(Vector3 drag)
    {
        drag.z = 0;
        // The delta is subtracted, so the world moves with the pointer.
        transform.position -= drag;
    }

    public Vector3 GetWorldCoordinates(Vector2 pixelCoordinate)
    {
        Vector3 pos = Vector3.zero;

        Ray ray = camera.ScreenPointToRay(pixelCoordinate);

        RaycastHit hit;
        // Without a physics hit the result is the world origin; z is always zeroed.
        if (Physics.Raycast(ray, out hit))
        {
            pos = hit.point;
        }

        pos.z = 0;

        return pos;
    }

    public bool IsOverUI(Vector2 pixelCoordinate)
    {
        bool isOverSomething = false;

        //raycast
        Ray ray = GameService.instance.screenUIController.uiCamera.ScreenPointToRay(pixelCoordinate);
        RaycastHit hit;
        isOverSomething = Physics.Raycast(ray, out hit);

        // A hit on an object tagged TutorialFade does not count as UI.
        if (isOverSomething && hit.collider.gameObject.tag == "TutorialFade")
            isOverSomething = false;

        return isOverSomething;
    }

    public bool IsOverTower(Vector2 pixelCoordinate)
    {
        bool isOverSomething = false;

        //raycast
        Ray ray = Camera.main.ScreenPointToRay(pixelCoordinate);
        RaycastHit[] hits;
        hits = Physics.RaycastAll(ray);
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider.gameObject.tag == "Tower")
            {
                isOverSomething = true;
                break;
            }
            
        }

        return isOverSomething;
    }


    /// <summary>
    /// Maximize zooms in to the smallest size and Minimize zooms out to the starting size; both
    /// start from the current size and zoom around the point under the mouse.
    /// </summary>
    public void Maximize()
    {
        autoZoomState = AutoZoomState.Maximizing;
        autoZoomOrthosize = camera.orthographicSize;
        autoZoomPivot = GetWorldCoordinates(Input.mousePosition);
    }

    public void Maximize(Vector3 _autoZoomPivot)
    {
        autoZoomState = AutoZoomState.Maximizing;
        autoZoomOrthosize = camera.orthographicSize;
        autoZoomPivot = _autoZoomPivot;
    }
    
    

    public void Minimize()
    {
        autoZoomState = AutoZoomState.Minimizing;
        autoZoomOrthosize = camera.orthographicSize;
        autoZoomPivot = GetWorldCoordinates(Input.mousePosition);
    }
    
    protected Vector3 prevFramePivot = Vector3.zero;
    private Vector3 autoZoomPivot = Vector3.zero;
    public float smoothTime = 0.5f;
    protected float firstTapTimer = -1f;
    protected Vector3 firstTapPosition = Vector3.zero;
    public float doubleTapTimeThresholt = 0.6f;
    public float doubleTapDistanceThresholt = 50f;
    private enum AutoZoomState { Idle, Maximizing, Minimizing }
    private AutoZoomState autoZoomState = AutoZoomState.Idle;

    private float autoZoomOrthosize;
    private float currentAutoZoomVelocity = 0.0F;

    protected void AutoZooming()
    {
        if (autoZoomState != AutoZoomState.Idle)
        {
            float targetOrthosize = 0;
            if (autoZoomState == AutoZoomState.Maximizing)
                targetOrthosize = initOrthoSize / maxZoomCoef;
            else if (autoZoomState == AutoZoomState.Minimizing)
                targetOrthosize = initOrthoSize;

            // SmoothDamp moves the tracked size toward the target each frame. The ratio of old to
            // new size is passed to Zoom as coef, so the camera is scaled by that same step.
            float newOrthosize = Mathf.SmoothDamp
            (
                autoZoomOrthosize,
                targetOrthosize,
                ref currentAutoZoomVelocity,
                smoothTime
            );
            float zoomCoef = autoZoomOrthosize / newOrthosize;
            autoZoomOrthosize = newOrthosize;

            Zoom(autoZoomPivot, zoomCoef);
            Alignment();
        }
    }

    protected virtual void Update()
    {
        AutoZooming();

        // The tap timer is negative when idle; a positive value grows by frame time and resets to
        // -1 once it passes the double-tap window.
        if (firstTapTimer > 0)
        {
            firstTapTimer += Time.deltaTime;
            if (firstTapTimer > doubleTapTimeThresholt)
                firstTapTimer = -1;
        }
    }
    
    public virtual void ResetCurrent()
    {
        
    }
}
