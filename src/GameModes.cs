/// <summary>
/// The state of the game: playing, paused, or paused by an open window.
/// </summary>
public enum GameModes
{
    Play,
    Pause,
    WindowPause
}
