/*
 * Runs a mission's waves from the game's tick event. Init loads the waves, builds a BSpline per
 * path and preloads enemy prefabs. TickEventHandler then advances wave time, creates a
 * NewSubwaveManager for each subwave whose start time has come, and passes the units those
 * managers spawn to AddUnit. Every added unit's deathEvent leads to UnitDeath, which can call
 * StartNextWave on the last wave. On earlier waves, TickEventHandler fires WaveReadyToEnd once
 * spawning is over. The remaining public methods report on the current and next wave.
 */
using System;
using System.Collections.Generic;
using Common;
using Parse;
using UnityEngine;

using Rand = System.Random;

internal class NewWaveManager : MonoBehaviour
{
	/// <summary>
	/// Path entry point and facing, as computed by GetCurrentAttackersPositions.
	/// </summary>
	public struct PosAngle
	{
	    public float angle;
	    public Vector3 pos;
	}
	
	public bool AllUnitsCreated;
	public Transform attackersParent;
	public int currentWave;
	private float currentWaveTime;
	public int enemiesInWave;
	private int lastFrameUpdate;
    
    /// <summary>
    /// Keyed by WavePath.Id; each SubWave.pathId looks up its path here.
    /// </summary>
    public Dictionary<int, BSpline> Splines = new Dictionary<int, BSpline>();

    /// <summary>
    /// Counts of subwaves in the current wave that have finished spawning and that have been
    /// started; StartNextWave resets both.
    /// </summary>
    private int subvaveEndedCounter;
    public int subwaveStartedCounter;
    public int waitingUnitsAfterDeath;
    public List<Wave> waves;

    private GameObject walkerResGirl;
    private GameObject walkerResBoy;

    private GameObject halfwalkerResGirl;
    private GameObject halfwalkerResBoy;

    private GameObject dogwalkerRes;
    private GameObject dogRes;
    private GameObject demomanRes;
    private GameObject toxicRes;
    private GameObject hulkRes;
    private GameObject phoenixRes;
    private GameObject crowsRes;
    private GameObject wingsRes;
	private GameObject flyingfatRes;

    public List<EnemyUnit> attackers = new List<EnemyUnit>();

    public bool itIsFirstWave = true;

    /// <summary>
    /// Per-type count of units created so far, used by NewSubwaveManager to pick shooters; it is
    /// never reset between waves.
    /// </summary>
    public Dictionary<EnemyType, int> shootPeriod = new Dictionary<EnemyType, int>();

    public List<NewSubwaveManager> subwaveManagers = new List<NewSubwaveManager>();

	/// <summary>
	/// False past the last wave; otherwise true only when every subwave has a manager and each has
	/// created its full count.
	/// </summary>
	public bool AllSubwavesComplitlyStarted
	{
		get
		{
			if(currentWave >= waves.Count) return false;

			//We need to create all subwaves used in a wave.
			if(subwaveStartedCounter < waves[currentWave].subWaves.Count) return false;

			//And all units in all subwaves.
			foreach(var subW in subwaveManagers)
			{
				if(subW.createdUnits<subW.subwave.count)
					return false;
			}

			return true;
		}
	}

    public int waveIndex
    {
        get
        {
            return currentWave;
        }
    }

    /// <summary>
    /// Must run only once per instance, because shootPeriod.Add throws on keys that already exist.
    /// Subscribing TickEventHandler is what starts the waves advancing.
    /// </summary>
    public void Init(MissionDescriptor missionDescriptor, int waveIndex = 0)
    {
        
        waves = missionDescriptor.waves;
        
        foreach (WavePath p in missionDescriptor.pathes)
        {
            Splines[p.Id] = new BSpline(p.Points.ToArray());
        }
        
        currentWave = waveIndex;
        currentWaveTime = 0.0f;
        enemiesInWave = 0;
        // Carried units are included and the result is truncated: count 10 with carry_probability
        // 0.5 gives 15.
        foreach (SubWave subWave in waves[currentWave].subWaves)
            enemiesInWave += (int)(subWave.count * (1.0f + subWave.carry_probability));

        GameService.instance.timeManager.tickEvent += TickEventHandler;

        CommonEvents.WaveStarted(waveIndex);
        foreach (EnemyType type in Enum.GetValues(typeof(EnemyType)))
		{
            shootPeriod.Add(type, 0);
        }
        
        walkerResGirl = Resources.Load("DeadGirl") as GameObject;
        walkerResBoy = Resources.Load("Walker") as GameObject;
        
        halfwalkerResGirl = Resources.Load("HalfDeadGirl") as GameObject;
        halfwalkerResBoy = Resources.Load("Halfwalker") as GameObject;
        
        dogwalkerRes = Resources.Load("Dogwalker") as GameObject;
        dogRes = Resources.Load("Dog") as GameObject;
        demomanRes = Resources.Load("Demoman") as GameObject;
        toxicRes = Resources.Load("Toxic") as GameObject;
        hulkRes = Resources.Load("Hulk") as GameObject;
        phoenixRes = Resources.Load("Phoenix") as GameObject;
        crowsRes = Resources.Load("Crows") as GameObject;
        wingsRes = Resources.Load("Wings") as GameObject;
        flyingfatRes = Resources.Load("FlyingFat") as GameObject;

        
	}

