/*
 * Places a UI object each LateUpdate. A target transform's position plus offset is used directly;
 * otherwise a map position is projected through the main camera into UI camera space.
 */
using UnityEngine;

public class ZoomUIAdapter : MonoBehaviour {

    [HideInInspector]
    public Transform targetTransform;
    [HideInInspector]
    private Vector3 _mapPosition = Vector3.zero;
    [HideInInspector]
    public Vector3 offset = Vector3.zero;

    public Vector3 mapPosition
    {
        get { return _mapPosition; }
        set
        {
            _mapPosition = value;
            ComputePosition();
        }
    }

	void Start () 
	{
    }

    public void ComputePosition()
    {
        Vector3 screenCoord = Vector3.zero;
        // A zero map position counts as unset, so the world origin can't be followed.
        if (targetTransform != null)
        {
            SetPosition(targetTransform.position + offset);
        }
        else if (mapPosition != Vector3.zero)
        {
            screenCoord = Camera.main.WorldToScreenPoint(mapPosition);
            Vector3 pos = GameService.instance.screenUIController.uiCamera.ScreenToWorldPoint(screenCoord);
            SetPosition(pos);
        }
    }

    void LateUpdate()
    {
        ComputePosition();
    }

    public void SetPosition(Vector3 newPos)
    {
        // A NewTooltip component receives the point itself; otherwise only x and y change and z is
        // kept.
        NewTooltip newTooltip = GetComponent<NewTooltip>();
        if (newTooltip != null)
            newTooltip.SetAttentionPoint(newPos);
        else
        {
            Vector3 pos = transform.position;
            pos.x = newPos.x;
            pos.y = newPos.y;
            transform.position = pos;
        }
    }
}
