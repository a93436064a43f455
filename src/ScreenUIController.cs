using UnityEngine;

/// <summary>
/// The level's HUD: the buy-tower menu, the play and speed button, the wave skip, the lives and the
/// bonus panel; it registers itself with GameService.
/// </summary>
internal class ScreenUIController : MonoBehaviour
{
    public TargetTowerMenu purchasePanel;
    public GameObject playButtonGo;
    public GameObject skipWaveButton;
    public GameObject lives;
    public BonusController bonusController;
    public Camera uiCamera;
    public GameObject topPanel;

    void Awake()
    {
        GameService.instance.screenUIController = this;
    }

    public void PlayButtonClick()
    {
    }

    public void EmulatePlayButtonClick()
    {
        PlayButtonClick();
    }

    public void ContinueProgressBar()
    {
    }

    public void HideTopPanel(bool hide)
    {
        if (topPanel != null)
            topPanel.SetActive(!hide);
    }
}