    private void TickEventHandler(float deltaTime)
    {
        currentWaveTime += deltaTime;

        if (currentWave < 0 || currentWave >= waves.Count) 
            return;

        foreach (SubWave subWave in waves[currentWave].subWaves) 
        {
            SubWave sw = subWave;
            // A subwave starts on the first tick at which its startTime has been reached. Managers
            // are matched to subwaves with ==, so a subwave that already has a manager is skipped.
            if (subwaveManagers.Find(a => a.subwave == sw) == null && sw.startTime <= currentWaveTime)
            {
                subwaveManagers.Add(new NewSubwaveManager(this, sw));
                subwaveStartedCounter++;

                if(sw.boss)
                {
                    var sm = GameService.instance.soundManager;
                    sm.PlaySound("wave_boss_notification");
                    if (sm.CurrentMusic != "music_boss")
                    {
                        sm.SetMusic("music_boss");
                    }
                }
            }
        }

		// This is true only when every subwave has started; the loop then ANDs in each manager's
		// allCreated.
		AllUnitsCreated =  subwaveStartedCounter == waves[currentWave].subWaves.Count;

        foreach (NewSubwaveManager swm in subwaveManagers)
		{
            EnemyUnit unit;
            swm.TickHandler(deltaTime, out unit);
			AllUnitsCreated &= swm.allCreated;

            if (unit != null)
            {
                AddUnit(unit);
                // A manager reports allCreated on the same tick that returns its last unit, so
                // each subwave is counted here once. The final wave never fires WaveReadyToEnd,
                // because UnitDeath closes it instead.
                if (swm.allCreated) subvaveEndedCounter++;
                if (subvaveEndedCounter == waves[currentWave].subWaves.Count && currentWave != waves.Count - 1)
                {
                    EventDispatcher.instance.FireEvent(EventTypes.WaveReadyToEnd);
                }
            }
        }
    }

    /// <summary>
    /// Stops early unless no attackers remain, waitingUnitsAfterDeath is zero, every subwave has
    /// started and every subwave has created all its units. Even then it calls StartNextWave only
    /// when currentWave is the last index.
    /// </summary>
    private void UnitDeath(EnemyUnit unit)
    {
        attackers.Remove(unit);
        unit.deathEvent -= UnitDeath;

        int wavesCount = waves.Count;

        if (currentWave >= wavesCount) 
            return;

        if(attackers.Count != 0)
            return;

        if(waitingUnitsAfterDeath != 0)
            return;

        if(subwaveStartedCounter != waves[currentWave].subWaves.Count)
            return;

        var allCreated = true;
		for (var i = subwaveManagers.Count - 1;i>=0;--i)
        {
            NewSubwaveManager swm = subwaveManagers[i];
            if (!swm.allCreated)
            {
                allCreated = false;
                break;
            }
        }

        if (!allCreated) return;

        if (currentWave < wavesCount - 1) return;

        StartNextWave();
    }

    /// <summary>
    /// UnitDeath later removes the unit and unsubscribes it again.
    /// </summary>
    public void AddUnit(EnemyUnit unit)
    {
        unit.cachedTransform.parent = attackersParent;
        unit.deathEvent += UnitDeath;
        attackers.Add(unit);
    }

