/*
 * Keeps the list of tutorial steps, with their finished flags, as serializable data. Reinit calls
 * Reinit on each step, and CheckTutorial finds a step by its type and reports whether it is
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

[System.Serializable]
[DataContract]
public class TutorialData
{
    /// <summary>
    /// Each tutorial type appears once; CheckTutorial takes the first match, so a duplicate type
    /// would hide any later entry.
    /// </summary>
    [DataMember]
    public List<BaseTutorial> tutorials = new List<BaseTutorial>
    {
        new BuyTowerTutorial(),
        new ClickPlayTutorial(),
        new RepairTowerTutorial(),
        new UpgradeTowerTutorial(),
        new FirstWaveCompletedTutorial(),
        new RearmTutorial(),
        new RearmTutorialSecond(),
        new FirstShopTutorial(),
        new CommonUpgradesTutorial(),

        new AppearDogwalkerTutorial(),
        new AppearToxicTutorial(),
        new AppearDogTutorial(),
        new AppearDemomanTutorial(),
        new AppearCrowsTutorial(),
        new AppearHulkTutorial(),
        new AppearWingsTutorial(),
        new AppearPhoenixTutorial(),
        new AppearFlyingfatTutorial(),

        new ReanimationTutorial(),
        new MassHealTutorial(),
        new FreezeTutorial(),
        new BombingTutorial(),
        new BossesTutorial(),

        new SkipWaveTutorial(),
        new ShortWayTutorial(),
    };

    public void Reinit()
    {
        foreach(var tutor in tutorials)
        {
            tutor.Reinit();
        }
    }


    public bool CheckTutorial(TutorialType type)
    {
        // First throws InvalidOperationException when no step has the given type, so every
        // TutorialType queried must be in the list.
        return tutorials.AsEnumerable().First(a => a.type == type).finished;
    }
}
