/*
 * Describes one mission: its identity and world, lives, medal thresholds, starting money, finish
 * awards, the levels it opens, the map prefab name, enemy paths and waves. The constructor fills
 * defaults that loaders can overwrite field by field: thresholds of 0.95 and 0.5, three zero money
 * and mcoin awards, three null consumable slots and no opened levels.
 */
using System.Collections.Generic;
using Assets.Scripts.GameModeSceneScripts.GameContentScripts;

internal class MissionDescriptor
{
    public bool IsSubLevel { get; set; }
    public WorldTypes WorldType { get; set; }
    public string MissionTitle { get; set; }
    public string MissionID { get; set; }

    public float goldMedalLivesCoefThresholt;
    public float silverMedalLivesCoefThresholt;

    public int livesCount;

    public List<int> moneyFinishAwards;
    public List<int> mcoinsFinishAwards;

    public List<ConsumablesAwards> consumablesFinishAwards;

    public string[] openedLevels;
    public int moneyStart;

    public MissionDescriptor()
    {
        goldMedalLivesCoefThresholt = 0.95f;
        silverMedalLivesCoefThresholt = 0.5f;

        moneyFinishAwards = new List<int> { 0, 0, 0 };
        mcoinsFinishAwards = new List<int> { 0, 0, 0 };
        consumablesFinishAwards = new List<ConsumablesAwards> { null, null, null };
        openedLevels = new string[0];
    }

    public string mapPrefabName;

    public List<WavePath> pathes = new List<WavePath>();

    /// <summary>
    /// Comparison for ascending Id order: the result is negative when wp1.Id is the smaller.
    /// </summary>
    private static int PathSorter(WavePath wp1, WavePath wp2)
    {
        return wp1.Id - wp2.Id;
    }

    public List<Wave> waves = new List<Wave>();
}
