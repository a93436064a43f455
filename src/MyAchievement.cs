using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// An achievement: its goal (KeyValue), the player's progress towards it and its reward. The goal
/// and reward come from the "achievements" view; progress and the claimed reward are kept in the
/// profile.
/// </summary>
public class MyAchievement : MonoBehaviour
{
    public enum RewardType
    {
        Coins,
        Stars
    }

    public AchievementTypes Type;
    public string PlatformId;
    public RewardType TypeOfReward;
    public int RewardAmount;
    public int KeyValue;
    public object State;

    /// <summary>
    /// The language keys are "ach_" + Type and "ach_" + Type + "_desc".
    /// </summary>
    public string Title
    {
        get { return LanguageDispatcher.instance.GetString("ach_" + Type); }
    }

    public string Description
    {
        get { return LanguageDispatcher.instance.GetString("ach_" + Type + "_desc"); }
    }

    static AchievementsData Data
    {
        get { return ProfileService.instance.achievements; }
    }

    /// <summary>
    /// Reaching the goal announces the achievement once (AchievementDone).
    /// </summary>
    public int CurrentValue
    {
        get
        {
            int value;
            return Data.values.TryGetValue(Type, out value) ? value : 0;
        }
        set
        {
            bool wasCompleted = Completed;
            Data.values[Type] = value;
            if (!wasCompleted && Completed)
                CommonEvents.AchievementDone(Type);
        }
    }

    public bool RewardGotten
    {
        get { return Data.rewarded.Contains(Type); }
        set
        {
            Data.rewarded.Remove(Type);
            if (value)
                Data.rewarded.Add(Type);
        }
    }

    public bool Completed
    {
        get { return CurrentValue >= KeyValue; }
        set { if (value && !Completed) CurrentValue = KeyValue; }
    }

    public bool CanGetReward
    {
        get { return Completed && !RewardGotten; }
    }

    /// <summary>
    /// Credits the reward of a completed achievement, once.
    /// </summary>
    public void GetReward()
    {
        if (!CanGetReward)
            return;
        RewardGotten = true;
        Utils.GetReward(TypeOfReward, RewardAmount);
    }
}

/// <summary>
/// The achievements' progress and the rewards claimed, saved with the profile.
/// </summary>
[DataContract]
public class AchievementsData
{
    [DataMember] public Dictionary<AchievementTypes, int> values = new Dictionary<AchievementTypes, int>();
    [DataMember] public List<AchievementTypes> rewarded = new List<AchievementTypes>();
}