    /// <summary>
    /// Fires the one-off events, then moves to the next wave and clears the per-wave counters and
    /// managers. Past the last wave it returns before saving or announcing anything. Otherwise it
    /// recomputes enemiesInWave, saves, raises WaveStarted and plays the aircraft sound when any
    /// subwave is in the Aero group.
    /// </summary>
    public void StartNextWave()
    {
        if (itIsFirstWave)
        {
            itIsFirstWave = false;
            EventDispatcher.instance.FireEvent(EventTypes.FirstWaveCompleted);
        }

        if (ProfileService.instance.currentLevelData.MissionName == "mission_04" && (currentWave == 2))
        {
            EventDispatcher.instance.FireEvent(EventTypes.ThirdWave4LevelCompleted);
        }
            currentWave++;
        var sm = GameService.instance.soundManager;
        // Boss music started in TickEventHandler reverts to level music at every wave change.
        if (sm.CurrentMusic == "music_boss")
        {
            sm.SetMusic("music_level");
        }

        enemiesInWave = 0;
        currentWaveTime = 0.0f;
        subwaveStartedCounter = 0;
        subvaveEndedCounter = 0;
        subwaveManagers.Clear();

        if (currentWave >= waves.Count) return;

        foreach (SubWave subWave in waves[currentWave].subWaves)
            enemiesInWave += (int) (subWave.count * (1.0f + subWave.carry_probability));

        ProfileService.instance.beetweenWavesData.Init();
        SaveLoader.Save(false);

        CommonEvents.WaveStarted(currentWave);

		if (waves[currentWave].subWaves.Exists(sw => EnemyUnitDescriptor.GetEnemyGroup(sw.type) == EnemyGroups.Aero))
		{
			sm.PlaySound("wave_start_aircraft");
		}
    }

    /// <summary>
    /// Each subwave's EnemyGroups value is used as an index into a three-slot array. The array
    /// stays all false when the current wave is the last one or beyond.
    /// </summary>
    public bool[] GetNextAttackersTypes()
    {
        bool[] types = new bool[3];
		if (currentWave >= waves.Count - 1)
			return types;
        foreach (SubWave sw in waves[currentWave+1].subWaves)
        {
            types[(int)EnemyUnitDescriptor.GetEnemyGroup(sw.type)] = true;
        }
        return types;
    }

    public bool[] GetNextAttackersTypes2()
    {
        // One slot for each EnemyGroups2 value.
        bool[] types = new bool[Enum.GetValues(typeof(EnemyGroups2)).Length];
		if (currentWave >= waves.Count - 1)
			return types;
        foreach (SubWave sw in waves[currentWave + 1].subWaves)
        {
            types[(int)EnemyUnitDescriptor.GetEnemyGroup2(sw.type)] = true;
        }
        return types;
    }

    public List<EnemyGroups2> GetCurrentAttackersTypes()
    {
        List<EnemyGroups2> types = new List<EnemyGroups2>();
        // One entry per subwave, so a group repeats when several subwaves share it.
        foreach (SubWave sw in waves[currentWave].subWaves)
        {
            types.Add(EnemyUnitDescriptor.GetEnemyGroup2(sw.type));
        }
        return types;
    }

    /// <summary>
    /// Returns the value of the line equation, not a normalized distance: zero on the line, with
    /// the sign telling the side. Example: for the line from (0,0) to (1,0), A=0, B=-1 and C=0, so
    /// point (0,2) gives -2 and (0,-2) gives 2.
    /// </summary>
    float DistancePointToLine(float lx1, float ly1, float lx2, float ly2, float px, float py)
    {
        float A = ly2 - ly1;
        float B = lx1 - lx2;
        float C = lx1 * (ly1 - ly2) + ly1 * (lx2 - lx1);
        float D = A * px + B * py + C;
        return D;
    }

