/*
 * Lays out scroll elements in a grid of `rows` rows instead of a single line, filling each column
 * top to bottom before starting the next. It hides the base `AddElement` with `new`, so only calls
 * made through a `ModifiedScrollPanel` reference reach it. It does not resize the collider as the
 * base method does.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

class ModifiedScrollPanel : ScrollPanel
{
	public float distanceY;
	public int rows = 1;
	
	public new void AddElement(Transform element, List<MouseEventReceiver> receivers = null)
	{
		Debug.Log("Modified method");
        element.parent = cachedTransform;

        var pos = element.localPosition;
		switch (direction)
		{
			case ScrollDirection.Horizontal:							
				// Integer division picks the column and the remainder picks the row: with rows 2,
				// the fourth element (Count 3) goes to x = distance, y = distanceY.
				pos = new Vector3(elements.Count / rows * distance, distanceY * (elements.Count % rows), 0f);
				if (pointsParent != null)
				{
					var pointObject = UnityEngine.Object.Instantiate(Resources.Load(pointPrefabName)) as GameObject;
					pointObject.transform.parent = pointsParent;
					points.Add(pointObject.transform);
					mapPoints.Add(pointObject.GetComponent<MapPoint>());
					for (int i = 0; i < points.Count; i++)
					{
						var point = points[i];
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

}
