/*
 * Keeps the pointer 6 units left of and 6 above the selected bonus icon: the first element's on
 * show, so the tab needs at least one element.
 */
using UnityEngine;

internal class BonusShopTab : ShopTab
{
    public Transform pointer;

    public override void CustomShow()
    {
        this.pointer.position = this.elements[0].icon.transform.position + new Vector3(-6, 6, 0);
        base.CustomShow();
    }
    public override void BonusElementClicked(ShopBonusElement clickedElement)
    {
        this.pointer.position = clickedElement.icon.transform.position + new Vector3(-6, 6, 0);
        base.BonusElementClicked(clickedElement);
    }
}
