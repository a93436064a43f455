using System;
using UnityEngine;

/// <summary>
/// Makes its object a target of MouseDispatcher, which passes on the pointer's down, up and holding
/// as events with the world point. Clicks and the end of holding reach it too but nothing listens.
/// </summary>
public class MouseEventReceiver : MonoBehaviour
{
    public event Action<Vector3> onDown;
    public event Action<Vector3> onUp;
    public event Action<Vector3> onHoldingBegin;
    public event Action<Vector3> onHolding;

    public void MouseDownReceive(Vector3 position) { if (onDown != null) onDown(position); }
    public void MouseUpReceive(Vector3 position) { if (onUp != null) onUp(position); }
    public void ClickReceive(Vector3 position) { }
    public void HoldingBeginReceive(Vector3 position) { if (onHoldingBegin != null) onHoldingBegin(position); }
    public void HoldingReceive(Vector3 position) { if (onHolding != null) onHolding(position); }
    public void HoldingUpReceive(Vector3 position) { }
}
