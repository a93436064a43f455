/*
 * Shows one castle upgrade in the shop tab. Init reads the next castle item for upgradeType from
 * the profile's purchase data to set the level text and background sprite. It then colors or grays
 * the icon depending on whether the upgrade's prerequisite is bought. ReInit refreshes every
 * element of the tab, then selects this one through the tab.
 */
using System;
using UnityEngine;


internal class ShopCastleElement : ShopBuyElement
{
    public tk2dTextMesh level;
    public tk2dSprite border;
    public CastleUpgrades upgradeType;
    public string enableBorderSpriteName;
    public string disableBorderSpriteName;
    public string[] backName = new string[] { "ShopIcon_turquoise", "ShopIcon_turquoise", "ShopIcon_turquoise", "ShopIcon_turquoise", "ShopIcon_turquoise", "ShopIcon_turquoise" };
    public string finisher;
    public string additString;

    private void InitSpriteNames()
    {
        this.enableSpriteName = this.icon.CurrentSprite.name;
        this.disableSpriteName = this.enableSpriteName + "_gray";
    }

    public override void Init()
    {
        // Names are derived only while enableSpriteName is empty, so later Init calls keep the
        // colored name even after the icon shows the gray sprite.
        if (this.enableSpriteName == string.Empty)
            this.InitSpriteNames();
        CastleItem nextCastleItem = ProfileService.instance.purchasesData.GetNextCastleItem(this.upgradeType);
        CastleDescriptor descriptor = nextCastleItem.GetDescriptor();
        tk2dSprite backSprite = this.GetComponent<tk2dSprite>();
        if (this.level != null)
        {
            // A bought next item means the upgrade is complete, so full progress is shown.
            if (nextCastleItem.bought)
            {
                this.level.text = "5/5";
                backSprite.SetSprite(this.backName[3]);
            }
            else
            {
                // For example, a level whose int value is 3 gives "2/5" and backName[2]; values
                // must be 1 to 6 to index backName.
                this.level.text = ((int)descriptor.level - 1).ToString() + "/5";
                backSprite.SetSprite(this.backName[(int)descriptor.level - 1]);
            }
        }
        if (this.EnableThis())
            this.icon.SetSprite(this.enableSpriteName);
        else
            this.icon.SetSprite(this.disableSpriteName);
        base.Init();
        
    }

    public override void ReInit()
    {
        // Refreshes all elements before Click, so they show current purchases when this one is
        // selected.
        foreach (ShopBuyElement element in this.tab.elements)
            element.Init();
        this.Click();
        GameObject particle = GameService.instance.effectManager.PlayEffect("shop_stars_effect");
        
    }

    private bool EnableThis()
    {
        CastleDescriptor castleDescriptor = GameService.instance.shopDescriptorCollection.GetCastleDescriptor(this.upgradeType, UpgradeLevels.Level_1);
        // Enabled when the Level_1 descriptor has no previous item, or when that previous item is
        // bought.
        return castleDescriptor.previous == null || ProfileService.instance.purchasesData.GetCastleItem(castleDescriptor.previous.type, castleDescriptor.previous.level).bought;
    }

    public override void Click()
    {
        this.tab.CastleElementClicked(this);
    }
}
