/*
 * Lines up the active transforms in allChildren one after another: downward, rightward, or in a
 * row centred on local x 0, with each gap set by the child's half-size plus distance. Awake runs
 * Reposition once, and later calls re-read each child's activeSelf. Sizes come from the child's
 * Renderer bounds, else from a BoundsCalculater; a child with neither is not moved.
 */
using UnityEngine;
using System.Collections.Generic;

class Table : BaseBehaviour
{
	public Vector2 nullPoint;
	public List<Transform> allChildren = new List<Transform>();
	/// <summary>
	/// Rebuilt on each Reposition call; a child gets in only if its own activeSelf flag is set,
	/// whatever its parents' state.
	/// </summary>
	private List<Transform> activeChildren = new List<Transform>();
	public float distance;
	public Direction direction;

	public enum Direction 
	{
		Up,
		Left,
		HorizMiddle
	}
	
	void Awake()
	{
		Reposition();
	}

	public void Reposition()
	{
		activeChildren.Clear();
		for( int i = 0; i < allChildren.Count; ++i )
		{
			if(allChildren[i].gameObject.activeSelf)
				activeChildren.Add(allChildren[i]);
		}

		switch(direction)
		{
			case Direction.Up:
				RepositionUp();
				break;
			case Direction.Left:
				RepositionLeft();
				break;
			case Direction.HorizMiddle:
				RepositionHorizMiddle();
				break;
		}
	}

	/// <summary>
	/// Each child's top edge sits on the cursor, which then drops by the child's full height plus
	/// distance. With nullPoint.y 0, half-heights of 1 and distance 0.5, children land at y -1 and
	/// -3.5.
	/// </summary>
	private void RepositionUp()
	{
		float currentY = nullPoint.y;
		for(int i = 0; i < activeChildren.Count; ++i)
		{
			float theY = 0;
			// 有 Renderer 的话优先获取renderer的数据赋值
			if(activeChildren[i].renderer != null)
			{
				theY = activeChildren[i].renderer.bounds.extents.y;
			}
			else 
			{
				BoundsCalculater bounds = activeChildren[i].GetComponent<BoundsCalculater>();
				if(bounds != null)
					theY = bounds.GetBoundsY();
				else
					continue;
			}
			Vector3 pos = activeChildren[i].localPosition;
			pos.y = currentY - theY;
			activeChildren[i].localPosition = pos;
			currentY -= (theY*2f + distance);
		}
	}

	private void RepositionLeft()
	{
		float currentX = nullPoint.x;
		for(int i = 0; i < activeChildren.Count; ++i)
		{
			float theX = 0;
			if(activeChildren[i].renderer != null)
			{
				theX = activeChildren[i].renderer.bounds.extents.x;
			}
			else 
			{
				BoundsCalculater bounds = activeChildren[i].GetComponent<BoundsCalculater>();
				if(bounds != null)
					theX = bounds.GetBoundsX();
				else
					continue;
			}
			Vector3 pos = activeChildren[i].localPosition;
			pos.x = currentX + theX;
			activeChildren[i].localPosition = pos;
			currentX += (theX*2f + distance);
		}
	}

	private void RepositionHorizMiddle()
	{
		float totalLength = 0;
		foreach(Transform child in activeChildren)
		{
			if(child.renderer != null)
			{
				totalLength += child.renderer.bounds.extents.x*2;
			}
			else 
			{
				BoundsCalculater bounds = child.GetComponent<BoundsCalculater>();
				if(bounds != null)
					totalLength += bounds.GetBoundsX()*2;
				else
					continue;
			}
		}
		totalLength += (activeChildren.Count - 1) * distance;
		// Overwrites nullPoint, setting y to 0, so the row is centred on local x 0. Example: two
		// half-widths of 1 and distance 2 give a total of 6, a start of -3, and centres at -2 and
		// 2.
		nullPoint = new Vector2  (-totalLength/2f,0);

		float currentX = nullPoint.x;
		for(int i = 0; i < activeChildren.Count; ++i)
		{
			float theX = 0;
			if(activeChildren[i].renderer != null)
			{
				theX = activeChildren[i].renderer.bounds.extents.x;
			}
			else 
			{
				BoundsCalculater bounds = activeChildren[i].GetComponent<BoundsCalculater>();
				if(bounds != null)
					theX = bounds.GetBoundsX();
				else
					continue;
			}
			Vector3 pos = activeChildren[i].localPosition;
			pos.x = currentX + theX;
			activeChildren[i].localPosition = pos;
			currentX += (theX*2f + distance);
		}
	}
	
}
