/*
 * Runs one level scene: it registers itself on GameService, pauses the game, then builds the level
 * from the mission that mainWorkflow has loaded. Init creates either fresh level data or a copy of
 * a saved between-waves snapshot. It spawns the map prefab, turns its editor paths into wave
 * paths, collects tower places and restores saved towers, then starts the wave manager at the
 * right wave. The towers list and the wave manager's attackers feed the area queries that towers
 * and enemies use. A base-health event handler shows fire effects when health is low and, at zero,
 * runs the defeat sequence once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Цель сей тунеядца - управление игровыми объектами и их распределение в пределах текущей карты
/// </summary>
internal class NewLevelManager : MonoBehaviour
{
    /// <summary>
    /// Both background sprites are hidden when a map prefab supplies the scene.
    /// </summary>
    public tk2dSprite backgroundSprite;
    public tk2dSprite backgroundSprite1;
    /// <summary>
    /// Set when lives reach zero so the defeat coroutine starts only once; a positive lives value
    /// clears it.
    /// </summary>
    public bool baseDead;
    public tk2dSprite boxOverlaySprite;

    public tk2dSprite boxSprite;
    public GameObject mapFromObjects;

    [NonSerialized]
    public MissionDescriptor missionDescriptor;

    private Vector2 nullPoint = new Vector2(-520, -400);

    /// <summary>
    /// Filled in Init from the TowerTargetPlace components of the map prefab.
    /// </summary>
    public List<TowerTargetPlace> towerPlaces = new List<TowerTargetPlace>();

    /// <summary>
    /// Changed only through AddTower and RemoveTower; it is the set searched by GetNearestTower and
    /// GetTowersInElips.
    /// </summary>
    [NonSerialized]
    public List<BaseTower> towers = new List<BaseTower>();

    public Transform towerTargetsParent;
    public Transform towersParent;
    public NewWaveManager waveManager;

    /// <summary>
    /// The subscription made here is removed in OnDestroy, so a destroyed level stops receiving
    /// health changes.
    /// </summary>
    private void Awake()
    {
        var gameService = GameService.instance;
        gameService.levelManager = this;
        gameService.soundManager.SetMusic("music_level");

        CommonEvents.BaseHealthChanged += LivesCountChangedHandler;
    }

    private void Start()
    {
        var gameService = GameService.instance;
        if (gameService == null)
        {
            return;
        }

        // The game is paused before the level is built; nothing here resumes it.
        gameService.Pause();

        var mw = gameService.mainWorkflow;

        if (mw != null)
        {
            Init(mw.LoadedMission);
        }
    }

    private void OnDestroy()
    {
        CommonEvents.BaseHealthChanged -= LivesCountChangedHandler;
    }


    /// <summary>
    /// Initializes new level instance.
    /// On init analyzing current mission and nessessary objects are getting in the game.
    /// </summary>
    public void Init(string loadedMission)
    {
        // If no descriptor is found, Init stops before any level data, map or waves are set up.
        missionDescriptor = MissionMetods.GetMissionDescriptor(loadedMission);

        if (missionDescriptor == null)
        {
            return;
        }

        var ps = ProfileService.instance;

        if (ps == null)
        {
            return;
        }

        // With no saved snapshot, a new level starts with the bonus-adjusted maximum lives and the
        // mission's start money. Otherwise a copy of the snapshot is used and its events are
        // generated again.
        if (ps.beetweenWavesData.currentLevelData == null)
        {
            var cld = new CurrentLevelData(loadedMission);
            ps.currentLevelData = cld;

            cld.lives = cld.GetMaxHpWithBonus();
            cld.money = missionDescriptor.moneyStart;
        }
        else
        {
            var cld = new CurrentLevelData(ps.beetweenWavesData.currentLevelData);
            ps.currentLevelData = cld;
            ps.currentLevelData.GenerateEvents();
        }

        // Fired only after ps.currentLevelData has been replaced, so listeners see the new level
        // data.
        CommonEvents.MissionStarted(ps.currentLevelData);

        // Without a map prefab, no paths or tower places are harvested here and the background
        // sprites stay visible.
        if (!string.IsNullOrEmpty(missionDescriptor.mapPrefabName))
        {
            var mapPrefab = Resources.Load(missionDescriptor.mapPrefabName);
            mapFromObjects = Instantiate(mapPrefab) as GameObject;

            var ep = mapFromObjects.GetComponentsInChildren<EditablePath>();
            foreach (var editablePath in ep)
            {
                // Each editor path is appended to the descriptor's path list under its Id, then
                // its object is destroyed so only the point data remains.
                missionDescriptor.pathes.Add(new WavePath(editablePath.Id, editablePath.GetPointPositions()));
                Destroy(editablePath.gameObject);
            }

            var places = mapFromObjects.GetComponentsInChildren<TowerTargetPlace>();
            foreach (var place in places)
            {
                // Places are reparented out of the map before Init and added to towerPlaces.
                place.gameObject.transform.parent = towerTargetsParent;
                place.Init();

                towerPlaces.Add(place);
            }

            backgroundSprite.gameObject.SetActive(false);
            backgroundSprite1.gameObject.SetActive(false);
        }

        // Needs EffectManager to have registered first; an unknown weather name just plays
        // nothing.
        GameService.instance.effectManager.PlayEffect(
            MissionMetods.GetWorldDescriptor(loadedMission).weatherName);

        if (ps.beetweenWavesData.currentLevelData != null)
        {
            //towers
            foreach (var t in ps.beetweenWavesData.towers)
            {
                var go = Instantiate(Resources.Load(t.prefabName)) as GameObject;
                // Moves the whole tower hierarchy to layer 0 through the recursive SetLayer.
                SetLayer(go.GetComponent<BaseTower>().transform, 0);

                go.transform.position = t.position.ToVector3();

                var bt = go.GetComponent<BaseTower>();

                // A saved tower is bound to the first place whose x and y exactly equal its saved
                // position. A tower with no match stays in the scene but is not set on any place.
                foreach (var tp in GameService.instance.levelManager.towerPlaces)
                {
                    if (tp.cachedTransform.position.x == t.position.x)
                    {
                        if (tp.cachedTransform.position.y == t.position.y)
                        {
                            // The place's tower is cleared before Set binds the restored tower to
                            // it.
                            tp.Tower = null;
                            bt.Set(tp, true);
                            bt.Upgrade(
                                GameService.instance.shopDescriptorCollection.GetUpgradeDescriptor(t.type, t.level),
                                true);
                            // MaxHealth is read after the upgrade has been applied. For example,
                            // MaxHealth 200 and saved health 150 deal 50 damage, leaving 150.
                            bt.GetDamage(bt.MaxHealth - t.health);
                            bt.experience = t.experience;
                            break;
                        }
                    }
                }
            }

            // A restored level resumes at the saved wave index; a fresh one starts at wave 0.
            waveManager.Init(missionDescriptor, ps.beetweenWavesData.nextWaveIndex);
        }
        else
        {
            waveManager.Init(missionDescriptor, 0);
        }
        EventDispatcher.instance.FireEvent(EventTypes.LevelWasLoaded);
        ps.tutorialData.Reinit();
    }

    /// <summary>
    /// Recurses depth-first, so every descendant of tr gets the same layer.
    /// </summary>
    public void SetLayer(Transform tr, int layer)
    {
        tr.gameObject.layer = layer;

        for (var i = 0; i < tr.childCount; i++)
        {
            SetLayer(tr.GetChild(i), layer);
        }
    }

    /// <summary>
    /// Skips towers that are not Live or are immortal, and returns null when none lies within
    /// attackRadius plus its own radius. For example, a tower 80 units away with self radius 10
    /// leaves minDist at 70 for the towers after it.
    /// </summary>
    public BaseTower GetNearestTower(Vector3 pos, float attackRadius)
    {
        BaseTower ret = null;

        // Each hit shrinks the search radius to the distance of its edge, so the last tower kept
        // is the nearest one found.
        var minDist = attackRadius;

        foreach (var tower in towers)
        {
            if (tower.state != TowerStates.Live || tower.IsImmortal())
            {
                continue;
            }
            var delta = tower.cachedTransform.position - pos;

            if (Utils.IsInElips(delta, minDist + tower.GetSelfRadius, 0.7f))
            {
                minDist = delta.magnitude - tower.GetSelfRadius;
                ret = tower;
            }
        }

        return ret;
    }

    /// <summary>
    /// Unlike GetNearestTower, immortal towers are included; only the Live state is checked.
    /// </summary>
    public List<BaseTower> GetTowersInElips(Vector2 position, float radius)
    {
        var ret = new List<BaseTower>();

        foreach (var tower in towers)
        {
            if (tower.state != TowerStates.Live)
            {
                continue;
            }

            Vector2 pos = tower.cachedTransform.position;

            if (Utils.IsInElips(pos - position, radius + tower.GetSelfRadius, 0.7f))
            {
                ret.Add(tower);
            }
        }

        return ret;
    }


    /// <summary>
    /// Every attacker not in the Lost state is tested, with its own radius added to the search
    /// radius.
    /// </summary>
    public List<EnemyUnit> GetEnemiesInElips(Vector2 position, float radius)
    {
        var ret = new List<EnemyUnit>();

        foreach (var enemy in waveManager.attackers)
        {
            if (enemy.state == EnemyUnitState.Lost)
            {
                continue;
            }

            Vector2 pos = enemy.cachedTransform.position;

            if (Utils.IsInElips(pos - position, radius+enemy.GetSelfRadius, 0.7f))
            {
                ret.Add(enemy);
            }
        }

        return ret;
    }

    /// <summary>
    /// Same filtering as GetEnemiesInElips, but the shape test also uses the attack direction and
    /// cone size.
    /// </summary>
    public List<EnemyUnit> GetEnemiesInCone(Vector2 position, float radius, Vector2 attackDirection, float coneSize)
    {
        var ret = new List<EnemyUnit>();

        foreach (var enemy in waveManager.attackers)
        {
            if (enemy.state == EnemyUnitState.Lost)
            {
                continue;
            }

            Vector2 pos = enemy.cachedTransform.position;

            if (Utils.IsInCone(pos - position, radius + enemy.GetSelfRadius, attackDirection, coneSize, 0.7f))
            {
                ret.Add(enemy);
            }
        }

        return ret;
    }

    /// <summary>
    /// Each enemy's money is truncated before summing. For example, 2.7 and 3.6 give 2 + 3 = 5.
    /// </summary>
    public int GetRewardForSkip()
    {
        var ret = 0;

        foreach (var enemy in waveManager.attackers)
        {
            if (enemy.state == EnemyUnitState.Lost)
            {
                continue;
            }

            ret += (int)enemy.money;
        }

        return ret;
    }

    /// <summary>
    /// Also reparents the tower under towersParent.
    /// </summary>
    public void AddTower(BaseTower tower)
    {
        towers.Add(tower);
        tower.cachedTransform.parent = towersParent;
    }

    /// <summary>
    /// Only takes the tower out of the query list; its parent and GameObject are left unchanged.
    /// </summary>
    public void RemoveTower(BaseTower tower)
    {
        towers.Remove(tower);
    }

    /// <summary>
    /// Moves the origin to the centre of a 1024x768 area and flips y. For example, (0, 0) maps to
    /// (-512, 384) and (512, 384) maps to (0, 0).
    /// </summary>
    public static Vector3 XmlPosToWorldPos(Vector2 xmlPos)
    {
        return new Vector3(xmlPos.x - 0.5f * 1024, -xmlPos.y + 0.5f * 768, 0);
    }

    private void LivesCountChangedHandler(int lives)
    {
        // The float cast avoids integer division. For example, 4 lives of 20 gives 0.2, which
        // starts the fire effects. Every call at or below this ratio spawns both effects again.
        if (lives / (float)missionDescriptor.livesCount <= 0.2f)
        {
            var eff = GameService.instance.effectManager.PlayEffect("box_in_fire_1");

            if (eff != null)
            {
                // The effect is moved onto the bastion and slightly in front of it in z, replacing
                // the descriptor's position.
                eff.transform.position = GameService.instance.bastion.cachedTransform.position +
                                         new Vector3(0, 0, -0.5f);
            }


            eff = GameService.instance.effectManager.PlayEffect("box_in_fire_2");

            if (eff != null)
            {
                eff.transform.position = GameService.instance.bastion.cachedTransform.position +
                                         new Vector3(0, 0, -0.5f);
            }
        }
        if (lives <= 0)
        {
            if (!baseDead)
            {
                baseDead = true;
                StartCoroutine(FinishLevelCoroutine());
            }
        }
        else
        {
            baseDead = false;
        }
    }

    private IEnumerator FinishLevelCoroutine()
    {
        // All steps run in the first frame; the single yield then ends the coroutine.
        var eff = GameService.instance.effectManager.PlayEffect("box_exploding");

        if (eff != null)
        {
            eff.transform.position = GameService.instance.bastion.cachedTransform.position + new Vector3(0, 0, -0.5f);
        }

        GameService.instance.Pause();

        CommonEvents.MissionLost(ProfileService.instance.currentLevelData);

        ProfileService.instance.currentLevelData.finished = true;
        // The level is marked finished before its result is logged and the game-over flag is
        // opened with false.
        ProfileService.instance.StatData.LogLevelResult(ProfileService.instance.currentLevelData.result);

        GameService.instance.screenUIController.gameObject.SetActive(false);

        var flf = WindowManager.instance.OpenWindow(WindowTypes.FlagGameover).mainWindowScript as FinishLevelFlag;
        flf.Init(false);
        yield return null;
    }
}
