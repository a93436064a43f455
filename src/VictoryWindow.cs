/*
 * Runs the victory screen after a level is won: it grades the run by lives left, grants money,
 * coin and consumable awards, saves the profile and then reveals stars, award counters and buttons
 * on timers. InitStats is static and fills the shared star counts and level result; Init reads
 * that result, and its coroutine grants awards and builds the list of objects to reveal; Update
 * then drives every reveal from frame time. Each timer field is idle while negative and is started
 * by setting it to 0.01f, so that its "> 0f" check passes. A mouse click, accepted only while the
 * window is open and at least 0.5 s after Init, sets _fastPresent, which drops every delay to
 * zero. Social buttons post a localized message, and a login event retries the post.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Language;
using Common;
using Common.Social;
using Common.Social.Facebook;
using Common.Social.Twitter;
using UnityEngine;
using Object = UnityEngine.Object;

internal class VictoryWindow : MainWindowScript
{
	/// <summary>
	/// Static, so InitStats can set it before an instance runs; holds the stars already earned on
	/// this mission and is the index of the next star ShowStar reveals. The default -1 makes the
	/// loop in Start show no stars.
	/// </summary>
	private static int _currOpenedStars = -1;
	/// <summary>
	/// Static target star count from InitStats; Update keeps revealing stars until _currOpenedStars
	/// reaches it.
	/// </summary>
	private static int _starsToOpen;
	private float _buttonsPresentingTimer = -1f;
	private float _coherenceDelayTimer;
	private int _coherenceIndex;
	private float _coherenceIntervalTimer;

	/// <summary>
	/// Objects shown one by one in Update. The title comes first, then the gold and coin award
	/// parents if shown, then the consumable icons, in the order InitCoroutine and ShowConsumables
	/// add them.
	/// </summary>
	private readonly List<GameObject> _coherentlyPresentingObjects = new List<GameObject>();
	/// <summary>
	/// Indexed by (int)BonusTypes, from 0 to 3, as built in Awake; ShowConsumables relies on that
	/// index mapping.
	/// </summary>
	private readonly List<GameObject> _consumablesObjects = new List<GameObject>();
	private bool _fastPresent;
	private CurrentLevelData _levelDataOnInit;
	private float _nextStarAppearsTimer = -1f;
	private bool _needShowTitle;
	private float _starsPresentingTimer = -1f;
	private readonly List<float> _showStarsTimers = new List<float>();
	private readonly List<ParticleSystem> _starsAppearsEffects = new List<ParticleSystem>();
	/// <summary>
	/// Multiplier for money and coin awards from an active "Award" remote action; 1 means no bonus.
	/// </summary>
	private float awardRemoteActionCoef = 1f;

	public tk2dTextMesh award;
	public GameObject awardsCenter;
	public GameObject awardsLeft;
	public GameObject awardsRight;
	public tk2dSprite bronzeSprite;
	public float buttonsPresentingDelay = 3f;
	public GameObject buttonsBlock;
	public float coherenceDelay = 3f;
	public float coherenceInterval = 1f;
	public string CoinsAvardSoundName = "show_bonus_dialog";
	public GameObject consumablePrefab;
	public GameObject consumablesCenter;
	public float consumablesDelta = 100f;
	public GameObject EngText;
	public GameObject RuText;
	public GameObject fire;
	public GameObject goldIcon;
	public GameObject goldParent;
	public tk2dSprite goldSprite;
	public tk2dTextMesh mcoins;
	public GameObject mcoinsIcon;
	public GameObject mcoinsParent;
	public tk2dTextMesh mission;

	/// <summary>
	/// Clicks are ignored until this many seconds have passed since Init, so the click that opened
	/// the window does not also skip the animation.
	/// </summary>
	private readonly float mouseHanlerActivityDelay = 0.5f;
	private float mouseHanlerActivityTimer;
	public float nextStarAppearsTimeInterval = 0.5f;
	public tk2dButton nextButton;
	public float showStarsDelay = 0.7f;
	public tk2dSprite silverSprite;
	public List<tk2dSprite> stars;
	public GameObject starsAppearsEffectPrefab;
	public string StarAppearingSoundName = "zvezda_fall";
	public float starsPresentingDelay = 3f;
	public GameObject title;
	public GameObject titleLine;
	public GameObject titleLineWithConsumables;
	public GameObject titleLineWithoutConsumables;
	public GameObject titlePositionForOneAward;
	public GameObject titlePositionForTwoAward;
	public string VictorySoundName = "mission_completed";
	public tk2dSprite victoryPictureSprite;
	public tk2dTextMesh world;

	private void Awake()
	{
		// Builds one hidden particle effect for each of the three stars, parented to the star and
		// offset -1 on z. Every pass also adds a -1 entry to _showStarsTimers, even when
		// Instantiate fails, so that list always has three entries.
		for (var i = 0; i < 3; i++)
		{
			var go = Instantiate(starsAppearsEffectPrefab) as GameObject;
			if (go != null)
			{
				var ps = go.GetComponent<ParticleSystem>();
				ps.transform.localScale = starsAppearsEffectPrefab.transform.localScale;
				ps.transform.position = stars[i].gameObject.transform.position + new Vector3(0f, 0f, -1f);
				ps.transform.parent = stars[i].gameObject.transform;
				ps.Stop();
				_starsAppearsEffects.Add(ps);
			}

			_showStarsTimers.Add(-1f);
		}

		// Creates four consumable icons, one for each BonusTypes value from 0 to 3; a value
		// outside the switch keeps the empty sprite name.
		for (var i = 0; i <= 3; i++)
		{
			var bt = (BonusTypes) i;
			var iconresource = string.Empty;

			switch (bt)
			{
				case BonusTypes.Repair:
					iconresource = "BonusMedkit";
					break;

				case BonusTypes.Ressurection:
					iconresource = "BonusHeart";
					break;

				case BonusTypes.Freeze:
					iconresource = "BonusFireWork";
					break;

				case BonusTypes.Meteor:
					iconresource = "BonusRocket";
					break;
			}

			var go = Instantiate(consumablePrefab) as GameObject;
			if (go != null)
			{
				go.transform.localScale = consumablePrefab.transform.localScale;
				go.GetComponent<ConsumablePrototype>().icon.SetSprite(iconresource);
				go.transform.parent = consumablesCenter.transform;
				go.SetActive(false);
				_consumablesObjects.Add(go);
			}
		}

		fire.SetActive(true);
		// Kept active but stopped here; OnEnable plays it each time the window is shown.
		fire.GetComponent<ParticleSystem>().Stop(true);
		buttonsBlock.SetActive(false);
	}

	private void Start()
	{
		_nextStarAppearsTimer = 0.01f;
		for (var i = 0; i < 3; i++)
		{
			_showStarsTimers[i] = -1f;
		}

		// Stars already earned in an earlier run are shown at once, without their effect; Update
		// then animates only the newly earned ones.
		for (var i = 0; i < _currOpenedStars; i++)
		{
			stars[i].gameObject.SetActive(true);
			_starsAppearsEffects[i].gameObject.SetActive(false);
		}
	}

	public void Init()
	{
		// Restarts the click-block timer and the reveal state. The delay timers are set to 0.01f
		// so that Update starts counting them.
		mouseHanlerActivityTimer = 0f;
		_fastPresent = false;
		_coherentlyPresentingObjects.Clear();
		_coherentlyPresentingObjects.Add(title);
		_coherenceIndex = 0;
		_coherenceDelayTimer = 0.01f;
		_coherenceIntervalTimer = 0.01f;
		// Only one of the two text objects is active: Russian or any other language.
		EngText.SetActive(LanguageParser.CurrentTranslition() != SystemLanguage.Russian);
		RuText.SetActive(LanguageParser.CurrentTranslition() == SystemLanguage.Russian);
		UpdateStarsCount(ProfileService.instance.currentLevelData.result);
		GameService.instance.soundManager.StopMusic();
		_starsPresentingTimer = 0.01f;
		_buttonsPresentingTimer = 0.01f;

		awardRemoteActionCoef = 1f;
		var rAction = RemoteActionsReceiver.Instance.ActiveAction;
		if (rAction != null)
		{
			if (rAction.TypeName == "Award")
			{
				var param = rAction.parameters.Find(p => p.Param == "percent");
				if (param != null)
				{
					// For example, a "percent" value of "25" gives 1 + 25 * 0.01 = 1.25, so awards
					// grow by 25%.
					awardRemoteActionCoef = 1f + float.Parse(param.Value) * 0.01f;
				}
			}
		}

		StartCoroutine(InitCoroutine());
	}

	private void SetX(Transform tfrm, float x)
	{
		var position = tfrm.position;
		position.x = x;
		tfrm.position = position;
	}

	private IEnumerator InitCoroutine()
	{
		var victoryPictureFadings = victoryPictureSprite.GetComponentsInChildren<Fading>();
		foreach (var fading in victoryPictureFadings)
		{
			fading.Fade(Fading.Type.In);
		}

		var profileService = ProfileService.instance;
		var currentLevelData = profileService.currentLevelData;

		// Index 2 stands for the lowest medal, 1 for silver and 0 for gold; starsAmount = 3 -
		// medalIndex turns this into 1 to 3 stars.
		var medalIndex = 2;

		var gameService = GameService.instance;
		var levelManager = gameService.levelManager;
		var missionDescriptor = levelManager.missionDescriptor;
		// Share of lives kept. With 8 of 10 lives the value is 0.8; if the gold threshold is 0.75,
		// medalIndex becomes 0 and the player gets 3 stars.
		var livesLeftCoefficient = currentLevelData.lives/(float) missionDescriptor.livesCount;
		if (livesLeftCoefficient >= missionDescriptor.goldMedalLivesCoefThresholt)
		{
			medalIndex = 0;
		}
		else if (livesLeftCoefficient >= missionDescriptor.silverMedalLivesCoefThresholt)
		{
			medalIndex = 1;
		}

		var starsAmount = 3 - medalIndex;
		var missionId = currentLevelData.MissionName;
		var stopOnResultCount = 0;

		var bestMissionDescriptor = MissionMetods.GetMissionDescriptor(missionId);
		var totalScore = 0;
		var missionsData = profileService.MissionsData;
		// Adds up the saved scores of all missions in the same world type as this mission; the sum
		// is shown in the world text.
		foreach (var data in missionsData.Values)
		{
			var descriptor = MissionMetods.GetMissionDescriptor(data.MissionName);
			if (descriptor.WorldType == bestMissionDescriptor.WorldType)
			{
				totalScore += data.score;
			}
		}

		gameService.soundManager.PlaySoundImmediately(VictorySoundName);

		while (stopOnResultCount < totalScore)
		{
			world.text = (stopOnResultCount++).ToString();
			mission.text = ((stopOnResultCount++)*(currentLevelData.score/totalScore)).ToString();
		}

		// Whatever the loop above left in these texts, the mission text ends up as the level score
		// and the world text as totalScore.
		mission.text = currentLevelData.score.ToString();
		
		LevelData levelData;
		if (!missionsData.TryGetValue(missionId, out levelData) || levelData == null)
		{
			levelData = new LevelData();
		}
		// Awards pay only the part of the star tier's amount that was not already given on this
		// mission, and never less than zero. For example, a tier amount of 150 with 50 already
		// given leaves 100.
		var bestLevelAward = missionDescriptor.moneyFinishAwards[starsAmount - 1] - levelData.award;
		var bestLevelMcoinsAward = missionDescriptor.mcoinsFinishAwards[starsAmount - 1] - levelData.mcoinsAward;

		if (bestLevelAward < 0)
		{
			bestLevelAward = 0;
		}
		if (bestLevelMcoinsAward < 0)
		{
			bestLevelMcoinsAward = 0;
		}

		
		// Scales the award by the remote-action multiplier and rounds it to a multiple of 10. With
		// 100 and 1.25, 12.5 is rounded to even, giving 12, so the award is 120 and 20 of it is
		// extra. The full awards are added to the profile here.
		currentLevelData.award = (int)(Math.Round(bestLevelAward*awardRemoteActionCoef*0.1)*10);
		currentLevelData.mcoinsAward = (int)(Math.Round(bestLevelMcoinsAward*awardRemoteActionCoef*0.1)*10);
		var additionalAward = currentLevelData.award - bestLevelAward;
		var additionalMcoinsAwatd = currentLevelData.mcoinsAward - bestLevelMcoinsAward;
		profileService.commonData.stars += currentLevelData.award;
		profileService.commonData.gold += currentLevelData.mcoinsAward;
		var awardaAdditionalText = string.Empty;
		var mcoinsAwardaAdditionalText = string.Empty;
		if (additionalAward > 0)
		{
			awardaAdditionalText += "+" + additionalAward;
		}
		if (additionalMcoinsAwatd > 0)
		{
			mcoinsAwardaAdditionalText += "+" + additionalMcoinsAwatd;
		}
		// The counter starts from the base award; the extra part is passed as the "+N" suffix, and
		// the suffix stays empty when there is no extra.
		award.gameObject.GetComponent<SmoothScore>().SetValue(bestLevelAward, awardaAdditionalText);
		mcoins.gameObject.GetComponent<SmoothScore>().SetValue(bestLevelMcoinsAward, mcoinsAwardaAdditionalText);

		award.gameObject.SetActive(currentLevelData.award > 0);
		mcoins.gameObject.SetActive(currentLevelData.mcoinsAward > 0);

		// Only awards that are shown join the reveal list, so a zero award gets no reveal step and
		// no coin sound.
		if (award.gameObject.activeSelf)
		{
			_coherentlyPresentingObjects.Add(goldParent);
		}
		if (mcoins.gameObject.activeSelf)
		{
			_coherentlyPresentingObjects.Add(mcoinsParent);
		}

		goldIcon.SetActive(currentLevelData.award > 0);
		mcoinsIcon.SetActive(currentLevelData.mcoinsAward > 0);
		// Centers a single award, or splits two awards left and right, and moves the title to
		// match. When both awards are zero, no position is changed.
		if (currentLevelData.award > 0 && currentLevelData.mcoinsAward == 0)
		{
			SetX(goldParent.transform, awardsCenter.transform.position.x);
			SetX(title.transform, titlePositionForOneAward.transform.position.x);
		}
		else if (currentLevelData.award == 0 && currentLevelData.mcoinsAward > 0)
		{
			SetX(mcoinsParent.transform, awardsCenter.transform.position.x);
			SetX(title.transform, titlePositionForOneAward.transform.position.x);
		}
		else if (currentLevelData.award > 0 && currentLevelData.mcoinsAward > 0)
		{
			SetX(mcoinsParent.transform, awardsRight.transform.position.x);
			SetX(goldParent.transform, awardsLeft.transform.position.x);
			SetX(title.transform, titlePositionForTwoAward.transform.position.x);
		}

		// Must run before the yield so its icons join the reveal list and get hidden along with
		// it.
		var giveConsumables = ShowConsumables(bestMissionDescriptor, starsAmount);

		// The title is revealed only when at least one award is granted; otherwise its reveal step
		// leaves it hidden.
		_needShowTitle = giveConsumables || currentLevelData.award > 0 || currentLevelData.mcoinsAward > 0;
		
		world.text = totalScore.ToString();
		SaveLoader.Save(true);
		nextButton.Blick();

		yield return null;

		// NextButtonClick passes this to the rate-me check; it is set only after the first frame.
		_levelDataOnInit = currentLevelData;

		// Hides every reveal target; Update shows them again one by one.
		for (var i = 0; i < _coherentlyPresentingObjects.Count; i++)
		{
			_coherentlyPresentingObjects[i].SetActive(false);
		}

		// Runs after the award differences above were computed against the old record; updating
		// the record first would leave no difference to pay.
		levelData.Init(currentLevelData);

		var openedLevels = MissionMetods.GetMissionDescriptor(missionId).openedLevels;
		// Unlocks the missions this one opens, but only those that already have a saved entry.
		for (var i = 0; i < openedLevels.Length; i++)
		{
			var locationId = openedLevels[i];
			LevelData data = null;
			if (missionsData.TryGetValue(locationId, out data) && data != null)
			{
				data.opened = true;
			}
		}

		CommonEvents.MissionCompleted(currentLevelData);
		SaveLoader.Save(true);
	}

	private void UpdateStarsCount(LevelResult currentResult)
	{
		// Gold shows only for a Gold result; silver shows for Silver or Gold. SetActive is called
		// only when the state changes.
		var goldVis = currentResult == LevelResult.Gold;
		var silverVis = (currentResult == LevelResult.Gold || currentResult == LevelResult.Silver);

		var goldGo = goldSprite.gameObject;
		
		if (goldGo.activeSelf != goldVis)
		{
			goldGo.SetActive(goldVis);
		}

		var silverGo = silverSprite.gameObject;
		if (silverGo.activeSelf != silverVis)
		{
			silverGo.SetActive(silverVis);
		}
	}

	private void MouseDownHandler(int button, Vector3 mPos, MouseEventReceiver mouseEventReceiver)
	{
		// Works once per Init and only after the click-block delay. It flushes every SmoothScore
		// counter to its final value and starts the level music; setting _fastPresent makes Update
		// use zero delays.
		if ((!_fastPresent) && (mouseHanlerActivityTimer > mouseHanlerActivityDelay))
		{
			_fastPresent = true;
			for (var i = 0; i < _coherentlyPresentingObjects.Count(); i++)
			{
				var go = _coherentlyPresentingObjects[i];
				if (go != null)
				{
					var sk = go.GetComponentInChildren<SmoothScore>();
					if (sk != null)
					{
						sk.Flush();
					}
				}
			}
			GameService.instance.soundManager.SetMusic("music_level");
			GameService.instance.soundManager.PlayMusic();
		}
	}

	private void Update()
	{
		mouseHanlerActivityTimer += Time.deltaTime;

		// Buttons appear buttonsPresentingDelay seconds after Init, or on the next frame once the
		// presentation is fast.
		if (_buttonsPresentingTimer > 0f)
		{
			_buttonsPresentingTimer += Time.deltaTime;
			var localButtonsPresentingDelay = _fastPresent ? 0f : buttonsPresentingDelay;
			if (_buttonsPresentingTimer > localButtonsPresentingDelay)
			{
				_buttonsPresentingTimer = -1f;
				buttonsBlock.SetActive(true);
			}
		}

		// After starsPresentingDelay, this timer stops growing and the star logic runs every
		// frame; it is never set back to -1 here.
		if (_starsPresentingTimer > 0f)
		{
			var localStarsPresentingDelay = _fastPresent ? 0f : starsPresentingDelay;
			if (_starsPresentingTimer < localStarsPresentingDelay)
			{
				_starsPresentingTimer += Time.deltaTime;
			}
			else
			{
				// A star's sprite stays hidden for showStarsDelay after its effect starts (see
				// ShowStar), then its renderer is turned on.
				for (var i = 0; i < 3; i++)
				{
					if (_showStarsTimers[i] > 0f)
					{
						_showStarsTimers[i] += Time.deltaTime;
						var localShowStarsDelay = _fastPresent ? 0f : showStarsDelay;
						if (_showStarsTimers[i] > localShowStarsDelay)
						{
							stars[i].gameObject.renderer.enabled = true;
							_showStarsTimers[i] = -1f;
						}
					}
				}

				if (_currOpenedStars >= _starsToOpen)
				{
					_nextStarAppearsTimer = -1f;
				}

				// Reveals the stars from _currOpenedStars up to _starsToOpen, one every
				// nextStarAppearsTimeInterval. For example, going from 1 star to 3 reveals index 1
				// and then index 2, after which the timer is stopped at -1.
				if (_nextStarAppearsTimer >= 0f && _currOpenedStars < 3)
				{
					_nextStarAppearsTimer += Time.deltaTime;
					var localNextStarAppearsTimeInterval = _fastPresent ? 0f : nextStarAppearsTimeInterval;
					if (_nextStarAppearsTimer > localNextStarAppearsTimeInterval)
					{
						ShowStar(_currOpenedStars);
						_currOpenedStars++;
						if (_currOpenedStars >= _starsToOpen)
						{
							_nextStarAppearsTimer = -1f;
						}
						else
						{
							_nextStarAppearsTimer = 0f;
						}
					}
				}
			}
		}

		// After coherenceDelay, reveals one object from the list every coherenceInterval. Objects
		// with a SmoothScore play the coin sound. Once the list is done, level music starts and
		// the interval timer is stopped.
		if (_coherenceDelayTimer > 0f)
		{
			var localCoherenceDelay = _fastPresent ? 0f : coherenceDelay;
			if (_coherenceDelayTimer < localCoherenceDelay)
			{
				_coherenceDelayTimer += Time.deltaTime;
			}
			else
			{
				var localCoherenceInterval = _fastPresent ? 0f : coherenceInterval;
				if (_coherenceIntervalTimer > 0f)
				{
					_coherenceIntervalTimer += Time.deltaTime;
					if (_coherenceIntervalTimer > localCoherenceInterval)
					{
						if (_coherenceIndex < _coherentlyPresentingObjects.Count)
						{
							var go = _coherentlyPresentingObjects[_coherenceIndex];
							var isVisible = (go != title || ((go == title) && _needShowTitle));
							go.SetActive(isVisible);
							var sk = go.GetComponentInChildren<SmoothScore>();
							if (sk != null)
							{
                                GameService.instance.soundManager.PlaySoundImmediately(CoinsAvardSoundName);
							}
							_coherenceIndex++;
							_coherenceIntervalTimer = 0.01f;
						}
						else
						{
							_coherenceIntervalTimer = -1f;
							GameService.instance.soundManager.SetMusic("music_level");
							GameService.instance.soundManager.PlayMusic();
						}
					}
				}
			}
		}
	}

	private void ShowStar(int order)
	{
        GameService.instance.soundManager.PlaySoundImmediately(StarAppearingSoundName);
		// Starts the effect, activates the star with its renderer off, and arms its timer so
		// Update turns the sprite on after showStarsDelay.
		_starsAppearsEffects[order].Play();
		stars[order].gameObject.SetActive(true);
		stars[order].gameObject.renderer.enabled = false;
		_showStarsTimers[order] = 0.01f;
	}

	/// <summary>
	/// Must run before the window's Start and Init: it sets the shared star counts and the level
	/// result that they read. It repeats the medal grading of InitCoroutine and requires that the
	/// mission already has an entry in MissionsData.
	/// </summary>
	public static void InitStats()
	{
		var medalIndex = 2;

		var profileService = ProfileService.instance;
		var currentLevelData = profileService.currentLevelData;
		
		var missionId = currentLevelData.MissionName;
		
		var gameService = GameService.instance;
		var levelManager = gameService.levelManager;
		var missionDescriptor = levelManager.missionDescriptor;
		
		var livesLeftCoefficient = currentLevelData.lives/(float) missionDescriptor.livesCount;
		if (livesLeftCoefficient >= missionDescriptor.goldMedalLivesCoefThresholt)
		{
			medalIndex = 0;
		}
		else if (livesLeftCoefficient >= missionDescriptor.silverMedalLivesCoefThresholt)
		{
			medalIndex = 1;
		}
		var levelData = profileService.MissionsData[missionId];
		// Stores 3, 2 or 1 as the result for gold, silver or the lowest medal. The previously
		// saved result gives the count of stars already shown.
		currentLevelData.result = (LevelResult) (3 - medalIndex);
		_currOpenedStars = (int) levelData._levelResult;
		_starsToOpen = (int) currentLevelData.result;

		// Counts a gold level only the first time this mission reaches 3 stars.
		if (_currOpenedStars < 3 && _starsToOpen == 3)
		{
			ProfileService.instance.rateMeData.IncGoldLevelsCount();
		}

		//check for new bonuses
		foreach (var data in profileService.purchasesData.bonuses)
		{
			// Any bonus not yet unlocked becomes unlocked once the completed level count reaches
			// its minimum.
			if (!data.bought)
			{
				data.bought = profileService.commonData.completedLevels >= gameService.shopDescriptorCollection.GetBonusDescriptor(data.bonusType).minLevels;
			}
		}
	}

	public bool ShowConsumables(MissionDescriptor md, int starsCount)
	{
		var toShowConsumablesCounts = new Dictionary<BonusTypes, int>();

		// Uses the tier for starsCount, from 1 to 3. Its totals decide where the title line goes,
		// even when all of them were already given earlier.
		var consumablesMissionResultAward = md.consumablesFinishAwards[starsCount - 1];
		var medkits = consumablesMissionResultAward.medkit;
		var ressurections = consumablesMissionResultAward.resurrection;
		var fireworks = consumablesMissionResultAward.fireworks;
		var air = consumablesMissionResultAward.airstrike;

		if ((medkits > 0) || (ressurections > 0) || (fireworks > 0) || (air > 0))
		{
			titleLine.transform.position = titleLineWithConsumables.transform.position;
		}
		else
		{
			titleLine.transform.position = titleLineWithoutConsumables.transform.position;
		}

		var currentLevelData = ProfileService.instance.currentLevelData;
		var levelData = ProfileService.instance.MissionsData[md.MissionID];
		// As with money, only the part not given before is added to the inventory, with a floor of
		// zero. The icon, however, shows the tier's full count: a tier of 3 medkits with 1 given
		// before adds 2 and shows 3.
		currentLevelData.medkitsAward = medkits - levelData.medkitAward;
		currentLevelData.resurrectionAward = ressurections - levelData.resurrectionAward;
		currentLevelData.fireworksAward = fireworks - levelData.fireworksAward;
		currentLevelData.airstrikeAward = air - levelData.airstrikeAward;

		if (currentLevelData.medkitsAward < 0)
		{
			currentLevelData.medkitsAward = 0;
		}
		if (currentLevelData.resurrectionAward < 0)
		{
			currentLevelData.resurrectionAward = 0;
		}
		if (currentLevelData.fireworksAward < 0)
		{
			currentLevelData.fireworksAward = 0;
		}
		if (currentLevelData.airstrikeAward < 0)
		{
			currentLevelData.airstrikeAward = 0;
		}

		if (currentLevelData.medkitsAward > 0)
		{
			toShowConsumablesCounts[BonusTypes.Repair] = medkits;
			ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Repair).count += currentLevelData.medkitsAward;
		}
		if (currentLevelData.resurrectionAward > 0)
		{
			toShowConsumablesCounts[BonusTypes.Ressurection] = ressurections;
			ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Ressurection).count += currentLevelData.resurrectionAward;
		}
		if (currentLevelData.fireworksAward > 0)
		{
			toShowConsumablesCounts[BonusTypes.Freeze] = fireworks;
			ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Freeze).count += currentLevelData.fireworksAward;
		}
		if (currentLevelData.airstrikeAward > 0)
		{
			toShowConsumablesCounts[BonusTypes.Meteor] = air;
			ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Meteor).count += currentLevelData.airstrikeAward;
		}

		var giveConsumables = currentLevelData.medkitsAward > 0 || currentLevelData.resurrectionAward > 0 ||
		                      currentLevelData.fireworksAward > 0 || currentLevelData.airstrikeAward > 0;

		// Places the visible icons in a row, consumablesDelta apart. With a delta of 100 and two
		// icons, rowStart is center - 99.5, and the icons sit at center - 49.5 and center + 50.5.
		var rowStart = consumablesCenter.transform.position - new Vector3((consumablesDelta*(toShowConsumablesCounts.Count) - 1)*0.5f, 0f, 0f);
		var numberOfVisible = 0;
		for (var i = 0; i < _consumablesObjects.Count; i++)
		{
			var bt = (BonusTypes) i;
			if ((toShowConsumablesCounts.ContainsKey(bt)) && (toShowConsumablesCounts[bt] > 0))
			{
				var count = toShowConsumablesCounts[bt];
				var cpt = _consumablesObjects[i].GetComponent<ConsumablePrototype>();
				cpt.countTextMesh.gameObject.GetComponent<SmoothScore>().SetValue(count);
				_coherentlyPresentingObjects.Add(_consumablesObjects[i]);
				var shift = new Vector3(numberOfVisible*consumablesDelta + consumablesDelta*0.5f, 0f, 0f);
				_consumablesObjects[i].transform.position = rowStart + shift;
				numberOfVisible++;
			}
		}
		
		return giveConsumables;
	}

	public void RestartButtonClick()
	{
		Restart();
	}

	public void MainMenuButtonClick()
	{
        GameService.instance.mainWorkflow.FromLevelToMainMenu();
	}

	public void LevelMapButtonClick()
	{
        GameService.instance.mainWorkflow.FromLevelToMap();
	}

    public void TwitterButtonClick()
    {
        if (Utils.TryShowNoInternetDialog())
        {
            return;
        }
        // Posts only if GetMe(true) returns a user; if it does not, a later login event calls
        // PlayerLogin, which calls this method again.
        var twManager = Common.SingletonMonoBehaviour<Common.Social.Twitter.TWManager>.Instance;
        if (twManager.GetMe(true) != null)
        {
            var message = LanguageDispatcher.instance.GetString("twitterVictoryPostMessage");
            twManager.Post(message);
        }
    }

    public void FacebookButtonClick()
    {
        if (Utils.TryShowNoInternetDialog())
        {
            return;
        }
        var fbManager = Common.SingletonMonoBehaviour<Common.Social.Facebook.FBManager>.Instance;
        if (fbManager.GetMe(true) != null)
        {
            var message = LanguageDispatcher.instance.GetString("facebookVictoryPostMessage");
            fbManager.PostMessage(message);
        }
    }

    private void OnEnable()
    {
        Vector3 pos = transform.position;
        // Moves the window to x = 3000 each time it is enabled.
        pos.x = 3000;
        transform.position = pos;
        // Subscriptions are added here and removed in OnDisable, so repeated enabling does not
        // stack the handlers.
        Common.Social.Facebook.Events.PlayerLogined += PlayerLogin;
        Common.Social.Twitter.Events.PlayerLogined += PlayerLogin;
        CommonEvents.WindowClosed += OnVictoryClosed;
        CommonEvents.WindowOpened += OnVictoryOpened;
        fire.SetActive(true);
        fire.GetComponent<ParticleSystem>().Play(true);
    }

    private void OnDisable()
    {
        Common.Social.Facebook.Events.PlayerLogined -= PlayerLogin;
        Common.Social.Twitter.Events.PlayerLogined -= PlayerLogin;
        CommonEvents.WindowClosed -= OnVictoryClosed;
        CommonEvents.WindowOpened -= OnVictoryOpened;
    }

    private void OnDestroy()
    { }

    /// <summary>
    /// Sends the login back to the matching share button so that the post goes out after a login.
    /// </summary>
    private void PlayerLogin(User player)
    {
        if (player == null)
        {
            return;
        }
        if (player.Network == NetworkType.Facebook)
        {
            FacebookButtonClick();
        }
        else if (player.Network == NetworkType.Twitter)
        {
            TwitterButtonClick();
        }
    }
	
    public void NextButtonClick()
	{
		// Closes first; goes to the map with levels only when the rate-me prompt was not shown.
		windowController.Close();
		var result = ProfileService.instance.rateMeData.TryShowRateme(_levelDataOnInit);
		if (!result)
        {
            GameService.instance.mainWorkflow.FromLevelToMapWithLevels();
        }
	}

    public void OnVictoryOpened(WindowTypes windowType)
    {
		if(windowType == WindowTypes.VictoryWindow)
		{
			// Clicks can speed up the animation only while the victory window is open, and the
			// level's screen UI is hidden during that time.
			MouseDispatcher.instance.onMouseDown += MouseDownHandler;
			GameService.instance.screenUIController.gameObject.SetActive(false);
		}
    }
	
    public void OnVictoryClosed(WindowTypes windowType)
    {
		if(windowType == WindowTypes.VictoryWindow)
		{
			MouseDispatcher.instance.onMouseDown -= MouseDownHandler;
            GameService.instance.screenUIController.gameObject.SetActive(true);
		}
    }
	
	public void Restart()
	{
        GameService.instance.mainWorkflow.RestartLevel();
	}
}
