/*
 * Awake disables the mouse zoom component and enables the touch one on the same object, regardless
 * of platform; both components must be present.
 */
using UnityEngine;

public class ZoomMechanicsSwitcher : MonoBehaviour
{
    public ZoomForCamera activeZoomMechanics;

	// Use this for initialization
	void Awake () 
	{
        ZoomForCamera_Mouse mouseZoomMechanics = GetComponent<ZoomForCamera_Mouse>();
        ZoomForCamera_TouchScreen touchScreenZoomMechanics = GetComponent<ZoomForCamera_TouchScreen>();

        mouseZoomMechanics.enabled = false;
        touchScreenZoomMechanics.enabled = true;
        activeZoomMechanics = touchScreenZoomMechanics;
	}
	
	void Start () 
	{
	}
	
	void Update () 
	{
	}
}
