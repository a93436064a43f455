/// <summary>
/// The texts a Dialog can show; each view lists the language key of each.
/// </summary>
public enum DialogTextTypes
{
    Quit,
    Restart,
    RestartAll,
    ContinuePrev,
    UpgradeWithGoldAndCoins,
    NoInternet
}
