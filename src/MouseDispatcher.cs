/*
 * Turns raw mouse and touch input into press, release, click and hold events for the receiver
 * under the pointer, and into a pinch scale when two touches are down. One instance lives in the
 * static field. Each LateUpdate asks CamerasManager for the MouseEventReceiver and world position
 * under the cursor, calls that receiver's methods and raises the matching public events with pixel
 * coordinates. Once a hold begins, the receiver is pinned, so the drag keeps reaching it until
 * release or ChangeHoldingReceiver. The left and right button slots double as the first two
 * touches for pinch scaling.
 */
using System;
using UnityEngine;

internal class MouseDispatcher : BaseBehaviour
{
    #region [Константы]
    /// <summary>
    /// Only buttons 0 and 1 are tracked, and every per-button array has this length.
    /// </summary>
    private const int MouseButtonsCount = 2;
	private const float MaxScale = 1;
    private const float MinScale = 0.8f;
    /// <summary>
    /// A press released within 0.3 seconds counts as a click, provided it also passes the
    /// horizontal movement check.
    /// </summary>
    private const float OneClickInDcMaxLong = 0.3f;
    #endregion

    private float _curScale = 1;

	public MouseEvent onMouseClick;
	public MouseEvent onMouseDown;
    public MouseEvent onMouseHolding;
    public MouseEvent onMouseHoldingBegin;
    public MouseEvent onMouseHoldingUp;
	public MouseEvent onMouseUp;
    public ScalingEvent onScaling;

    public static MouseDispatcher instance;
	/// <summary>
	/// _oneClicking marks the buttons this component sees as down and _oneClickingFrom holds their
	/// press times. _position holds the pointer position from the previous frame, or the touch
	/// positions during a pinch.
	/// </summary>
	private readonly bool[] _oneClicking = new bool[MouseButtonsCount];
	private readonly float[] _oneClickingFrom = new float[MouseButtonsCount];
	private readonly Vector3[] _position = new Vector3[MouseButtonsCount];
	

    private MouseEventReceiver _holdingMouseEventReceiver;
    private bool waitForInputRelease;
    private bool _multiTouch;

    public bool[] Holding { get; protected set; }

    public delegate void MouseEvent(int Button, Vector3 position, MouseEventReceiver rec);

    /// <summary>
    /// While waiting, no receiver is looked up, so input reaches only a pinned holding receiver
    /// until some tracked button is released.
    /// </summary>
    public void StartWaitForInputRelease()
    {
        waitForInputRelease = true;
    }

    public delegate void ScalingEvent(float oldScale, float curScale);

    void Awake()
    {
        // Later copies destroy their own game object, so the first instance stays the only one.
        if(instance == null)
        {
            Holding = new bool[MouseButtonsCount];
            instance = this;
        }
        else
            Destroy(gameObject);
    }

