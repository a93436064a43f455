/*
 * Drives the camera from touches with a small state machine. Two or more fingers pan by the
 * movement of their midpoint and pinch-zoom by the change in their spacing. One finger pans and
 * may register a tap, and no fingers resets the state. Each change of state only resets the pivot
 * baseline, so a new gesture does not cause a jump, and Alignment runs every frame.
 */
using UnityEngine;

public class ZoomForCamera_TouchScreen : ZoomForCamera
{
    private enum TouchesState { Undefined, NoTouches, SingleTouch, MultipleTouch }
    private TouchesState touchesState = TouchesState.Undefined;
    
    private Vector3 GetActualPivot()
    {
        Vector2 touchPos = Vector2.zero;
        // Only the first two touches are averaged; with none, the screen origin is used.
        int NPoints = Mathf.Min(Input.touchCount, 2);
        for (int i = 0; i < NPoints; i++)
        {
            touchPos += Input.GetTouch(i).position;
        }
        if (NPoints > 0)
            touchPos /= (float)NPoints;

        Vector3 pivot = GetWorldCoordinates(touchPos);

        return pivot;
    }

    protected override void Update()
    {
        base.Update();

        if (!Active)
            return;

        if (Input.touchCount >= 2)
        {
            if (touchesState != TouchesState.MultipleTouch)
            {
                    prevFramePivot = GetActualPivot();

            }
            else
            {
                Vector3 drag = GetActualPivot() - prevFramePivot;
                Drag(drag);
                prevFramePivot = GetActualPivot();

                Vector2 lastFramePos = Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition - (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition);
                Vector2 curFramePos = Input.GetTouch(1).position - Input.GetTouch(0).position;

                // Example: fingers 100 pixels apart last frame and 120 now give a coef of 1.2,
                // zooming in.
                float vectorCoef = curFramePos.magnitude / lastFramePos.magnitude;

                Vector3 pivot = GetActualPivot();
                Zoom(pivot, vectorCoef);

            }

            touchesState = TouchesState.MultipleTouch;
        }
        else if (Input.touchCount == 1)
        {
            if (touchesState != TouchesState.SingleTouch)
            {
                prevFramePivot = GetActualPivot();
                // A tap counts only when one finger goes down after no touches and not over UI or
                // a tower. Lifting one finger of a pinch, the first touch in the Undefined state,
                // or a touch over UI cancels the tap timer instead.
                if (touchesState == TouchesState.NoTouches && !IsOverUI(Input.GetTouch(0).position) && !IsOverTower(Input.GetTouch(0).position))
                {
                    if (firstTapTimer < 0)
                    {
                        firstTapTimer = 0.01f;
                        firstTapPosition = Input.GetTouch(0).position;
                        firstTapPosition.z = 0;
                    }
                    else if (firstTapTimer < doubleTapTimeThresholt)
                    {
                        Vector3 pos = Input.GetTouch(0).position;
                        pos.z = 0;
                        if ((pos - firstTapPosition).magnitude < doubleTapDistanceThresholt)
                        {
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
                }
                else
                    firstTapTimer = -1;
            }
            else
            {
                // Pans by how far the world point under the finger moved since last frame.
                Vector3 drag = GetActualPivot() - prevFramePivot;
                Drag(drag);
                prevFramePivot = GetActualPivot();
            }

            touchesState = TouchesState.SingleTouch;
        }
        else
        {
            touchesState = TouchesState.NoTouches;
        }

        Alignment();
    }

    public override void ResetCurrent()
    {
        base.ResetCurrent();
        // NoTouches lets the next single touch count as a tap.
        touchesState = TouchesState.NoTouches;
    }
}
