/*
 * Runs a horizontal carousel that scrolls by moving its own transform, so an element is centred
 * when its local x plus the panel's local x is zero. Drag events from `mouseEventReceiver`, wired
 * in `Awake`, and from any extra receivers feed the holding handlers. `MouseUpHandler` picks a
 * target element and starts the `MoveTo` coroutine. `UpdatePoints` highlights the matching page
 * marker, and `lastIndex` carries the last highlighted index back into the next snap decision.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

class ScrollPanel : BaseBehaviour
{
	/// <summary>
	/// Extra receivers whose handlers `Clear` unsubscribes.
	/// </summary>
	protected List<MouseEventReceiver> _additReceivers;

	private List<MapPoint> _mapPoints;
	private List<Transform> _points;

	public Camera camera;
	private readonly List<Transform> _elements = new List<Transform>();

	public ScrollDirection direction;
	public float distance;
	private bool holding;
	public MouseEventReceiver mouseEventReceiver;

	private bool moving;
	public float percentToMove;

	public float pointDistance;
	public string pointPrefabName;
	public Transform pointsParent;
	private Vector3 previousPoint;
	public float slowlyDistance;
	private Vector3 startPoint;
	public float timeToPoint;
	/// <summary>
	/// Index last passed to `UpdatePoints(int)`. It starts at -1, so no element gets the snap bias
	/// before the first highlight.
	/// </summary>
	private int lastIndex = -1;

	public List<Transform> elements
	{
		get { return _elements; }
	}

	public List<MouseEventReceiver> additReceivers
	{
		get
		{
			if (_additReceivers == null)
			{
				_additReceivers = new List<MouseEventReceiver>();
			}
			return _additReceivers;
		}
	}

	public List<Transform> points
	{
		get
		{
			if (_points == null)
			{
				_points = new List<Transform>();
			}
			return _points;
		}
	}

	public List<MapPoint> mapPoints
	{
		get
		{
			if (_mapPoints == null)
			{
				_mapPoints = new List<MapPoint>();
			}
			return _mapPoints;
		}
	}

	private void Awake ()
	{
		mouseEventReceiver.onHoldingBegin += HoldingBeginHandler;
		mouseEventReceiver.onHolding += HoldingHandler;
		mouseEventReceiver.onUp += MouseUpHandler;
	}

	public void AddElement (Transform element, List<MouseEventReceiver> receivers = null)
	{
		element.parent = cachedTransform;

		Vector3 pos = element.localPosition;
		switch (direction)
		{
			case ScrollDirection.Horizontal:
				// Elements sit at multiples of distance: with distance 500, the third element
				// (Count 2) goes to x 1000.
				pos = new Vector3(elements.Count * distance, 0f, 0f);
				(collider as BoxCollider).size = new Vector3((elements.Count + 4) * distance, camera.orthographicSize * 2, 1f);
				(collider as BoxCollider).center = new Vector3(pos.x / 2, 0f, 0f);
				if (pointsParent != null)
				{
					var pointObject = UnityEngine.Object.Instantiate(Resources.Load(pointPrefabName)) as GameObject;
					pointObject.transform.parent = pointsParent;
					points.Add(pointObject.transform);
					mapPoints.Add(pointObject.GetComponent<MapPoint>());
					for (int i = 0; i < points.Count; i++)
					{
						var point = points[i];
						// Markers are re-centred around pointsParent on every add: three markers
						// with pointDistance 20 land at -20, 0 and 20.
						point.localPosition = new Vector3(- (points.Count - 1) * pointDistance / 2 + pointDistance * i, 0f, 0f);
					}
				}
				break;
		}
		element.localPosition = pos;
		elements.Add(element);

		if (receivers != null) {
			if(additReceivers != null) {
				_additReceivers = receivers;
			}
			foreach (var rec in receivers) {
				rec.onHoldingBegin += HoldingBeginHandler;
				rec.onHolding += HoldingHandler;
				rec.onUp += MouseUpHandler;
			}
			
		}
		
	} 

	/// <summary>
	/// `Object.Destroy` takes effect at the end of the frame, so `childCount` stays fixed during
	/// the loop and indexing every child by i reaches all of them.
	/// </summary>
	public void Clear()
	{
		elements.Clear();
		foreach (var point in points)
		{
			UnityEngine.Object.Destroy(point.gameObject);
		}
		points.Clear();
		for (int i = 0; i < cachedTransform.childCount; i++)
		{
			var child = cachedTransform.GetChild(i);
			UnityEngine.Object.Destroy(child.gameObject);
		}
		mapPoints.Clear();

		// Handlers are removed, but the receiver list itself is kept.
		foreach (var rec in additReceivers) {
			rec.onHoldingBegin -= HoldingBeginHandler;
			rec.onHolding -= HoldingHandler;
			rec.onUp -= MouseUpHandler;
		}
	}

	/// <summary>
	/// Clearing `moving` ends any running `MoveTo` loop when it next resumes, so a new drag takes
	/// over from a snap in progress.
	/// </summary>
	protected void HoldingBeginHandler (Vector3 pos)
	{
		startPoint = pos;
		previousPoint = pos;
		moving = false;
		holding = true;
	}

	/// <summary>
	/// Adds the pointer's x delta to the panel, clamped so the first and last elements can reach
	/// the centre and no further: for three elements 100 apart, panel x stays within [-200, 0].
	/// </summary>
	protected void HoldingHandler (Vector3 pos)
	{
		if (elements.Count > 0 && holding && pos.x != previousPoint.x)
		{
			var newPosition = cachedTransform.localPosition;
            if (cachedTransform.localPosition.x + pos.x - previousPoint.x < -elements[elements.Count - 1].localPosition.x)
			{
                newPosition.x = -elements[elements.Count - 1].localPosition.x;
			}
			else if (cachedTransform.localPosition.x + pos.x - previousPoint.x > elements[0].localPosition.x)
			{
                newPosition.x = elements[0].localPosition.x;
			}
			else
			{
                newPosition.x += pos.x - previousPoint.x;
			}
			cachedTransform.localPosition = newPosition;
			previousPoint = pos;
		}
		// Markers are refreshed on every holding event, even when nothing moved.
		UpdatePoints();
	}

	/// <summary>
	/// Chooses the snap target on release. If the panel is past either end, that end element wins.
	/// Otherwise the nearest element wins, with the last highlighted element's distance divided by
	/// `percentToMove`. For example, with percentToMove 0.25, the current element 30 away scores
	/// 120, so a neighbour 70 away is chosen.
	/// </summary>
	protected void MouseUpHandler (Vector3 pos)
	{
		holding = false;
		float minDistance = float.MaxValue;
		Transform closestElement = null;
		int closestIndex = 0;
		if (elements.Count > 0)
		{
			if (elements[elements.Count - 1].localPosition.x < -cachedTransform.localPosition.x)
			{
				closestElement = elements[elements.Count - 1];
				closestIndex = elements.Count - 1;
			}
			if (elements[0].localPosition.x > -cachedTransform.localPosition.x)
			{
				closestElement = elements[0];
				closestIndex = 0;
			}
		}

		if (closestElement == null)
		{
			for (int i = 0; i < elements.Count; i++)
			{
				var element = elements[i];
				float distanceToElement = Math.Abs(element.localPosition.x + cachedTransform.localPosition.x);
                if (i == lastIndex)
				{
					distanceToElement /= percentToMove;
				}

				if (distanceToElement < minDistance)
				{
					closestElement = element;
					closestIndex = i;
					minDistance = distanceToElement;
				}
			}
		}

		if (closestElement != null)
		{
			// Targets -x so that the chosen element lands at the panel's origin.
			StartCoroutine(MoveTo(-closestElement.localPosition.x));
			UpdatePoints(closestIndex);
		}
	}

	/// <summary>
	/// Starts at a speed that would cover the gap in `timeToPoint`. Whenever the next step would
	/// fall inside the slow zone (initially 10% of the gap), it halves both the speed and the zone,
	/// and it stops once speed falls below 1 unit per second. Example: a gap of -300 with
	/// timeToPoint 0.5 gives speed -600 and a slow zone of 30.
	/// </summary>
	IEnumerator MoveTo (float end)
	{
		var distanceToMove = end - cachedTransform.localPosition.x;
		var speed = distanceToMove / timeToPoint;
		moving = true;
		var curSlowlyDistance = Math.Abs(distanceToMove * 0.1f);
        while (moving)
		{
            var nextPosition = cachedTransform.localPosition.x + speed * Time.deltaTime;
			while (Math.Abs(end - nextPosition) < curSlowlyDistance)
			{
				speed /= 2;
				curSlowlyDistance /= 2;
			}
			cachedTransform.Translate(speed * Time.deltaTime, 0f, 0f);
			if (Math.Abs(speed) < 1f)
			{
				moving = false;
			}
			UpdatePoints();
			yield return null;
		}
	}

	public void UpdatePoints ()
	{
		float min = float.MaxValue;
		Transform currentElement = null;
		int index = 0;
		var lastElementIndex = elements.Count - 1;
		if (lastElementIndex < 0)
		{
			return;
		}
		if (elements[lastElementIndex].localPosition.x < -cachedTransform.localPosition.x)
		{
			currentElement = elements[lastElementIndex];
			index = lastElementIndex;
		}
		if (elements[0].localPosition.x > -cachedTransform.localPosition.x)
		{
			currentElement = elements[0];
			index = 0;
		}
		for (int i = 0; i < elements.Count; i++)
		{
			var element = elements[i];
			float distanceToElement = Math.Abs(element.localPosition.x + cachedTransform.localPosition.x);
			if (distanceToElement < min)
			{
				currentElement = element;
				index = i;
				min = distanceToElement;
			}
		}
		// Markers change only when an element is close to centre: with distance 100 and
		// percentToMove 0.3, within 30 units.
		if (min < distance * percentToMove && currentElement != null)
		{
			UpdatePoints(index);
		}
	}

	/// <summary>
	/// Exactly one marker is switched on, the one at `index`. An index outside the range switches
	/// all of them off.
	/// </summary>
	public void UpdatePoints(int index)
	{
		lastIndex = index;
		for (int i = 0; i < mapPoints.Count; i++) 
		{
			mapPoints[i].Switch(i == index);
		}
	}

	/// <summary>
	/// The translation is relative to the current position, so the element ends up centred only if
	/// the panel starts at local x 0.
	/// </summary>
	public void GoToIndex (int index)
	{
		cachedTransform.Translate(-elements[index].localPosition.x, 0f, 0f);
		UpdatePoints(index);
	}
}
