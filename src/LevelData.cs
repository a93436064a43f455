using System.Runtime.Serialization;

/// <summary>
/// What the profile keeps of one mission: opened, played, its best medal and score, and the awards
/// paid for it so far.
/// </summary>
[DataContract]
public class LevelData
{
    [DataMember] public string MissionName;
    [DataMember] public bool opened;
    [DataMember] public bool played;
    [DataMember] public LevelResult _levelResult;
    [DataMember] public int score;
    [DataMember] public int award;
    [DataMember] public int mcoinsAward;
    [DataMember] public int medkitAward;
    [DataMember] public int resurrectionAward;
    [DataMember] public int fireworksAward;
    [DataMember] public int airstrikeAward;

    public LevelResult levelResult
    {
        get { return _levelResult; }
        set { _levelResult = value; }
    }

    /// <summary>
    /// Takes in a won level: the better medal and score, and the awards just paid.
    /// </summary>
    public void Init(CurrentLevelData data)
    {
        MissionName = data.MissionName;
        opened = true;
        played = true;
        if (data.result > _levelResult)
            _levelResult = data.result;
        if (data.score > score)
            score = data.score;
        award += data.award;
        mcoinsAward += data.mcoinsAward;
        medkitAward += data.medkitsAward;
        resurrectionAward += data.resurrectionAward;
        fireworksAward += data.fireworksAward;
        airstrikeAward += data.airstrikeAward;
    }
}
