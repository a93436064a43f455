/*
 * Represents one bonus entry in the shop tab: shows its icon, price, owned count and level when
 * the bonus is available, or a disabled icon otherwise, and reports clicks to its tab.
 * Availability comes from EnableThis, the same test ShopElementInfo uses.
 */
using UnityEngine;

internal class ShopBonusElement : ShopBuyElement
{
    public BonusTypes bonusType;

    public tk2dTextMesh priceLabel;

    public tk2dTextMesh countLabel;

    public tk2dTextMesh levelLabel;

    public string particleName;

    public Vector3 particlePos;

    public override void Init()
    {
        if (EnableThis())
        {
            this.icon.SetSprite(this.enableSpriteName);
            this.priceLabel.gameObject.SetActive(true);
            this.countLabel.gameObject.SetActive(true);
            this.levelLabel.gameObject.SetActive(true);
            this.countLabel.text = ProfileService.instance.purchasesData.GetBonusItem(this.bonusType).count.ToString();
            this.priceLabel.text = GameService.instance.shopDescriptorCollection.GetBonusDescriptor(this.bonusType).price.ToString();
            // The stored level is zero-based, so _level 0 is shown as 1.
            levelLabel.text = (ProfileService.instance.purchasesData.GetBonusItem(bonusType)._level + 1).ToString();
            // An empty particleName means no effect; the effect is parented to this element so it
            // follows it.
            if (this.particleName != string.Empty)
            {
                GameObject go = GameService.instance.effectManager.PlayEffect(this.particleName);
                if (go != null)
                {
                    go.transform.parent = this.cachedTransform;
                    go.transform.localPosition = this.particlePos;
                }
            }
        }
        else
        {
            this.icon.SetSprite(this.disableSpriteName);
            this.priceLabel.gameObject.SetActive(false);
            this.countLabel.gameObject.SetActive(false);
            this.levelLabel.gameObject.SetActive(false);
        }
        base.Init();
    }

    public override void ReInit()
    {
        // After a purchase every element of the tab is redrawn, then this one is clicked again so
        // the tab pointer and info panel show the new state.
        foreach (ShopBuyElement e in this.tab.elements)
        {
            e.Init();
        }
        this.Click();
        base.ReInit();
        GameObject go = GameService.instance.effectManager.PlayEffect("shop_icons_effect");
        if (go != null)
        {
            // Placed 0.5 lower on z than the element, in world space and not parented, so it stays
            // where it started.
            go.transform.position = this.cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }

    public override void Click()
    {
        tab.BonusElementClicked(this);
    }
    
    private bool EnableThis()
    {
        BonusDescriptor descr = GameService.instance.shopDescriptorCollection.GetBonusDescriptor(this.bonusType);
        // True when enough levels are completed or the bonus was bought once, which unlocks it
        // even below minLevels.
        return (ProfileService.instance.commonData.completedLevels >= descr.minLevels ||
            ProfileService.instance.purchasesData.GetBonusItem(descr.type).bought);
    }
}
