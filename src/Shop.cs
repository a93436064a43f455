/*
 * Drives the shop window: prepares the tabs and the resources panel, forwards bonus selection to
 * the tabs and opens side windows. When the bank is opened from here the shop hides itself and
 * listens for the bank's state change to show itself again.
 */
using UnityEngine;

internal class Shop : MainWindowScript
{
    public ShopTabsController tabsController;

    public GameObject nextButton;

    public tk2dButton closeButton;

    public ResourcesPanel resPanel;

    private WindowPanelController newWindowController;

    public void Init()
    {
        Debug.Log("Shop.Init() =======================================================");
        this.tabsController.Init();
        this.nextButton.SetActive(false);
        this.tabsController.shopElementInfo.buyUpgradeForStarsButton.GetComponent<tk2dSprite>().StopLight();
        // Only the stars and gold panels are enabled; ResourcesPanel.Init subscribes again on
        // every call, so run only one of Init or InitAfterFinish per shop instance.
        resPanel.Init(false, false, true, true);
    }

    public void InitAfterFinish()
    {
        Debug.Log("Shop.InitAfterFinish() =======================================================");
        this.tabsController.Init();
        this.nextButton.SetActive(false);
        this.tabsController.shopElementInfo.buyUpgradeForStarsButton.GetComponent<tk2dSprite>().StopLight();
        resPanel.Init(false, false, true, true);
        // Same setup as Init plus the between-levels open event, which Close pairs with
        // CloseShopBeetweenLevels.
        EventDispatcher.instance.FireEvent(EventTypes.OpenShopBeetweenLevels);
    }

    public void ShowBonus(BonusTypes bonusType)
    {
        this.tabsController.ShowBonus(bonusType);
    }

    public void GetFreeStarsButtonClick()
    {
        WindowManager.instance.OpenWindow(WindowTypes.GetFreeStars);
    }

    public void mCoinButtonClick()
    {
        newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
        if (newWindowController)
        {          
            var bankC = (newWindowController.mainWindowScript as BankController);
            if (bankC != null)
            {
                bankC.Init(1);
            }
            // Kept in the field so SubWindowClosed can unsubscribe from the same controller.
            this.newWindowController.onChangeState += new WindowPanelController.ChangeWindowStateDelegate(SubWindowClosed);            
            this.gameObject.SetActive(false);
        }
    }

    public void SubWindowClosed(bool isOpened, bool isShown)
    {
        // Calls with isOpened true are ignored; on close the shop reappears and stops listening,
        // so a later bank opening adds a fresh subscription.
        if (!isOpened)
        {
            this.gameObject.SetActive(true);
            this.newWindowController.onChangeState -= new WindowPanelController.ChangeWindowStateDelegate(SubWindowClosed);
            return;
        }
    }

    public void Close()
    {
        MouseDispatcher.instance.StartWaitForInputRelease();
        EventDispatcher.instance.FireEvent(EventTypes.CloseShopBeetweenLevels);
    }
}