    void LateUpdate()
    {
        var positionInPixels = Input.mousePosition;
	    var positionInUnit = Vector3.zero;
        var cams = CamerasManager.instance;
		if (cams == null)
			return;
		// Receiver lookup is skipped while waiting for release, but the pixel position is still
		// read from Input.mousePosition.
		var rec = waitForInputRelease ? 
			null : 
			cams.GetMouseEventReceiver(positionInPixels, out positionInUnit);

        if(waitForInputRelease)
        {
            for (var i = 0; i < _oneClicking.Length ; ++i )
            {
                if (Input.GetMouseButtonUp(i))
                {
                    waitForInputRelease = false;
                    break;
                }
            }
        }

        // A pinned holding receiver replaces the one under the pointer, so a drag keeps going to
        // the object it started on.
        if (_holdingMouseEventReceiver != null)
            rec = _holdingMouseEventReceiver;

	    if (rec == null)
		    return;

        if (_oneClicking == null)
            return;
        // When both slots are down, multi-touch starts once: holds are cancelled and the first two
        // touch positions become the starting points for the pinch distance.
        if (_oneClicking[(int)MouseButton.Left] && _oneClicking[(int)MouseButton.Right] && _multiTouch == false)
        {
            _multiTouch = true;
            if (Holding != null)
            {
                Holding[(int) MouseButton.Left] = false;
                Holding[(int) MouseButton.Right] = false;
            }
            for (var i = 0; i < _oneClicking.Length && i < Input.touchCount; i++)
            {
                _position[i] = Input.GetTouch(i).position;
            }
        }
        // While pinching, ProcessMultiTouch handles the frame and the per-button events are
        // skipped. When it reports that the pinch has ended, normal handling continues in the same
        // frame.
        if (_multiTouch && ProcessMultiTouch())
            return;
        for (var i = 0; i < _oneClicking.Length; i++)
        {
            // A button that is held but not yet tracked, for example after multi-touch ends, is
            // treated as a fresh press.
            if (Input.GetMouseButtonDown(i) || (Input.GetMouseButton(i) && !_oneClicking[i]))
            {
                _oneClicking[i] = true;
                _oneClickingFrom[i] = Time.time;
                // If this press leaves both slots down, processing stops, so the next frame enters
                // multi-touch instead of raising press events.
                if (_oneClicking[(int)MouseButton.Left] && _oneClicking[(int)MouseButton.Right])
                {
                    return;
                }
                if (Holding != null)
                    Holding[i] = false;
                if (onMouseDown != null)
                    onMouseDown(i, positionInPixels, rec);
                rec.MouseDownReceive(positionInUnit);
            }

            if (!_oneClicking[i])
                continue;
            if (Input.GetMouseButtonUp(i))
            {
                _oneClicking[i] = false;
                rec.MouseUpReceive(positionInUnit);
                if (onMouseUp != null)
                    onMouseUp(i, positionInPixels, rec);
                _holdingMouseEventReceiver = null;
                // A click needs a release within 0.3 seconds and a horizontal change of less than
                // 5 pixels from the x stored on the previous frame. For example, pressing at 1.0 s
                // and releasing at 1.2 s while x goes from 400 to 403 is a click.
                if (Time.time - _oneClickingFrom[i] <= OneClickInDcMaxLong && Math.Abs(positionInPixels.x - _position[i].x) < 5)
                {
                    rec.ClickReceive(positionInUnit);
                    if (onMouseClick != null)
                        onMouseClick(i, positionInPixels, rec);
                }
                else
                {
                    // Otherwise any hold that began now ends, and HoldingUp is raised only if x
                    // moved since the previous frame.
                    if (Holding != null && Holding[i])
                    {
                        Holding[i] = false;
                        if (_position[i].x != positionInPixels.x)
                        {
                            rec.HoldingUpReceive(positionInUnit);
                            if (onMouseHoldingUp != null)
                                onMouseHoldingUp(i, positionInPixels, rec);
                        }
                    }
                }
            }
            else
            {
                // The press frame itself reaches this branch, because Holding was cleared on
                // press. HoldingBegin therefore fires in the same frame as MouseDown, and
                // HoldingReceive fires on every frame the button stays down, including that one.
                if (Holding != null && !Holding[i])
                {
                    Holding[i] = true;
                    rec.HoldingBeginReceive(positionInUnit);
                    if (onMouseHoldingBegin != null)
                        onMouseHoldingBegin(i, positionInPixels, rec);
                    _holdingMouseEventReceiver = rec;
                }
                rec.HoldingReceive(positionInUnit);
                if (onMouseHolding != null)
                    onMouseHolding(i, positionInPixels, rec);
            }
            // Stored for the next frame's click and hold-up comparisons.
            _position[i] = positionInPixels;
        } 
    }


    bool ProcessMultiTouch()
    {
        if (Input.GetMouseButtonUp((int)MouseButton.Left))
            _oneClicking[(int)MouseButton.Left] = false;
        if (Input.GetMouseButtonUp((int) MouseButton.Right))
            _oneClicking[(int) MouseButton.Right] = false;

        // Releasing either finger ends multi-touch and returns false, so the caller processes
        // button events this frame.
        if (!_oneClicking[(int) MouseButton.Left] || !_oneClicking[(int) MouseButton.Right]) _multiTouch = false;
        if (!_oneClicking[(int) MouseButton.Left] || !_oneClicking[(int) MouseButton.Right]) return false;
        
        // This is the distance between the positions stored on the previous frame; below it is
        // compared with the distance after the current touches are read.
        float x = _position[(int)MouseButton.Left].x - _position[(int)MouseButton.Right].x;
        float y = _position[(int) MouseButton.Left].y - _position[(int) MouseButton.Right].y;
        float dist = (float)Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));

        for (var i = 0; i < _oneClicking.Length && i < Input.touchCount; i++)
        {
            _position[i] = Input.GetTouch(i).position;
        }
        
        x = _position[(int)MouseButton.Left].x - _position[(int)MouseButton.Right].x;
        y = _position[(int) MouseButton.Left].y - _position[(int) MouseButton.Right].y;
        var newDist = (float)Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));

        var oldScale = _curScale;
        // Scale changes by the ratio of finger distances, then clamps to 0.8..1: 1.0 with distance
        // 200 going to 100 gives 0.5, clamped to 0.8. A previous distance of zero gives no ratio,
        // so the scale stays.
        if (dist > 0)
            _curScale = _curScale * newDist / dist;
        if (_curScale > MaxScale)
            _curScale = MaxScale;
        else if (_curScale < MinScale)
            _curScale = MinScale;

        if (onScaling != null)
            onScaling(oldScale, _curScale);

        return true;
    }

    /// <summary>
    /// Redirects an ongoing hold to another receiver. Passing null unpins it, so the receiver under
    /// the pointer is used again.
    /// </summary>
    public void ChangeHoldingReceiver(MouseEventReceiver newReceiver)
    {
        _holdingMouseEventReceiver = newReceiver;
    }
}
