public enum AchievementTypes
{
    WatchCredits
}
