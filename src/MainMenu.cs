/*
 * Drives the main menu screen: Awake starts its particle effects and places a copy of the button
 * effect over the play and tournament buttons, Start requests gifts, and Update treats Escape as
 * the exit button when no window is open. The button handlers open windows through WindowManager
 * and cast each window's main script to the type they expect before initializing it.
 */
using UnityEngine;
using Common;
using Common.Belnotia;

class MainMenu : BaseBehaviour
{
	[SerializeField] Transform playButton;
	[SerializeField] Transform tournButton;

	void Awake()
	{
        GameService.instance.effectManager.PlayEffect("main_menu_sparkles");
        GameService.instance.effectManager.PlayEffect("main_menu_back_sparkles");
        GameService.instance.effectManager.PlayEffect("main_menu_fire_1");
        GameService.instance.effectManager.PlayEffect("main_menu_fire_2");
		// The null checks skip positioning when PlayEffect returns no object.
		GameObject effect = GameService.instance.effectManager.PlayEffect("main_menu_button");
		// The effect is placed 0.5 units in front of the button on z.
		if (effect != null) effect.transform.position = playButton.position + new Vector3(0,0,-0.5f);
		
		effect = GameService.instance.effectManager.PlayEffect("main_menu_button");
		if (effect != null) effect.transform.position = tournButton.position + new Vector3(0,0,-0.5f);

        GameService.instance.effectManager.PlayEffect("main_menu_explosions");

        GameService.instance.effectManager.PlayEffect("main_menu_flare");
	}

    void Start()
    {
        SingletonMonoBehaviour<BelnotiaServices>.Instance.GetGifts();
    }

    void Update()
    {
        // Escape exits only when no window is on top, so pressing it with a dialog open leaves the
        // menu alone.
        if (Input.GetKeyUp(KeyCode.Escape) && WindowManager.instance.TopWindow == null)
        {
            ExitButtonClick();
        }
    }

    public void PlayButtonClick()
    {
        // A saved mid-level state in beetweenWavesData makes Play ask first; the dialog is given
        // MainWorkflow.LoadLevel and GoToMap as its two callbacks.
        if (ProfileService.instance.beetweenWavesData.currentLevelData != null)
        {
            var dialogController = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
            var dialog = (Dialog)dialogController.mainWindowScript;
            dialog.Init(GameService.instance.mainWorkflow.LoadLevel, GoToMap, DialogTextTypes.ContinuePrev);
        } 
        else
        {
			GoToMap();
		}
	}

	void GoToMap()
	{
        GameService.instance.mainWorkflow.FromMainMenuToMap();
        // The menu hides itself once the map is shown; MainWorkflow.ShowMainMenu activates it
        // again.
        gameObject.SetActive(false);
    }

    public void AchievButtonClick()
    {
        var resultWindow = WindowManager.instance.OpenWindow(WindowTypes.Achievements);
        var window = (AchievementWindow)resultWindow.mainWindowScript;
        window.Init(false);
    }

    public void SettingsButtonClick()
    {
        var resultWindow = WindowManager.instance.OpenWindow(WindowTypes.Options);
        var window = (OptionsController)resultWindow.mainWindowScript;
        window.Init();
    }

    public void MoreGamesButtonClick()
    {
        Application.OpenURL(SingletonMonoBehaviour<BuildVersions>.Instance.GetSetting("MoreGamesUrl"));
    }

    public void ExitButtonClick()
    {
        var dialogController = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
        var dialog = (Dialog)dialogController.mainWindowScript;
        // Quitting is passed to the dialog as a callback instead of being called directly, with no
        // second callback.
        dialog.Init(Application.Quit, null, DialogTextTypes.Quit);
    }

    public void MessageCenterButtonClick()
    {
        MessageCenter.Instance.OpenMessageCenter();
    }

    public void LoadButtonClick()
    {
        SaveLoader.Load();
    }

    public void RSSButtonClick()
    {
    }
}
