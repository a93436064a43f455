/*
 * Spawns the units of one subwave and fires the tutorial events tied to it. NewWaveManager creates
 * one instance when the subwave's start time arrives and then calls TickHandler on every tick. The
 * constructor decides once which tutorial events apply. TickHandler spawns units through
 * CreateUnit and fires each pending event once its delay has passed. allCreated tells the wave
 * manager when the subwave has finished spawning.
 */
using System;
using System.Collections.Generic;
using Common;
using UnityEngine;


internal class NewSubwaveManager
{
	private readonly float tutorialDelay;
	private readonly NewWaveManager waveManager;
	private float BossesTutorStartDelay = 8;
	/// <summary>
	/// Each row is {level, wave index, delay}. The level is cast to LevelTypes and matched by its
	/// FirstBlood name against the current mission, and the wave index is compared with waveIndex.
	/// The delay is the number of seconds until NewEnemyAppear fires. Example: toxic {1, 2, 14}
	/// fires 14 seconds into wave 2 of LevelTypes 1.
	/// </summary>
	private static readonly Dictionary<EnemyType, int[]> NewEnemiesTutorial = new Dictionary<EnemyType, int[]>() {
		{EnemyType.dogwalker, new[]{0, 1, 19}},
		{EnemyType.toxic, new[]{1, 2, 14}},
		{EnemyType.dog, new[]{2, 5, 7}},
		{EnemyType.demoman, new[]{2, 3, 14}},
		{EnemyType.crows, new[]{3, 3, 7}},
		{EnemyType.hulk, new[]{4, 2, 15}},
		{EnemyType.wings, new[]{7, 2, 9, 6, 2, 9}},
		{EnemyType.phoenix, new[]{8, 1, 15}},
		{EnemyType.flyingfat, new[]{10, 3, 8}}}; 
	private bool isBombingSubwave;
	private static readonly int[] BombingTutorStartParams = new int[] { 3, 2, 15 };
	private float commonTimer;
	private bool enableCreate = true;
	private static readonly int[] FreezeTutorStartParams = new int[] { 2, 2, 18 };
	private bool isBosses;
	private bool isFreezeSubwave;
	/// <summary>
	/// Only this many units, the first ones the subwave creates, get their collider enabled.
	/// </summary>
	public int StartColliderEnemyCount = 2;
	private bool isNewEnemySubwave;
	private float timeCounter;
	public int createdUnits;
	public SubWave subwave;
	private float tutorialDelay1;

	public NewSubwaveManager(NewWaveManager _waveManager, SubWave _subwave)
    {
        subwave = _subwave;
		waveManager = _waveManager;
		isBosses = subwave.boss;
		if (NewEnemiesTutorial.ContainsKey(subwave.type)) {
			if (BuildVersions.Instance.IsDebug) {
				UnityEngine.Debug.Log (subwave.type.ToString());
				UnityEngine.Debug.Log (ProfileService.instance.currentLevelData.MissionName);
                UnityEngine.Debug.Log(_waveManager.waveIndex.ToString());
			}
			if (MissionMetods.GetLevelName((LevelTypes)NewEnemiesTutorial [subwave.type] [0], WorldTypes.FirstBlood) == ProfileService.instance.currentLevelData.MissionName && NewEnemiesTutorial [subwave.type] [1] == _waveManager.waveIndex) {
				isNewEnemySubwave = true;
				if (BuildVersions.Instance.IsDebug)
					UnityEngine.Debug.Log ("isNewEnemySubwave");
                tutorialDelay = NewEnemiesTutorial [subwave.type] [2];
			}
			// Six-value rows hold a second triple; if it also matches, its delay replaces the
			// first one.
			if (NewEnemiesTutorial[subwave.type].Length > 3) {
				if (MissionMetods.GetLevelName((LevelTypes)NewEnemiesTutorial [subwave.type] [3], WorldTypes.FirstBlood) == ProfileService.instance.currentLevelData.MissionName && NewEnemiesTutorial [subwave.type] [4] == _waveManager.waveIndex) {
					isNewEnemySubwave = true;
					if (BuildVersions.Instance.IsDebug)
						UnityEngine.Debug.Log ("isNewEnemySubwave");
					tutorialDelay = NewEnemiesTutorial [subwave.type] [5];
				}
			}
		}

		if (MissionMetods.GetLevelName((LevelTypes)FreezeTutorStartParams[0], WorldTypes.FirstBlood) == ProfileService.instance.currentLevelData.MissionName && FreezeTutorStartParams[1] == _waveManager.waveIndex) {
			isFreezeSubwave = true;
		}

		if (MissionMetods.GetLevelName((LevelTypes)BombingTutorStartParams[0], WorldTypes.FirstBlood) == ProfileService.instance.currentLevelData.MissionName && BombingTutorStartParams[1] == _waveManager.waveIndex) {
			isBombingSubwave = true;
		}
    }

