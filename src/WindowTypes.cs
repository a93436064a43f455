/// <summary>
/// The windows WindowManager opens; each has its view in Resources/windows, named after its type.
/// </summary>
public enum WindowTypes
{
    Dialog,
    OneButtonDialog,
    Options,
    PauseMenu,
    Bank,
    BankMap,
    MagicShop,
    UpgradesShop,
    DailyPresents,
    VictoryWindow,
    FlagGameover,
    GameOverWindow,
    RateMe,
    LikeDialogWindow,
    NewPossibilities,
    Credits,
    GetFreeStars,
    FakeBanner,
    Cheats,
    Achievements,
    TowerMenu,
    TowerTargetPlaceMenu,
    SpecialOffer,
    RemoteAction,
    GetAchievementWindow
}
