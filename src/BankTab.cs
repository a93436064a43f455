/*
 * Represents one bank tab: a tab background plus the BankButtons it shows. Init initialises every
 * button. Show and Hide switch which buttons are active and move the tab background between two
 * sorting depths, so by default a shown tab draws above hidden ones. Click passes the tab to
 * BankTabsController.
 */
using System.Collections.Generic;
using UnityEngine;

class BankTab : BaseBehaviour
{
    public string activeTabSprite;
    public string passiveTabSprite;
    public GameObject tabBack;
    public BankTabsController controller;
    public Vector3 firstElPos;
    public Vector3 offsetPos;
    public ModifiedScrollPanel scroll;
    /// <summary>
    /// Sorting order of the tab background when hidden, with its child sprites and labels one
    /// higher; the defaults put a hidden tab at 2 and 3, below a shown tab at 4 and 5.
    /// </summary>
    public int downDeep = 2;
    public int upDeep = 4;

    public List<BankButton> elements = new List<BankButton>();

    public void Init()
    {
        foreach (var element in elements)
        {
            element.Init();
        }
    }

    public void Show()
    {
        if (GameService.instance.screenUIController != null)
        {
            // Only the tab whose active sprite is "tab_health" brings the lives icon out; any
            // other tab being shown puts it away.
            if (activeTabSprite == "tab_health")
            {
                GameService.instance.screenUIController.lives.GetComponent<ScreenLivesIcon>().Emersion();
            }
            else
            {
                GameService.instance.screenUIController.lives.GetComponent<ScreenLivesIcon>().Immersion();
            }
        }

        foreach (var element in elements)
        {
            // Buttons that are not supply packs are always shown.
            if (element.supplyPackage == BuySupplyPackages.None)
            {
                element.gameObject.SetActive(true);
                continue;
            }

            if (element.IsBonusBought())
            {
                element.gameObject.SetActive(true);
                continue;
            }

            // A locked supply pack unlocks once completed levels reach the descriptor's minLevels.
            // The bought flag is then stored in the profile, so the IsBonusBought check above
            // keeps it visible on later Show calls.
            if (ProfileService.instance.commonData.completedLevels >= GameService.instance.shopDescriptorCollection.GetBonusDescriptor(element.bonusType).minLevels)
            {
                ProfileService.instance.purchasesData.GetBonusItem(element.bonusType).bought = true;
                element.gameObject.SetActive(true);
            }
            else
            {
                element.gameObject.SetActive(false);
            }
        }

        if (activeTabSprite != string.Empty)
        {
            tabBack.GetComponent<tk2dSprite>().SetSprite(activeTabSprite);
        }

        // GetComponentsInChildren also returns the sprite on tabBack itself, so tabBack gets
        // upDeep + 1 here as well; the final line of the method must run after these loops to set
        // it back to upDeep.
        var sprites = tabBack.GetComponentsInChildren<tk2dSprite>();
        foreach (var tSprite in sprites)
        {
            tSprite.SortingOrder = upDeep + 1;
        }

        var labels = tabBack.GetComponentsInChildren<tk2dTextMesh>();
        foreach (var tLabel in labels)
        {
            tLabel.SortingOrder = upDeep + 1;
        }
        // Set tab back to up deeper then action
        tabBack.GetComponent<tk2dSprite>().SortingOrder = upDeep;
    }

    public void Hide()
    {
        foreach (var element in elements)
        {
            // Deactivating a button also stops any DisableButtonForSecond coroutine it is running;
            // BankButton.Init turns the collider back on later.
            element.gameObject.SetActive(false);
        }
        if (passiveTabSprite != string.Empty)
        {
            tabBack.GetComponent<tk2dSprite>().SetSprite(passiveTabSprite);
        }

        var sprites = tabBack.GetComponentsInChildren<tk2dSprite>();
        foreach (var tSprite in sprites)
        {
            tSprite.SortingOrder = downDeep + 1;
        }

        var labels = tabBack.GetComponentsInChildren<tk2dTextMesh>();
        foreach (var tLabel in labels)
        {
            tLabel.SortingOrder = downDeep + 1;
        }
        // Set tab back to down deeper then action
        tabBack.GetComponent<tk2dSprite>().SortingOrder = downDeep;
    }

    public void Click()
    {
        controller.TabClicked(this);
    }
}
