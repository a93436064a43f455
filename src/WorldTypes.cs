/// <summary>
/// The worlds; the map's world pages are numbered from USA = 1. FirstBlood is the world of the old
/// level names.
/// </summary>
public enum WorldTypes
{
    USA,
    Russia,
    Europe,
    FirstBlood
}
