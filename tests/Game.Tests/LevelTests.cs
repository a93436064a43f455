/*
 * Plays mission_01, and once mission2_01, frame by frame to check spawning, damage to the base,
 * kills, rewards, results, sounds, effects and splash damage. Play skips the tutorials, starts the
 * game and ends the opening pause; Build puts a tower prefab straight onto a place, without the
 * HUD or its price. RunUntil counts game seconds and returns the condition for each test to
 * assert. Hits records, frame by frame, how much health each enemy lost; the splash tests compare
 * this with the cannon's descriptor after changing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
    const float Frame = Program.FrameTime;

    public LevelTests() { TestGame.Reset(); }

    /// <summary>
    /// A first run of a player past the tutorials: the start goes straight into mission_01; the play
    /// button ends its pause.
    /// </summary>
    static NewLevelManager Play()
    {
        foreach (var tutorial in ProfileService.instance.tutorialData.tutorials)
            tutorial.finished = true;
        TestGame.Start();
        GameService.instance.Play();
        return GameService.instance.levelManager;
    }

    static BaseTower Build(NewLevelManager level, int place, string view)
    {
        // The view names a prefab under Resources, and the tower is moved onto the place before
        // Set. No money changes, which the start check of the kill test relies on.
        var tower = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(view))).GetComponent<BaseTower>();
        tower.cachedTransform.position = level.towerPlaces[place].cachedTransform.position;
        tower.Set(level.towerPlaces[place], true);
        return tower;
    }

    static bool RunUntil(Func<bool> done, float seconds)
    {
        // The seconds are game time, at Frame per step; the condition is tested once more after
        // the loop, so a success on the last frame still counts.
        for (float t = 0; t < seconds && !done(); t += Frame)
            PlayerLoop.Step(Frame);
        return done();
    }

    /// <summary>An attack effect of the blank particles, held by a child of the parent.</summary>
    static AttackEffect NewEffect(Transform parent)
    {
        var holder = new GameObject("Effect");
        // The holder stays inactive while the component is set up, so the AttackEffect's Awake
        // runs only once effectName and effectOffset are filled.
        holder.SetActive(false);
        var effect = holder.AddComponent<AttackEffect>();
        effect.effectName = "effects/blank";
        effect.effectOffset = new List<Vector2>();
        holder.transform.parent = parent;
        holder.transform.localPosition = Vector3.zero;
        holder.SetActive(true);
        return effect;
    }

    static List<GameObject> Played(AttackEffect effect)
    {
        var played = new List<GameObject>();
        // A played effect shows as an active child of the effect's transform.
        for (int i = 0; i < effect.transform.childCount; i++)
            if (effect.transform.GetChild(i).gameObject.activeSelf)
                played.Add(effect.transform.GetChild(i).gameObject);
        return played;
    }

    /// <summary>The health each enemy lost, by the frames in which some lost health.</summary>
    static List<List<(EnemyType type, float lost)>> Hits(NewLevelManager level, float seconds)
    {
        var frames = new List<List<(EnemyType, float)>>();
        for (float t = 0; t < seconds; t += Frame)
        {
            // Only enemies not yet Lost are recorded. An enemy's loss is its health before the
            // step minus its health after; frames with no loss are left out, so each inner list
            // holds the hits of one frame.
            var before = level.waveManager.attackers.Where(u => u.state != EnemyUnitState.Lost).ToDictionary(u => u, u => u.health);
            PlayerLoop.Step(Frame);
            var hits = before.Where(p => p.Key.health < p.Value).Select(p => (p.Key.descriptor.type, p.Value - p.Key.health)).ToList();
            if (hits.Count > 0)
                frames.Add(hits);
        }
        return frames;
    }

    /// <summary>A cannon on the first place whose every shot does 1 damage and splashes the whole map.</summary>
    static UpgradeDescriptor SplashCannon(NewLevelManager level)
    {
        var descriptor = Build(level, 0, "Cannon").descriptor;
        // A power of 1 makes each loss equal the hit coefficient, and a radius of 10000 reaches
        // every enemy on the map.
        descriptor.bulletPower = 1;
        descriptor.bulletSplashRadius = 10000;
        return descriptor;
    }

    static float DistanceToPath(Vector3 p, BSpline path)
    {
        float best = float.MaxValue;
        // Measures the distance to the polyline through pts. Each segment from a to b is projected
        // onto, with k clamped to 0..1 so the nearest point stays on the segment. For a at (0,0),
        // b at (10,0) and p at (4,3), k is 0.4 and the distance is 3; p at (-2,0) clamps k to 0,
        // for a distance of 2.
        for (int i = 1; i < path.pts.Length; i++)
        {
            Vector2 a = path.pts[i - 1], b = path.pts[i], d = b - a;
            float k = Mathf.Clamp01(Vector2.Dot((Vector2)p - a, d) / d.sqrMagnitude);
            best = Mathf.Min(best, Vector2.Distance(p, a + d * k));
        }
        return best;
    }

    [Fact]
    public void AWaveSpawnsItsCountOfEnemiesOnItsPathAtItsTimes()
    {
        var level = Play();
        var waves = level.waveManager;
        // Single checks that mission_01's first wave has one subwave.
        var sub = MissionMetods.GetMissionDescriptor("mission_01").waves[0].subWaves.Single();
        var path = waves.Splines[sub.pathId];
        var descriptor = GameService.instance.enemyUnitDescriptorCollection.GetDescriptor(sub.type);

        float time = 0;
        // k runs one past the count, so the last check sees that no extra unit appears. With a
        // start of 2 and a delta of 1, the check for k = 1 runs at 3.5 s and expects exactly one
        // unit.
        for (int k = 0; k <= sub.count + 1; k++)
        {
            // Half a step after the k-th unit is due (the first one delta after the start).
            float due = sub.startTime + (k + 0.5f) * sub.deltaTime;
            for (; time < due; time += Frame)
                PlayerLoop.Step(Frame);
            Assert.Equal(Math.Min(k, sub.count), waves.attackers.Count);
            foreach (var unit in waves.attackers)
            {
                Assert.Equal(sub.type, unit.descriptor.type);
                Assert.True(DistanceToPath(unit.cachedTransform.position, path) <= descriptor.trackDelta * 1.5f);
            }
        }
        var walked = waves.attackers.Select(u => u.RemainingDistance()).ToList();
        // Remaining distances rise in spawn order, so earlier units are further along, and even
        // the last unit has left the start of the path.
        Assert.Equal(walked.OrderBy(d => d), walked);
        Assert.True(walked.Last() < path.RemainingDistance(0));
    }

    [Fact]
    public void AnEnemyReachingTheBaseTakesItsDamageFromTheLivesAndNoLivesLeftLoseTheLevel()
    {
        var level = Play();
        var waves = level.waveManager;
        var data = ProfileService.instance.currentLevelData;
        Assert.Equal(20, data.lives);

        Assert.True(RunUntil(() => data.lives < 20, 60));
        var sub = waves.waves[0].subWaves[0];
        // The damage is damageToBase times the subwave's factorHitPower, cut to an int: a product
        // of 1.5 would take 1 life. The enemy that arrived leaves the attackers and does not count
        // as a kill.
        var damage = GameService.instance.enemyUnitDescriptorCollection.GetDescriptor(sub.type).damageToBase * sub.factorHitPower;
        Assert.Equal(20 - (int)damage, data.lives);
        Assert.Equal(sub.count - 1, waves.attackers.Count);
        Assert.Equal(0, data.killed);

        data.lives = 1;
        // With one life left, the next arrival must open a window, and one more frame settles the
        // loss: lives at 0, level finished, the game-over window on top rather than the flag
        // window, play mode off and the level's screen UI hidden.
        Assert.True(RunUntil(() => WindowManager.instance.TopWindow != null, 20));
        PlayerLoop.Step(Frame);
        Assert.Equal(0, data.lives);
        Assert.True(data.finished);
        Assert.IsType<GameOverWindow>(WindowManager.instance.TopWindow.mainWindowScript);
        Assert.False(WindowManager.instance.GetWindowController(WindowTypes.FlagGameover).IsOpened);
        Assert.NotEqual(GameModes.Play, GameService.instance.mode);
        Assert.False(GameService.instance.screenUIController.gameObject.activeSelf);
    }

    [Fact]
    public void ATowerKillsAnEnemyInRangeAndTheMoneyGrowsByTheKillsReward()
    {
        var level = Play();
        var tower = Build(level, 0, "Rifleman");
        var data = ProfileService.instance.currentLevelData;
        int money = data.money;
        Assert.Equal(MissionMetods.GetMissionDescriptor("mission_01").moneyStart, money);

        Assert.True(RunUntil(() => level.waveManager.attackers.Count > 0, 10));
        var first = level.waveManager.attackers[0];
        Assert.True(RunUntil(() => data.killed > 0, 40));
        Assert.Equal(EnemyUnitState.Lost, first.state);
        // The kill must fall inside the ellipse of the attack radius plus the enemy's own radius,
        // with IsInElips's 0.7 factor.
        Assert.True(Utils.IsInElips(first.cachedTransform.position - tower.thisPos, tower.descriptor.attackRadius + first.GetSelfRadius, 0.7f));
        Assert.Equal(1, data.killed);
        // The reward is the descriptor's money times the subwave's factorMoney, cut to an int;
        // lives stay at 20.
        Assert.Equal(money + (int)(first.descriptor.money * level.waveManager.waves[0].subWaves[0].factorMoney), data.money);
        Assert.True(first.descriptor.money > 1);
        Assert.Equal(20, data.lives);
    }

    [Fact]
    public void ResettingTheProgressFromThePauseMenuKeepsTheLevelPlaying()
    {
        Play();
        var data = ProfileService.instance.currentLevelData;
        ProfileService.instance.commonData.stars = 100;

        foreach (var name in new[] { "PauseButton", "PauseOptionsButton", "RestartButton", "DialogOk", "ResumeButton" })
            Assert.Equal("", Program.Tap(name));
        // Each tap must succeed; once the restart is confirmed the stars are 0, yet an enemy must
        // still reach the base.
        Assert.Equal(0, ProfileService.instance.commonData.stars);
        Assert.True(RunUntil(() => data.lives < 20, 60));
    }

    [Fact]
    public void WinningOpensTheNextMissionsAndGivesTheMedalTheLivesEarn()
    {
        Play();
        // Half a second lets the new level load before Play ends its pause, and a rifleman on
        // every place lets the level be won.
        GameService.instance.mainWorkflow.ToLevel("mission2_01");
        PlayerLoop.Run(0.5f, Frame);
        GameService.instance.Play();
        var level = GameService.instance.levelManager;
        var mission = level.missionDescriptor;
        Assert.Equal("mission2_01", mission.MissionID);
        for (int i = 0; i < level.towerPlaces.Count; i++)
            Build(level, i, "Rifleman");
        var data = ProfileService.instance.currentLevelData;
        // Five lives were lost before the towers stood: 15 of 20 earn silver.
        data.lives = 15;

        Assert.True(RunUntil(() => WindowManager.instance.TopWindow != null, 120));
        PlayerLoop.Run(1f, Frame);
        var window = Assert.IsType<VictoryWindow>(WindowManager.instance.TopWindow.mainWindowScript);
        Assert.Equal(15, data.lives);
        Assert.Equal(LevelResult.Silver, data.result);
        Assert.True(window.silverSprite.gameObject.activeSelf);
        Assert.False(window.goldSprite.gameObject.activeSelf);

        var profile = ProfileService.instance;
        // Index 1 of the award lists belongs to silver; these equalities hold only if stars and
        // gold started at zero.
        Assert.Equal(mission.moneyFinishAwards[1], profile.commonData.stars);
        Assert.Equal(mission.mcoinsFinishAwards[1], profile.commonData.gold);
        Assert.All(mission.openedLevels, m => Assert.True(profile.MissionsData[m].opened));
        // mission_09 is not among the opened levels and must stay closed.
        Assert.False(profile.MissionsData["mission_09"].opened);

        TestGame.Restart();
        // After a restart, the loaded profile must hold the silver result, the opened missions and
        // the stars.
        SaveLoader.Load();
        var saved = ProfileService.instance.MissionsData;
        Assert.Equal(LevelResult.Silver, saved["mission2_01"].levelResult);
        Assert.All(mission.openedLevels, m => Assert.True(saved[m].opened));
        Assert.Equal(mission.moneyFinishAwards[1], ProfileService.instance.commonData.stars);
    }

    [Fact]
    public void ASoundPlayedThreeTimesHoldsItsThreeCopiesForTheClipsLength()
    {
        Play();
        var sound = GameService.instance.soundManager;
        // At 32 fps the caps stay whole.
        PlayerLoop.Step(1f / 32);
        int others = sound.CurrentSoundsCount;
        // max_count is 3 by default; a blank clip lasts a second.
        for (int i = 0; i < 4; i++)
            sound.PlaySound("zvezda_fall");
        // Four plays leave three copies once max_count is reached; half a second on, a fifth play
        // is refused as well, and by 1.1 s all three copies have ended.
        Assert.Equal(others + 3, sound.CurrentSoundsCount);
        PlayerLoop.Run(0.5f, 1f / 32);
        sound.PlaySound("zvezda_fall");
        Assert.Equal(others + 3, sound.CurrentSoundsCount);
        PlayerLoop.Run(0.6f, 1f / 32);
        Assert.Equal(others, sound.CurrentSoundsCount);
    }

    [Fact]
    public void AStoppedEffectStaysStoppedWhenThePauseEnds()
    {
        Play();
        var effect = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("effects/blank"))).GetComponent<EffectsController>();
        PlayerLoop.Step(Frame);
        // One frame runs first so the effect is set up; the pause and play after Stop must not
        // restart it.
        effect.Play();
        effect.Stop();
        GameService.instance.Pause();
        GameService.instance.Play();
        Assert.False(effect.particleSys[0].isPlaying);
    }

    [Fact]
    public void AnimationsOfADestroyedObjectNoLongerFollowTheGameMode()
    {
        var level = Play();
        var animator = new GameObject("Animation").AddComponent<tk2dSpriteAnimator>();
        var controller = new GameObject("Controller").AddComponent<AnimatorsController>();
        controller.animators = new List<tk2dSpriteAnimator> { animator };
        Assert.True(RunUntil(() => level.waveManager.attackers.Count > 0, 10));
        var unit = level.waveManager.attackers[0].GetComponent<tk2dSpriteAnimator>();
        // Destroy takes effect at the end of the frame, so the controller is gone long before the
        // enemy whose animator is read leaves the level.
        UnityEngine.Object.Destroy(controller.gameObject);
        // The first enemy walks into the base and is gone.
        Assert.True(RunUntil(() => ProfileService.instance.currentLevelData.lives < 20, 60));
        // One more frame lets the enemy's removal take effect; after that, neither animator may
        // follow the pause.
        PlayerLoop.Step(Frame);

        GameService.instance.Pause();
        Assert.False(animator.Paused);
        Assert.False(unit.Paused);
    }

    [Fact]
    public void InitAgainRestartsTheAttackMarkersBlinkCycle()
    {
        var level = Play();
        var markers = UnityEngine.Object.FindObjectOfType<AttackMarkerManager>();
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<AttackMarker>() != null, 10));
        PlayerLoop.Run(1f, Frame);
        // Init is called one second into a blink cycle.
        markers.Init();
        // The markers go, and come back only at the end of the new cycle's first blink (2 s).
        PlayerLoop.Run(1.5f, Frame);
        Assert.Null(UnityEngine.Object.FindObjectOfType<AttackMarker>());
        PlayerLoop.Run(1f, Frame);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<AttackMarker>());
    }

    [Fact]
    public void ABurningPuddleSetsNoEnemyBurningOnceItsTimeIsUp()
    {
        var level = Play();
        var tower = Build(level, 0, "FireMan");
        Assert.True(RunUntil(() => level.waveManager.attackers.Count > 0, 10));
        var enemy = level.waveManager.attackers[0];
        var puddle = new GameObject("Puddle").AddComponent<BurningPuddle>();
        puddle.tower = tower;
        // The puddle burns, away from the enemies, for the tower's 2 s, then waits 2.5 s to go.
        puddle.transform.position = new Vector3(5000, 5000, 0);
        // The run lasts the tower's burning time plus half a second, so the burn is over while the
        // puddle still exists, as checked after it moves onto the enemy.
        PlayerLoop.Run(tower.descriptor.burningTime + 0.5f, Frame);
        puddle.transform.position = enemy.cachedTransform.position;
        PlayerLoop.Step(Frame);
        Assert.True(puddle != null);
        Assert.Empty(enemy.burningCoefs);
    }

    [Fact]
    public void ATowerGoneIdleTakesItsAttackEffectsBack()
    {
        var level = Play();
        var tower = Build(level, 0, "Rifleman");
        tower.effect = NewEffect(tower.transform);

        Assert.True(RunUntil(() => Played(tower.effect).Count > 0, 40));
        // The first wave's last enemy is killed; the next wave is not yet out.
        var data = ProfileService.instance.currentLevelData;
        // Waiting until the kills equal the first subwave's count, plus one more second, leaves
        // the tower without a target.
        Assert.True(RunUntil(() => data.killed == level.waveManager.waves[0].subWaves[0].count, 60));
        PlayerLoop.Run(1f, Frame);
        Assert.Null(tower.GetTarget());
        Assert.Empty(Played(tower.effect));
    }

    [Fact]
    public void AFreeEffectPlaysWhereItsHolderStands()
    {
        var level = Play();
        var effect = NewEffect(level.towerPlaces[0].cachedTransform);
        // The holder sits under the first tower place, away from the origin, so a free effect left
        // at the origin would fail the check.
        Assert.NotEqual(Vector3.zero, effect.transform.position);

        effect.PlayEffectFree();
        Assert.Equal(effect.transform.position, Assert.Single(Played(effect)).transform.position);
    }

    [Fact]
    public void ASplashHurtsEachEnemyByItsOwnTypesCoefficient()
    {
        var level = Play();
        var descriptor = SplashCannon(level);
        // Critical strikes are off and dog walkers take half, so each loss must equal its type's
        // coefficient; StartNextWave brings the second wave's dog walkers early.
        descriptor.criticalStrikeProbability = 0;
        descriptor.hitCoefficients[(int)EnemyType.dogwalker] = 0.5f;
        level.waveManager.StartNextWave();

        var hits = Hits(level, 30).SelectMany(f => f).ToList();
        Assert.Contains(hits, h => h.type == EnemyType.dogwalker);
        Assert.Contains(hits, h => h.type == EnemyType.walker);
        Assert.All(hits, h => Assert.Equal(descriptor.GetHitCoefficient(h.type), h.lost, 3));
    }

    [Fact]
    public void ACriticalSplashHurtsEachEnemyByOneCriticalHit()
    {
        var level = Play();
        var descriptor = SplashCannon(level);
        // Every shot is critical at twice the power, so every loss must be 2; a frame with several
        // hits shows the splash giving each enemy one critical hit, not a compounded one.
        descriptor.criticalStrikeProbability = 1;
        descriptor.criticalStrikeMultiplier = 2;

        var frames = Hits(level, 30);
        Assert.Contains(frames, f => f.Count > 1);
        Assert.All(frames.SelectMany(f => f), h => Assert.Equal(2f, h.lost, 3));
    }
}
