/*
 * Shows a tutorial tooltip: `Open` places one arrow, fills the label with localized text keyed by
 * the `TextType` name, moves the tooltip to a world position, and subscribes `Close` to the next
 * mouse down. While enabled, any UI button press also closes it. The tutorial overload stores a
 * tutorial that `Close` notifies through `CloseTip`, while `CloseByCompleted` only unsubscribes
 * and destroys. Every close path destroys the whole GameObject, so each tooltip is opened once.
 */
using UnityEngine;
using System;

public class Tooltip : BaseBehaviour
{
	public float width;
	public tk2dTiledSprite centerPart;
	public tk2dSprite leftPart;
	public tk2dSprite rightPart;
	public tk2dTextMesh label;
	public Transform topArrow;
	public Transform bottomArrow;
	public BaseTutorial tutorial;

	public string clickPlay;
	public string clickToRepair;
	public string clickToUpgrade;
	public string saveTowerText;
	public string buyUpgradeText;
	public string bonusesText;

	public void Open (float _width, ArrowPos arrowPos, TextType textType, Vector3 pos) 
	{
        if (Common.BuildVersions.Instance.IsDebug) Debug.Log("tooltip open");
		// The width argument is replaced by 360, so every arrow offset below uses 360: the
		// TopRight arrow sits at x 150.
		_width = 360f;
        width = _width;
		label.wordWrapWidth = 40000;

		switch (arrowPos)
		{
			case ArrowPos.TopRight:
				topArrow.localPosition = new Vector3(_width / 2 - 30f, 113.5f, -0.02f);
				bottomArrow.gameObject.SetActive(false);
				break;
			case ArrowPos.TopLeft:
				topArrow.localPosition = new Vector3(-_width / 2 + 30f, 113.5f, -0.02f);
				bottomArrow.gameObject.SetActive(false);
				break;
			case ArrowPos.BottomLeft:
				bottomArrow.localPosition = new Vector3(-_width / 2 + 30f, -116.5f, -0.02f);
				topArrow.gameObject.SetActive(false);
				break;
			case ArrowPos.BottomRight:
				bottomArrow.localPosition = new Vector3(_width / 2 - 30f, -116.5f, -0.02f);
				topArrow.gameObject.SetActive(false);
				break;
			// `Rotate` adds to the arrow's current rotation, turning the bottom arrow sideways and
			// placing it at x 260.
			case ArrowPos.Right:
				bottomArrow.localPosition = new Vector3(_width / 2 + 80f, 30f, -0.02f);
				bottomArrow.Rotate(0f, 0f, 90f);
				topArrow.gameObject.SetActive(false);
				break;

            case ArrowPos.None:
                topArrow.gameObject.SetActive(false);
                bottomArrow.gameObject.SetActive(false);
                break;

		}

		// The lookup key is the enum member's name, for example "ClickPlay" for
		// `TextType.ClickPlay`.
		label.text = LanguageDispatcher.instance.GetString(textType.ToString ());
		cachedTransform.position = pos;

		// Every close path removes this subscription before destroying the tooltip.
		MouseDispatcher.instance.onMouseDown += Close;
	}

	private void OnEnable()
	{
		EventDispatcher.instance.Subscribe(EventTypes.UIButtonPressed, OnUIButtonPressed);
	}

	private void OnDisable()
	{
		EventDispatcher.instance.Unsubscribe(EventTypes.UIButtonPressed, OnUIButtonPressed);
	}

	private void OnUIButtonPressed()
	{
		// The arguments only fill `Close`'s mouse-handler signature and are ignored there.
		Close(0, Vector3.zero, null);
	}

	public void Open(float _width, ArrowPos arrowPos, TextType textType, Vector3 pos, BaseTutorial tutor) {
		tutorial = tutor;
		Open(_width, arrowPos, textType, pos);
	}

	private void Update()
	{
	}

    /// <summary>
    /// The signature matches `MouseDispatcher.onMouseDown`. Unity's overloaded equality reports a
    /// destroyed object as null, so the check skips a second `Destroy` on an object that is already
    /// gone.
    /// </summary>
    public void Close(int but, Vector3 pos, MouseEventReceiver rec)
	{
        if (Common.BuildVersions.Instance.IsDebug) Debug.Log("tooltip.Close()");
		if (tutorial != null)
            tutorial.CloseTip();
		MouseDispatcher.instance.onMouseDown -= Close;

		if(this != null && gameObject != null)
			Destroy (gameObject);
	}

    /// <summary>
    /// Unlike `Close`, this does not notify the tutorial.
    /// </summary>
    public void CloseByCompleted()
    {
        MouseDispatcher.instance.onMouseDown -= Close;
        Destroy(gameObject);
    }

	public enum ArrowPos
	{
		TopRight,
		TopLeft,
		BottomRight,
		BottomLeft,
		Right,
		Left,
        None
	}

	/// <summary>
	/// Member names double as localization keys in `Open`, so renaming a member changes which
	/// string is looked up.
	/// </summary>
	public enum TextType
	{
		BuyTower,

		BuyTower1,

		BuyTower2,

		BuyTower3,

		ClickPlay,

		ClickToRepair,

		ClickToRepair1,

		FirstWaveCompleted,

		ClickToUpgrade,

		ClickToUpgrade1,

		Rearm,
		
		Rearm1,

		Rearm2,

		Rearm3,
		
		AppearDogwalker,
		
		AppearToxic,

		AppearDog,
		
		AppearDemoman,
		
		AppearCrows,
		
		AppearHulk,
		
		AppearPhoenix,
		
		AppearWings,
		
		AppearFlyingfat,

		SniperTutor,
		
		SniperTutor1,

		SniperTutor2,

		RocketmanTutor,

		RocketmanTutor1,

		RocketmanTutor2,

		SaveTower,

		BuyUpgrade,

		CommonUpgradesShop,

		BonusesText,

		ReanimationTutor,

		ReanimationTutor1,

		MassHealTutor,

		FreezeTutor,

		BombingTutor,

		BombingTutor1,

		BossesTutor,

		SkipWaveTutor,

		ShortWayTutor,

		RearmSecond,

		RearmSecond1,
		
		RearmSecond2,
	}
}
