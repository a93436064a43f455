using UnityEngine;

/// <summary>
/// An achievement: its goal, the player's progress towards it and its reward.
/// </summary>
public class MyAchievement : MonoBehaviour
{
    public enum RewardType
    {
        Coins,
        Stars
    }

    public AchievementTypes Type;
    public string Title;
    public string Description;
    public string PlatformId;
    public RewardType TypeOfReward;
    public int RewardAmount;
    public int KeyValue;
    public object State;

    public int CurrentValue { get; set; }
    public bool RewardGotten { get; set; }

    public bool Completed
    {
        get { return CurrentValue >= KeyValue; }
        set { if (value) CurrentValue = Mathf.Max(CurrentValue, KeyValue); }
    }

    public bool CanGetReward
    {
        get { return Completed && !RewardGotten; }
    }

    public void GetReward()
    {
        if (!CanGetReward)
            return;
        RewardGotten = true;
        Utils.GetReward(TypeOfReward, RewardAmount);
    }
}
