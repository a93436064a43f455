/*
 * Sets up one upgrade button in a shop tab. Its icon, level text and border change with how many
 * levels of its upgrade type are bought and with whether the upgrade before it is owned. A click
 * is passed to the owning tab only when the element is nearly fully faded in, unless the click is
 * forced. After a purchase, ReInit refreshes every element of the tab and selects this one again.
 */
using UnityEngine;

class ShopUpgradeElement : ShopBuyElement
{
    public tk2dTextMesh level;
    public tk2dSprite border;

    public UpgradeTypes upgradeType;

    public string enableBorderSpriteName;
    public string disableBorderSpriteName;


    public string[] backName = new string[] { "ShopIcon_turquoise", "ShopIcon_green", "ShopIcon_Yellow", "ShopIcon_purple" };
    public string[] generationStrapSpriteNames = new string[] { "panel_towers_6", "panel_towers_0", "panel_towers_2", "panel_towers_4" };
    public tk2dSprite previousArrow;

    public string particleName;
    public Vector3 particlePos;
    private tk2dSprite thisSprite;

    private void InitSpriteNames ()
    {
        // Records the icon's starting sprite as the enabled look only while enableSpriteName is
        // empty, before Init can switch the icon to the disabled sprite.
        enableSpriteName = icon.CurrentSprite.name;
        disableSpriteName = "ShopIcon_green_gray";
    }

    public override void Init()
    {
        if (enableSpriteName == string.Empty)
        {
            InitSpriteNames();
        }

        thisSprite = GetComponent<tk2dSprite>();

        // Gets the next purchase for this type. When it is already bought, every level is owned.
        PurchaseItem item = ProfileService.instance.purchasesData.GetNextPurchaseItem(upgradeType);
        UpgradeDescriptor descr=item.GetDescriptor();

        if (level != null)
        {
            if (item.bought)
            {
                level.text = "3/3";
                thisSprite.SetSprite (backName[3]);
            }
            else
            {
                // Shows the number of levels owned. For example, if the next level casts to 2, the
                // text reads "1/3" and backName[1] is used, so the cast value must be between 1
                // and 4 to index backName.
                level.text = ((int) descr.upgradeLevel - 1).ToString() + "/3";
                thisSprite.SetSprite(backName[(int)descr.upgradeLevel - 1]);
            }
        }


        if (EnableThis())
        {
            border.SetSprite(enableBorderSpriteName);
            if (previousArrow != null)
            {
                previousArrow.color = new Color(1F, 1F, 1F, 1F);
            }
            // When enabled, the effect is attached under this element at particlePos, so it moves
            // with the element.
            if (particleName != string.Empty)
            {
                GameObject particle = GameService.instance.effectManager.PlayEffect(particleName);
                if (particle != null)
                {
                    particle.transform.parent = cachedTransform;
                    particle.transform.localPosition = particlePos;
                }
            }
        }
        else
        {
            icon.SetSprite (disableSpriteName);
            border.SetSprite(disableBorderSpriteName);
            if (previousArrow != null)
            {
                previousArrow.color = new Color(0.52734375F, 0.63671875F, 0.51171875F, 1F);
            }
        }


        // Runs last, after the sprite names and looks above are set.
        base.Init();
    }

    public override void ReInit()
    {
        // Refreshes every element, because a purchase here can unlock the next upgrade in the
        // chain through EnableThis.
        foreach(ShopBuyElement item in tab.elements)
        {
            item.Init();
        }

        Click();

        GameObject particle = GameService.instance.effectManager.PlayEffect("shop_stars_effect");
    }

    private bool EnableThis()
    {
        // The lock depends on the Level_1 descriptor's previous entry: with no previous entry the
        // element is always enabled, otherwise it is enabled only once that previous purchase is
        // bought.
        UpgradeDescriptor upgrade = GameService.instance.shopDescriptorCollection.GetUpgradeDescriptor (upgradeType, UpgradeLevels.Level_1);
        
        if (upgrade.previous == null)
        {
            return true;
        }

        return ProfileService.instance.purchasesData.GetPurchaseItem(upgrade.previous.type,upgrade.previous.upgradeLevel).bought;
    }

    public override void Click ()
    {
        tk2dBaseSprite sprite = gameObject.GetComponent<tk2dBaseSprite>();
        if (sprite != null)
        {
            // Treats the element as clickable only when it is almost fully shown, which ignores
            // clicks while the tab is fading or closed.
            if (sprite.color.a > 0.9F)
            {
                tab.UpgradeElementClicked(this);
            }
        }
        else
        {
            tab.UpgradeElementClicked(this);
        }
    }

    public override void Click (bool forseUpdate)
    {
        // A forced click, as sent by ShopTab.Click, skips the alpha check.
        if (forseUpdate)
        {
            tab.UpgradeElementClicked(this);
        }
        else
        {
            tk2dBaseSprite sprite = gameObject.GetComponent<tk2dBaseSprite>();
            if (sprite != null)
            {
                if (sprite.color.a > 0.9F)
                {
                    tab.UpgradeElementClicked(this);
                }
            }
            else
            {
                tab.UpgradeElementClicked(this);
            }
        }

    }
}