	public bool allCreated{
		get{
			return !enableCreate;
		}
	}

    /// <summary>
    /// Returns at most one unit per call, otherwise null. timeCounter must exceed subwave.deltaTime
    /// and is then reset to zero, so any overshoot is dropped. With deltaTime 2 and ticks of 0.5, a
    /// unit appears on every fifth tick.
    /// </summary>
    public void TickHandler(float deltaTime, out EnemyUnit enemyUnit)
    {
        enemyUnit = null;

        if (enableCreate)
        {
            timeCounter += deltaTime;

            if (timeCounter > subwave.deltaTime)
            {
                enemyUnit = CreateUnit();
                if (createdUnits < StartColliderEnemyCount && enemyUnit.gameObject.collider != null)
                {
                    enemyUnit.gameObject.collider.enabled = true;
                }
				timeCounter = 0;
				createdUnits++;

                if (createdUnits >= subwave.count)
                {
                    enableCreate = false;
                }
            }
			// commonTimer only advances while units are still being created, so an event whose
			// delay outlasts the spawning never fires. Each flag is cleared when its event fires,
			// so every event goes out at most once.
			commonTimer += deltaTime;

			if (isNewEnemySubwave && commonTimer >= tutorialDelay) {
				isNewEnemySubwave = false;
				EventDispatcher.instance.FireEvent (EventTypes.NewEnemyAppear, subwave.type);
				if (BuildVersions.Instance.IsDebug)
					UnityEngine.Debug.Log ("NewEnemiesTutorial FIRE --------------------------------------------");
			}
			if (isFreezeSubwave && commonTimer >= FreezeTutorStartParams[2]) {
				isFreezeSubwave = false;
				EventDispatcher.instance.FireEvent (EventTypes.FreezeTutorStart);
			}
			if (isBombingSubwave && commonTimer >= BombingTutorStartParams[2]) {
				isBombingSubwave = false;
				EventDispatcher.instance.FireEvent (EventTypes.BombingTutorStart);
			}
			if (isBosses && commonTimer >= BossesTutorStartDelay) {
				isBosses = false;
				EventDispatcher.instance.FireEvent (EventTypes.BossesAppear);
			}

        }
    }

	private EnemyUnit CreateUnit()
    {
        bool isGirl = new System.Random().Next(2) == 0;
        
        EnemyUnit unitScript = waveManager.CreateUnit(subwave.type, isGirl);

        unitScript.gameObject.GetComponent<EnemyUnit>().SetSubwaveStartTime(subwave.startTime);
        
        int shootPeriod = (int)GameService.instance.enemyUnitDescriptorCollection.GetDescriptor(subwave.type).shootPeriod;
        // The counter on the wave manager is shared by every subwave of this type. With a
        // descriptor shootPeriod of 3, the 1st, 4th and 7th units of the type shoot.
        bool shoot = waveManager.shootPeriod[subwave.type] % shootPeriod == 0;
        waveManager.shootPeriod[subwave.type]++;
        // subwave.pathId must be a key of Splines, or the lookup throws.
        unitScript.Init(subwave, subwave.type, waveManager.Splines[subwave.pathId], shoot);

        return unitScript;
    }
}
