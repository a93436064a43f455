using System;
using System.Runtime.Serialization;

/// <summary>
/// The game's clock for daily things, in seconds since 1970 plus the cheat correction: counts the
/// days in a row the game is played.
/// </summary>
[DataContract]
public class EveryDayManager
{
    [DataMember] public int PlayDaysInARow;
    [DataMember] public int LastSavedTime;
    [DataMember] public int CheatCorrection;

    public int Now
    {
        get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + CheatCorrection; }
    }

    /// <summary>
    /// Counts today: the next day in a row adds one, a gap starts again from one.
    /// </summary>
    public void CheckPlayTime()
    {
        int days = LastSavedTime == 0 ? -1 : DaysFromTime(LastSavedTime);
        if (days == 1)
            PlayDaysInARow++;
        else if (days != 0)
            PlayDaysInARow = 1;
        LastSavedTime = Now;
    }

    /// <summary>
    /// The calendar days from the time to now.
    /// </summary>
    public int DaysFromTime(int time)
    {
        return (LocalDate(Now) - LocalDate(time)).Days;
    }

    public float GetCheatHoursCorrection()
    {
        return CheatCorrection / 3600f;
    }

    private static DateTime LocalDate(int seconds)
    {
        return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.Date;
    }
}
