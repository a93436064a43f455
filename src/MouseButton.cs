/// <summary>
/// Pointer buttons with explicit values: left is 0, right is 1.
/// </summary>
public enum MouseButton
{
    Left = 0,
    Right = 1
}
