using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// The player's profile, saved whole by SaveLoader: money, missions, purchases, tutorials, gifts,
/// options, statistics and the level saved between waves.
/// </summary>
[DataContract]
public class ProfileService
{
    private static ProfileService _instance;

    [DataMember] public CommonData commonData;
    [DataMember] public Dictionary<string, LevelData> MissionsData;
    [DataMember] public PurchasesData purchasesData;
    [DataMember] public TutorialData tutorialData;
    [DataMember] public DailyGifts dailyGifts;
    [DataMember] public RateMeData rateMeData;
    [DataMember] public Options options;
    [DataMember] public StatData StatData;
    [DataMember] public EveryDayManager everyDayManager;
    [DataMember] public string ParseId;
    [DataMember] private BeetweenWavesData _beetweenWavesData;
    [DataMember] public AchievementsData achievements;

    /// <summary>
    /// The level being played; not saved, the level between waves is.
    /// </summary>
    public CurrentLevelData currentLevelData;

    public static ProfileService instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ProfileService();
                _instance.FillMissing();
            }
            return _instance;
        }
    }

    /// <summary>
    /// A profile set to null comes back empty when it is read next.
    /// </summary>
    public BeetweenWavesData beetweenWavesData
    {
        get { return _beetweenWavesData ?? (_beetweenWavesData = new BeetweenWavesData()); }
        set { _beetweenWavesData = value; }
    }

    public static void Load(ProfileService profile)
    {
        _instance = profile;
        profile.FillMissing();
        CommonEvents.OnProfileLoaded();
    }

    /// <summary>
    /// Starts the progress again from nothing and saves it; a running level plays on.
    /// </summary>
    public void HardReset()
    {
        commonData = null;
        MissionsData = null;
        purchasesData = null;
        tutorialData = null;
        dailyGifts = null;
        rateMeData = null;
        StatData = null;
        everyDayManager = null;
        _beetweenWavesData = null;
        FillMissing();
        SaveLoader.Save(false);
    }

    /// <summary>
    /// Gives every part its starting value where it has none (a new profile, or a save from a
    /// version that lacked it), and a mission entry to every mission of the level data.
    /// </summary>
    private void FillMissing()
    {
        if (commonData == null) commonData = new CommonData();
        if (purchasesData == null) purchasesData = new PurchasesData();
        if (tutorialData == null) tutorialData = new TutorialData();
        if (dailyGifts == null) dailyGifts = new DailyGifts();
        if (rateMeData == null) rateMeData = new RateMeData();
        if (options == null) options = new Options();
        if (StatData == null) StatData = new StatData();
        if (everyDayManager == null) everyDayManager = new EveryDayManager();
        if (achievements == null) achievements = new AchievementsData();
        bool newMissions = MissionsData == null;
        if (newMissions) MissionsData = new Dictionary<string, LevelData>();
        foreach (var world in MissionMetods.ActiveWorlds)
            foreach (var mission in MissionMetods.GetWorldDescriptor(world).missions.Keys)
                if (!MissionsData.ContainsKey(mission))
                    MissionsData[mission] = new LevelData { MissionName = mission, opened = newMissions && MissionsData.Count == 0 };
        everyDayManager.CheckPlayTime();
    }
}