    /// <summary>
    /// True only when each segment's endpoints lie strictly on opposite sides of the other
    /// segment's line; touching at an endpoint or being collinear gives false. Only x and y are
    /// used.
    /// </summary>
    bool SegmentsIntersects(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        Vector3 v1 = new Vector3(p2.x - p1.x, p2.y - p1.y, 0);
        Vector3 v4 = new Vector3(p4.x - p3.x, p4.y - p3.y, 0);

        float D1 = DistancePointToLine(p3.x, p3.y, p4.x, p4.y, p1.x, p1.y);
        float D2 = DistancePointToLine(p3.x, p3.y, p4.x, p4.y, p2.x, p2.y);


        float D3 = DistancePointToLine(p1.x, p1.y, p2.x, p2.y, p3.x, p3.y);
        float D4 = DistancePointToLine(p1.x, p1.y, p2.x, p2.y, p4.x, p4.y);

        if (D1 * D2 >= 0 || D3 * D4 >= 0)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Expects segments already confirmed by SegmentsIntersects. D1 and D2 are measured against the
    /// same line, so |D1| / (|D1| + |D2|) is the fraction of the way from p1 to p2: D1 = 2 and D2 =
    /// -6 give 0.25.
    /// </summary>
    Vector3 SegmentsIntersectionPoint(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        Vector3 v1 = new Vector3(p2.x - p1.x, p2.y - p1.y, 0);

        float D1 = DistancePointToLine(p3.x, p3.y, p4.x, p4.y, p1.x, p1.y);
        float D2 = DistancePointToLine(p3.x, p3.y, p4.x, p4.y, p2.x, p2.y);

        float D3 = DistancePointToLine(p1.x, p1.y, p2.x, p2.y, p3.x, p3.y);
        float D4 = DistancePointToLine(p1.x, p1.y, p2.x, p2.y, p4.x, p4.y);

        float dest = Mathf.Abs(D1) / (Mathf.Abs(D1) + Mathf.Abs(D2));
        Vector3 ret = new Vector3(p1.x, p1.y, 0);
        ret += v1 * dest;
        return ret;
    }

    /// <summary>
    /// For each current subwave, in subWaves order, finds where its path first crosses an outline
    /// derived from the camera view, plus the direction of that path segment. The result lines up
    /// index for index with GetCurrentAttackersTimes.
    /// </summary>
    public List<PosAngle> GetCurrentAttackersPositions()

    {
        List < PosAngle > positions = new List<PosAngle>();

        Vector3 pos;
        pos = new Vector3();
        float angle = 0;
        float shift = 0;
        
        float coef = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics.GetZoomCoef();

        // h is half the visible height in world units after zoom. gorizontalScale converts pixels
        // to world units, so Screen.width * gorizontalScale / 2 is half the visible width.
        float h = Camera.main.orthographicSize * coef;

        float gorizontalScale = h * 2 / Screen.height;
        float top = h - 90 + shift - 10;
        
        float top_r = h - 150 + shift - 40;
        float top_l = h - 130 + shift - 40;
        float bottom = -h + 150 + shift; ;
        float bottom_r = - Screen.width * gorizontalScale / 2 + 50 + shift + 20;
        float bottom_l = -Screen.width * gorizontalScale / 2 + 150 + shift + 40;
        float right = Screen.width * gorizontalScale / 2 - 50 + shift - 20;
        float left = Screen.width * gorizontalScale / 2 - 130 + shift - 40;

        // bottom_r, bottom_l, right and left act as x values, and top, top_r, top_l and bottom act
        // as y values. The points are joined in list order, and a1 is repeated to close the
        // outline.
        Vector3 a1 = new Vector3(bottom_r, top_r, 0);
        Vector3 a2 = new Vector3(bottom_l, top_r, 0);
        Vector3 a3 = new Vector3(bottom_l, top, 0);
        Vector3 a4 = new Vector3(right, top_l, 0);
        Vector3 a5 = new Vector3(left, top_l, 0);
        Vector3 a6 = new Vector3(left, top, 0);
        Vector3 a7 = new Vector3(bottom_r, bottom, 0);
        Vector3 a8 = new Vector3(right, bottom, 0);
        List < Vector3 > points = new List<Vector3>();
        
        points.Add(a1);
        points.Add(a2);
        points.Add(a3);
        points.Add(a6);
        points.Add(a5);
        points.Add(a4);
        points.Add(a8);
        points.Add(a7);
        points.Add(a1);

        foreach (SubWave sw in waves[currentWave].subWaves)
        {
            angle = 0;
            BSpline spline = Splines[sw.pathId];
            pos = spline.pts[0];
            float prX = spline.pts[0].x;
            float prY = spline.pts[0].y;
            float curX = spline.pts[1].x;
            float curY = spline.pts[1].y;
            bool isIntersection = false;

            Vector3 conPos = new Vector3(0, 0, 0);
            // Walks the path's control points segment by segment and stops after the first segment
            // that crosses any outline edge.
            for (int i = 0; i < spline.pts.Length - 1; i++) 
            {
                for (int j = 0; j < points.Count - 1; j++)
				{
                    if(SegmentsIntersects(spline.pts[i],  spline.pts[i+1], points[j], points[j + 1]) )
                    {
                        pos = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], points[j], points[j + 1]);
                        if (!isIntersection)
                        {
                            conPos = pos;
                        }
                        else
                        {
                            // When one segment crosses several edges, the crossing nearest the
                            // segment's start is kept.
                            if(Vector3.Distance(pos, spline.pts[i]) < Vector3.Distance(conPos, spline.pts[i]))
                            conPos = pos;
                        }
                        float slope = (spline.pts[i + 1].y - spline.pts[i].y) / (spline.pts[i + 1].x - spline.pts[i].x);
                        // Example: a segment rising to the right with slope 1 gives 45 plus 180,
                        // so 225; a slope-1 segment running left stays at 45.
                        angle = (float)(Math.Atan(slope) * 180 / Math.PI);
                        if (spline.pts[i + 1].x > spline.pts[i].x)
                        {
                            angle += 180;
                        }
                        isIntersection = true;
                    }
                }
                if(isIntersection)
                    break;
            }
            // A path that never crosses the outline yields position (0,0,0) and angle 0.
            PosAngle ret;
            ret = new PosAngle();
            ret.pos = conPos;
            ret.angle = angle;
            positions.Add(ret);
        }

