using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// The level as it stood when the last wave started: its data, the live towers and the next wave,
/// so it can be resumed.
/// </summary>
[DataContract]
public class BeetweenWavesData
{
    [DataMember] public CurrentLevelData currentLevelData;
    [DataMember] public List<SavedTower> towers = new List<SavedTower>();
    [DataMember] public int nextWaveIndex;

    public void Init()
    {
        var levelManager = GameService.instance.levelManager;
        currentLevelData = new CurrentLevelData(ProfileService.instance.currentLevelData);
        towers = new List<SavedTower>();
        foreach (var tower in levelManager.towers)
            if (tower.state == TowerStates.Live)
                towers.Add(new SavedTower(tower));
        nextWaveIndex = levelManager.waveManager.currentWave;
    }
}
