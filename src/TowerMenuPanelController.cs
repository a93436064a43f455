/*
 * Keeps the tower-menu window panel next to its tower. It registers itself as the TowerMenu window
 * on Awake, places itself at the tower clamped inside the visible orthographic view, and closes
 * only when asked for the tower it currently shows.
 */
using System;
using UnityEngine;


class TowerMenuPanelController : WindowPanelController
{
	public float[] borderDelta = new float[4];
	private BaseTower tower;
	void Awake()
	{
		// Starts hidden and registers with WindowManager, which opens it later.
		gameObject.SetActive(false);
		WindowManager.instance.InitWindow(WindowTypes.TowerMenu, this);
	}

	public void SetTower(BaseTower _tower)
	{
		tower = _tower;
        float curZ = tower.cachedTransform.position.z;
        // The panel sits 2000 units above the tower in y. The same offset is added to the vertical
        // clamp below, so the bounds apply in that shifted space.
        cachedTransform.position = tower.cachedTransform.position + new Vector3(0, 2000, -2);
        // unitsPerPixel * Screen.height is twice orthographicSize, so size 384 gives a height of 768.
        // borderDelta is ordered left, right, bottom, top.
        float unitsPerPixel = Camera.main.orthographicSize * 2f / Screen.height;
        var realHeight = unitsPerPixel * Screen.height;
        var realWidth = unitsPerPixel * Screen.width;
        Vector3 pos = cachedTransform.position;
        // The bounds are measured around x 0, not the camera position. For example, with
        // orthographicSize 384 and a 1024×768 screen, x is held within -512 + borderDelta[0] and
        // 512 - borderDelta[1].
        pos.x = Math.Max(pos.x, -realWidth / 2 + borderDelta[0]);
        pos.x = Math.Min(pos.x, realWidth / 2 - borderDelta[1]);
        pos.y = Math.Max(pos.y, -realHeight / 2 + borderDelta[2] + 2000);
        pos.y = Math.Min(pos.y, realHeight / 2 - borderDelta[3] + 2000);
        // Restores the tower's z, which replaces the -2 offset applied above.
        pos.z = curZ;
        cachedTransform.position = pos;
		GetComponent<ZoomUIAdapter>().mapPosition = tower.cachedTransform.position;
	}

	public override void BeforeOpen()
	{
		// Closes the panel, if it was showing a tower, and forgets that tower.
		if (tower != null)
		{
			Close();
			tower = null;
		}
	}

	public override void AfterOpen()
	{
	}

	public override void AfterClose()
	{
	}

	/// <summary>
	/// Closes only for the tower currently shown, so a close request for another tower is ignored.
	/// </summary>
	public void Close(BaseTower _tower)
	{
		if (tower == _tower)
		{
			Close();
			tower = null;
		}
	}
}
