/*
 * Drives the camera from the mouse. A left press not over UI or a tower starts a drag and feeds
 * the double-tap detector, and the scroll wheel zooms around the point under the cursor. Each
 * frame ends by reading the pivot again and calling Alignment.
 */
using System.Xml.Serialization;
using UnityEngine;

public class ZoomForCamera_Mouse : ZoomForCamera
{   
    private bool isDragging = false;

    protected override void Start()
    {
        base.Start();

        prevFramePivot = GetPivot();
    }
    
    Vector3 GetPivot() 
    {
        Vector3 pos = Vector3.zero;

        Ray ray = camera.ScreenPointToRay(Input.mousePosition);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            pos = hit.point;
        }

        pos.z = 0;

        return pos;
    }

    protected override void Update()
    {
        base.Update();

        if (!Active)
            return;
        

        if (Input.GetMouseButtonDown(0) && !IsOverUI(Input.mousePosition) && !IsOverTower(Input.mousePosition))
        {
            if (firstTapTimer < 0)
            {
                // Any positive start lets the base Update advance the timer.
                firstTapTimer = 0.01f;
                firstTapPosition = Input.mousePosition;
                firstTapPosition.z = 0;
            }
            else if (firstTapTimer < doubleTapTimeThresholt)
            {
                Vector3 pos = Input.mousePosition;
                pos.z = 0;
                // Tap positions are in pixels, as in the touch version, which shares the threshold of
                // 50.
                if ((pos - firstTapPosition).magnitude < doubleTapDistanceThresholt)
                {
                    // The threshold is halfway between the smallest and starting sizes. With 10
                    // and maxZoomCoef 2 it is 7.5, so a double tap above it zooms in and one at or
                    // below zooms out.
                    float thresholt = initOrthoSize * (1f + 1f / maxZoomCoef) * 0.5f;
                    if (camera.orthographicSize > thresholt)
                    {
                        Maximize();
                    }
                    else
                    {
                        Minimize();
                    }
                }              

                firstTapTimer = -1;
            }

            isDragging = true;
            prevFramePivot = GetPivot();
        }
        if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }
        
        if (Input.GetAxis("Mouse ScrollWheel") > 0) // forward
        {
            Vector3 pivot = GetPivot();

            // Forward scroll divides the size by 1.1 and back scroll divides it by 0.9.
            Zoom(pivot, 1.1f);
        }
        if (Input.GetAxis("Mouse ScrollWheel") < 0) // back
        {
            Vector3 pivot = GetPivot();

            Zoom(pivot, 0.9f);
        }

         
        if (isDragging)
        {
            Vector3 drag = GetPivot() - prevFramePivot;
            Drag(drag);
        }

        // Reading the pivot again after the drag makes the next frame measure only new mouse
        // movement.
        prevFramePivot = GetPivot();
        Alignment();
    }

    public override void ResetCurrent()
    {
        base.ResetCurrent();
        isDragging = false;
    }
}