		return positions;
    }

    public List<float> GetCurrentAttackersTimes()

    {
        
        List < float > times = new List<float>();
        times.Clear();
        foreach (SubWave sw in waves[currentWave].subWaves)
        {
            times.Add(sw.startTime);
        }

        return times;
    }

    public void UpdateSorting()
    {
        // Sorts at most once per frame, nearest RemainingDistance first.
        if (Time.frameCount != lastFrameUpdate)
        {
            lastFrameUpdate = Time.frameCount;
            attackers.Sort((a, b) => a.RemainingDistance().CompareTo(b.RemainingDistance()));
        }
    }

    



    /// <summary>
    /// Uses the prefabs loaded in Init, so Init must run first. Types without a case load Soldier
    /// at call time. The prefab must carry an EnemyUnit component.
    /// </summary>
    public EnemyUnit CreateUnit(EnemyType enemyType, bool isGirl)
    {
        GameObject unit=null;

        switch (enemyType)
        {
            case EnemyType.walker:
                string walkerResName = isGirl ? "DeadGirl" : "Walker";
                if (isGirl) unit = Instantiate(walkerResGirl) as GameObject;
                else unit = Instantiate(walkerResBoy) as GameObject;
                break;

            case EnemyType.halfwalker:
                string halfwalkerResName = isGirl ? "HalfDeadGirl" : "Halfwalker";
                if (isGirl) unit = Instantiate(halfwalkerResGirl) as GameObject;
                else unit = Instantiate(halfwalkerResBoy) as GameObject;
                break;

            case EnemyType.dogwalker:
                unit = Instantiate(dogwalkerRes) as GameObject;
                break;

            case EnemyType.dog:
                unit = Instantiate(dogRes) as GameObject;
                break;

            case EnemyType.demoman:
                unit = Instantiate(demomanRes) as GameObject;
                break;

            case EnemyType.toxic:
                unit = Instantiate(toxicRes) as GameObject;
                break;

            case EnemyType.hulk:
                unit = Instantiate(hulkRes) as GameObject;
                break;

            case EnemyType.phoenix:
                unit = Instantiate(phoenixRes) as GameObject;
                break;

            case EnemyType.crows:
                unit = Instantiate(crowsRes) as GameObject;
                break;

            case EnemyType.wings:
                unit = Instantiate(wingsRes) as GameObject;
                break;

			case EnemyType.flyingfat:
				unit = Instantiate(flyingfatRes) as GameObject;
				break;

			default:
                unit = Instantiate(Resources.Load("Soldier")) as GameObject;
                break;           
        }


        EnemyUnit unitScript = unit.GetComponent<EnemyUnit>();
        unitScript.IsGirl = isGirl;

        return unitScript;
    }
}
