using System;
using UnityEngine;

/// <summary>
/// Makes its object a target of MouseDispatcher, which passes on the pointer's down, up, click and
/// holding as events with the world point.
/// </summary>
public class MouseEventReceiver : MonoBehaviour
{
    public event Action<Vector3> onDown;
    public event Action<Vector3> onUp;
    public event Action<Vector3> onClick;
    public event Action<Vector3> onHoldingBegin;
    public event Action<Vector3> onHolding;
    public event Action<Vector3> onHoldingUp;

    public void MouseDownReceive(Vector3 position) { if (onDown != null) onDown(position); }
    public void MouseUpReceive(Vector3 position) { if (onUp != null) onUp(position); }
    public void ClickReceive(Vector3 position) { if (onClick != null) onClick(position); }
    public void HoldingBeginReceive(Vector3 position) { if (onHoldingBegin != null) onHoldingBegin(position); }
    public void HoldingReceive(Vector3 position) { if (onHolding != null) onHolding(position); }
    public void HoldingUpReceive(Vector3 position) { if (onHoldingUp != null) onHoldingUp(position); }
}
