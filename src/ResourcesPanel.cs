/*
 * Shows up to four resource counters and keeps them in step with the profile. Init picks which
 * panels are visible, sets each label from ProfileService and subscribes the money, stars and gold
 * handlers only for visible panels. The health handler is subscribed in Awake for every instance,
 * whatever Init later decides. Except for health, the handlers ignore their argument and reread
 * the profile, and every handler skips a label whose object is inactive. OnDestroy removes
 * subscriptions using the flags Init stored, and the two click methods open bank windows.
 */
using System;
using UnityEngine;

internal class ResourcesPanel : MonoBehaviour
{
    public GameObject healthPanel;

    public GameObject moneyPanel;

    public GameObject goldPanel;

    public GameObject mCoinPanel;

    public CounterLabel healthLabel;
    public CounterLabel moneyLabel;
    public CounterLabel goldLabel;
    public CounterLabel mCoinLabel;

    /// <summary>
    /// Set only by Init; until then all four are false, so UpdateLabels does nothing and OnDestroy
    /// removes only the health handler.
    /// </summary>
    private bool hasHealthPanel;
    private bool hasMoneyPanel;
    private bool hasGoldPanel;
    private bool hasMCoinPanel;

    /// <summary>
    /// Each call subscribes the money, stars and gold handlers again, so call it once per instance.
    /// The flags stored here also decide which of those OnDestroy unsubscribes.
    /// </summary>
    public void Init(bool _hasHealthPanel, bool _hasMoneyPanel, bool _hasGoldPanel, bool _hasMCoinPanel)
    {
        hasHealthPanel = _hasHealthPanel;
        hasMoneyPanel = _hasMoneyPanel;
        hasGoldPanel = _hasGoldPanel;
        hasMCoinPanel = _hasMCoinPanel;

        if (hasHealthPanel)
        {
            this.healthPanel.SetActive(true);
            // Without current level data the health and money labels keep their text; the stars
            // and gold labels read commonData and are always counted.
            if (ProfileService.instance.currentLevelData != null)
            {
                this.healthLabel.Count(ProfileService.instance.currentLevelData.lives);
            }
        }
        else
        {
            this.healthPanel.SetActive(false);
        }

        if (hasMoneyPanel)
        {
            this.moneyPanel.SetActive(true);
            CommonEvents.GameMoneyChanged += new CommonEvents.GameMoneyChangedDelegate(this.OnMoneyChanged);
            if (ProfileService.instance.currentLevelData != null)
            {
                this.moneyLabel.Count(ProfileService.instance.currentLevelData.money);
            }
        }
        else
        {
            this.moneyPanel.SetActive(false);
        }

        if (hasGoldPanel)
        {
            this.goldPanel.SetActive(true);
            CommonEvents.StarsMoneyChanged += new CommonEvents.StarsMoneyChangedDelegate(this.OnGoldChanged);
            this.goldLabel.Count(ProfileService.instance.commonData.stars);
        }
        else
        {
            this.goldPanel.SetActive(false);
        }

        if (hasMCoinPanel)
        {
            this.mCoinPanel.SetActive(true);
            CommonEvents.GoldMoneyChanged += new CommonEvents.GoldMoneyChangedDelegate(this.OnMCoinChanged);
            this.mCoinLabel.Count(ProfileService.instance.commonData.gold);
        }
        else
        {
            this.mCoinPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike the other handlers this one shows the value it is passed, and it is hooked up in
    /// Awake regardless of hasHealthPanel.
    /// </summary>
    private void OnHealthChanged(int count) 
    {
        if (this.healthLabel != null && this.healthLabel.gameObject.active)
            this.healthLabel.Count(count);
    }

    /// <summary>
    /// The count argument is ignored; the label is set from currentLevelData.money instead.
    /// </summary>
    private void OnMoneyChanged(int count) 
    {
        if (this.moneyLabel != null && this.moneyLabel.gameObject.active)
            this.moneyLabel.Count(ProfileService.instance.currentLevelData.money);
    }

    /// <summary>
    /// The panel named gold shows commonData.stars and is fed by StarsMoneyChanged.
    /// </summary>
    private void OnGoldChanged(int count) 
    {
        if (this.goldLabel != null && this.goldLabel.gameObject.active)
            this.goldLabel.Count(ProfileService.instance.commonData.stars);
    }

    /// <summary>
    /// The mCoin label shows commonData.gold, fed by GoldMoneyChanged; the argument is ignored.
    /// </summary>
    private void OnMCoinChanged(int count) 
    {
        if (this.mCoinLabel != null && this.mCoinLabel.gameObject.active && mCoinLabel.gameObject.active)
            this.mCoinLabel.Count(ProfileService.instance.commonData.gold);
    }

    /// <summary>
    /// Refreshes every panel enabled in Init straight from the profile, without waiting for an
    /// event; each label needs its flag, a live reference and an active object.
    /// </summary>
    public void UpdateLabels()
    {
        if (hasHealthPanel && this.healthLabel != null && this.healthLabel.gameObject.active)
            this.healthLabel.Count(ProfileService.instance.currentLevelData.lives);
        if (hasMoneyPanel && this.moneyLabel != null && this.moneyLabel.gameObject.active)
            this.moneyLabel.Count(ProfileService.instance.currentLevelData.money);
        if (hasGoldPanel && this.goldLabel != null && this.goldLabel.gameObject.active)
            this.goldLabel.Count(ProfileService.instance.commonData.stars);
        if (hasMCoinPanel && this.mCoinLabel != null && this.mCoinLabel.gameObject.active)
            this.mCoinLabel.Count(ProfileService.instance.commonData.gold);
    }

    private void Awake()
    {
        CommonEvents.BaseHealthChanged += new CommonEvents.BaseHealthChangedDelegate(this.OnHealthChanged);
    }

    public void OnDestroy()
    {
        // Removing with a new delegate instance works because C# delegate equality compares target
        // and method; the flags match what Init added.
        CommonEvents.BaseHealthChanged -= new CommonEvents.BaseHealthChangedDelegate(this.OnHealthChanged);
        if (hasMoneyPanel)
            CommonEvents.GameMoneyChanged -= new CommonEvents.GameMoneyChangedDelegate(this.OnMoneyChanged);
        if (hasGoldPanel)
            CommonEvents.StarsMoneyChanged -= new CommonEvents.StarsMoneyChangedDelegate(this.OnGoldChanged);
        if (hasMCoinPanel)
            CommonEvents.GoldMoneyChanged -= new CommonEvents.GoldMoneyChangedDelegate(this.OnMCoinChanged);
    }

    /// <summary>
    /// Both branches initialise the bank with 1; only the window type differs, chosen by whether
    /// this panel shows stars.
    /// </summary>
    public void mCoinButtonClick()
    {
        if (hasGoldPanel)
        {
            WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
            (newWindowController.mainWindowScript as BankController).Init(1);
        }
        else
        {
            WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.Bank);
            (newWindowController.mainWindowScript as BankController).Init(1);
        }
    }

    /// <summary>
    /// Opens the Bank window initialised with 0, unlike mCoinButtonClick.
    /// </summary>
    public void gameMoneyButtonClick()
    {
        WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.Bank);
        (newWindowController.mainWindowScript as BankController).Init(0);
    }
}
