using UnityEngine;

/// <summary>
/// The panel of the buy-tower menu: it opens over a tower place, for that place, without pausing.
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
