using UnityEngine;

/// <summary>
/// The panel of the buy-tower menu: it opens over a tower place, for that place, without pausing;
/// it registers itself as the TowerTargetPlaceMenu window.
/// </summary>
internal class TargetTowerMenuPanelController : WindowPanelController
{
    private TowerTargetPlace place;

    void Awake()
    {
        gameObject.SetActive(false);
        WindowManager.instance.InitWindow(WindowTypes.TowerTargetPlaceMenu, this);
    }

    public void SetPlace(TowerTargetPlace target)
    {
        place = target;
        cachedTransform.position = target.cachedTransform.position + new Vector3(0, 2000, -2);
        // Then kept over the place as the map camera moves, as the tower menu is.
        GetComponent<ZoomUIAdapter>().mapPosition = target.cachedTransform.position;
    }

    public override void AfterOpen()
    {
    }

    public override void AfterClose()
    {
    }

    public void Close(TowerTargetPlace target)
    {
        if (place == target && isOpened)
        {
            Close();
            place = null;
        }
    }
}
