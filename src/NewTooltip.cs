/*
 * Places a tutorial tooltip so that one of its attention points sits on a given world position and
 * keeps it inside the camera's initial view. Open picks a starting align through
 * SwitchAttentionPoint, which shows that point's parent and hides every other one.
 * SetAttentionPoint then moves the whole tooltip so the chosen point lands on the target. If a
 * checked point falls outside the view, it picks a new align from the target's side and the
 * offending point's height, and moves the tooltip again. The tooltip destroys itself on the next
 * mouse down or on any UI button press event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class NewTooltip : BaseBehaviour {
	public static float TOWER_OFFSET = 45;
	public static float BUTTON_OFFSET = 25;

	public tk2dTiledSprite centerPart;
	public tk2dSprite leftPart;
	public tk2dSprite rightPart;
	public tk2dTextMesh label;
	public BaseTutorial tutorial;
	/// <summary>
	/// Distance from each point's parent to the point itself, added to arrowOffset in
	/// SwitchAttentionPoint.
	/// </summary>
	public float pointsParentOffset = 80;
	/// <summary>
	/// Indexed by the integer value of Tooltip.ArrowPos, so its order must match that enum and
	/// arrowDirections.
	/// </summary>
	public GameObject[] points;

	public string clickPlay;
	public string clickToRepair;
	public string clickToUpgrade;
	public string saveTowerText;
	public string buyUpgradeText;
	public string bonusesText;

	[HideInInspector]
	public float arrowOffset;

	private GameObject currentAttentionPoint;
	private Tooltip.ArrowPos currentArrowAlign;
	private Tooltip.ArrowPos prevArrowAlign;
	private bool wasSwitched;



	private GameObject GetAttentionPoint(Tooltip.ArrowPos arrowAlign) {
		return points[(int)arrowAlign];
	}

	/// <summary>
	/// Unit push direction for each align, indexed by the ArrowPos integer value. With
	/// pointsParentOffset 80 and arrowOffset 0, the first align's point is placed 80 units above
	/// its parent.
	/// </summary>
	private List<Vector3> arrowDirections = new List<Vector3>() {
		new Vector3(0, 1, 0),
		new Vector3(0, 1, 0),
		new Vector3(0, -1, 0),
		new Vector3(0, -1, 0),
		new Vector3(1, 0, 0),
		new Vector3(-1, 0, 0)
	};

	private Dictionary<Tooltip.ArrowPos, Tooltip.ArrowPos> arrowSwitch = new Dictionary<Tooltip.ArrowPos, Tooltip.ArrowPos>() {
		{ Tooltip.ArrowPos.Left, Tooltip.ArrowPos.Right },
		{ Tooltip.ArrowPos.Right, Tooltip.ArrowPos.Left }
	};

	/* Tootlip "isIn" method analog specially for
	 * 6 attention points in the corners of the tooltip */
	private bool IsTootlipAlignRight(Tooltip.ArrowPos checkedAlign, Vector3 attentionPos) {
		// Trial placement: the tooltip is moved so the checked point lands on attentionPos, only
		// horizontal bounds are tested, and the original position is restored before returning, so
		// the call leaves nothing moved.
		var initPos = cachedTransform.position;
		var attentionPoint = GetAttentionPoint(checkedAlign);
		// Offset from the point to the tooltip origin. Tooltip at (10,0) and point at (4,2) give
		// vec (6,-2); target (0,0) then puts the tooltip at (6,-2) and the point exactly on (0,0).
		var vec = cachedTransform.position - attentionPoint.transform.position;
		cachedTransform.position = attentionPos + vec;

		bool result = true;
		var initOrthoSize = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics.GetInitOrthoSize();
		// Half-width of the view from the initial ortho size. Size 384 and aspect 1.5 mean every
		// point must stay within x of ±576.
		var areaXSize = initOrthoSize * Camera.main.aspect;
		// Checks the points for enum values 0 through Left inclusive.
		for (int i = 0; i <= (int)Tooltip.ArrowPos.Left; ++i) {
			var align = (Tooltip.ArrowPos)i;
			var attPoint = GetAttentionPoint(align);
			if (attPoint.transform.position.x < -areaXSize || attPoint.transform.position.x > areaXSize) {
				result = false;
				break;
			}
		}

		cachedTransform.position = initPos;

		return result;
	}

	private bool posIsCorrected;
	public void SetAttentionPoint(Vector3 attentionPos) {
		// Needs currentAttentionPoint, so SwitchAttentionPoint must run first, as Open does.
		var vec = cachedTransform.position - currentAttentionPoint.transform.position;
		cachedTransform.position = attentionPos + vec;

		posIsCorrected = true;

		var initOrthoSize = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics.GetInitOrthoSize();
		var areaXSize = initOrthoSize * Camera.main.aspect;
		for (int i = 0; i <= (int)Tooltip.ArrowPos.Left; ++i) {
			var align = (Tooltip.ArrowPos)i;
			var attPoint = GetAttentionPoint(align);

			var point = attPoint.transform.position;
			if (point.y > 1000) {
				point -= new Vector3(0, 2000, 0);
			}

			// The first point outside the view triggers a single realignment; after the break the
			// new placement is not checked again.
			if (point.x < -areaXSize || point.x > areaXSize || point.y < -initOrthoSize || point.y > initOrthoSize) {
				prevArrowAlign = currentArrowAlign;
				// The side comes from the target's x sign, but the height band comes from the
				// offending point's y. With ortho size 384, a point at y 300 is outside the middle
				// band (±192) and above zero, so a right-side target gets TopRight.
				if (attentionPos.x > 0) {
					if (Mathf.Abs(point.y) < initOrthoSize * 0.5f) {
						align = Tooltip.ArrowPos.Right;
					}
					else {
						if (point.y > 0) {
							align = Tooltip.ArrowPos.TopRight;
						}
						else {
							align = Tooltip.ArrowPos.BottomRight;
						}
					}
				}
				else {
					if (Mathf.Abs(point.y) < initOrthoSize * 0.5f) {
						align = Tooltip.ArrowPos.Left;
					}
					else {
						if (point.y > 0) {
							align = Tooltip.ArrowPos.TopLeft;
						}
						else {
							align = Tooltip.ArrowPos.BottomLeft;
						}
					}
				}
				SwitchAttentionPoint(align);

				// Re-anchor, because the newly chosen point has a different offset from the
				// tooltip origin.
				vec = cachedTransform.position - currentAttentionPoint.transform.position;
				cachedTransform.position = attentionPos + vec;

				break;
			}
		}
	}

	private void SwitchAttentionPoint(Tooltip.ArrowPos arrowAlign) {
		currentArrowAlign = arrowAlign;

		var point = GetAttentionPoint(arrowAlign);
		currentAttentionPoint = point;
		point.transform.parent.gameObject.SetActive(true);

		var parent = point.transform.parent.gameObject;
		// The position is recomputed on every switch, so a changed arrowOffset only applies at the
		// next switch.
		currentAttentionPoint.transform.position = parent.transform.position + ((arrowDirections[(int)arrowAlign]) * (pointsParentOffset + arrowOffset));

		// Only the chosen point's parent stays active.
		foreach (var other in points) {
			if (other != currentAttentionPoint) {
				other.transform.parent.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Switch must come before SetAttentionPoint, which reads currentAttentionPoint.
	/// </summary>
	public void Open(Tooltip.ArrowPos arrowAlign, Tooltip.TextType textType, Vector3 attentionPos) {
		posIsCorrected = false;
		label.wordWrapWidth = 40000;

		SwitchAttentionPoint(arrowAlign);
		SetAttentionPoint(attentionPos);

		// The text key is the enum member's name.
		label.text = LanguageDispatcher.instance.GetString(textType.ToString());

		// Close is removed from this event again in Close and CloseByCompleted.
		MouseDispatcher.instance.onMouseDown += Close;
		frameAfterOpen = 0;
	}

	public void Open(Tooltip.ArrowPos arrowAlign, Tooltip.TextType textType, Vector3 attentionPos, BaseTutorial tutor) {
		tutorial = tutor;
		Open(arrowAlign, textType, attentionPos);
	}

	/// <summary>
	/// Update advances this from 0 after Open until it reaches 2, then sets it back to -1.
	/// </summary>
	private int frameAfterOpen = -1;

	public void Update() {
		if (frameAfterOpen >= 0) {
			frameAfterOpen++;

			if (frameAfterOpen == 2) {
				frameAfterOpen = -1;
			}
		}
	}

	/// <summary>
	/// Subscribed only while enabled, so presses are ignored when the object is inactive.
	/// </summary>
	private void OnEnable() {
		EventDispatcher.instance.Subscribe(EventTypes.UIButtonPressed, OnUIButtonPressed);
	}

	private void OnDisable() {
		EventDispatcher.instance.Unsubscribe(EventTypes.UIButtonPressed, OnUIButtonPressed);
	}

	private void OnUIButtonPressed() {
		Close(0, Vector3.zero, null);
	}

	/// <summary>
	/// Signature matches the mouse-down handler; its arguments are ignored. The tutorial is
	/// notified before the object is destroyed.
	/// </summary>
	public void Close(int but, Vector3 pos, MouseEventReceiver rec) {
		Debug.Log("tooltip.Close()");

		if (tutorial != null) {
		    tutorial.CloseTip();
		}

		MouseDispatcher.instance.onMouseDown -= Close;

		if (gameObject != null) {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Same teardown as Close but without notifying the tutorial.
	/// </summary>
	public void CloseByCompleted() {
		MouseDispatcher.instance.onMouseDown -= Close;
		Destroy(gameObject);
	}
}
