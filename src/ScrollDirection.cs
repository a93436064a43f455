/// <summary>
/// The two scroll axes a view can use: horizontal or vertical.
/// </summary>
public enum ScrollDirection
{
    Horizontal,
    Vertical
}
