/// <summary>
/// The old level names; XML/Missions/oldMissionFormatToNew gives each its mission name.
/// </summary>
public enum LevelTypes
{
    Mission01,
    Mission02,
    Mission03,
    Mission04,
    Mission05,
    Mission06,
    Mission07,
    Mission08,
    Mission09,
    Mission10,
    Mission11
}
