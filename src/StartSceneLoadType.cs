/// <summary>
/// What MainWorkflow shows once the start scene has loaded again.
/// </summary>
public enum StartSceneLoadType
{
    Default,
    MainMenu,
    Map,
    NextLevel,
    TournWindow
}
