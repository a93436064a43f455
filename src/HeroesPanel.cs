/*
 * Runs the hero-tower panel at level end: Start binds each button to the saved hero tower at its
 * index, ShowAll reveals the buttons and live towers and flashes the finish button, and Finish
 * saves the buttons' towers, may show a new-possibility window, then opens the victory window.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

internal class HeroesPanel : BaseBehaviour {
	public List<HeroTowerScreenButton> buttons;
	public Table buttonsTable;	
	public GameObject finishButton;
		
	private void Start () {
		for (int a = 0; a < buttons.Count; a++) {
			buttons[a].Init(ProfileService.instance.commonData.heroTowers[a]);
		}
		
		buttonsTable.Reposition();
		finishButton.SetActive(false);
	}
	
	public void UpdatePanel() {
		buttonsTable.Reposition();
		finishButton.SetActive(false);
	}

	public void ShowAll() {
		foreach (HeroTowerScreenButton button in buttons) {
			button.gameObject.SetActive(true);
		}

		buttonsTable.Reposition();

		foreach (BaseTower tower in GameService.instance.levelManager.towers) {
			if (tower.state == TowerStates.Live) {
				tower.ShowAfterFinish();
			}
		}

		finishButton.SetActive(true);
		finishButton.GetComponent<tk2dSprite>().Blick();
	}

	public void Finish() {
		StartCoroutine(FinishCoroutine());
	}

	private IEnumerator FinishCoroutine() {
		finishButton.SetActive(false);
		GameService.instance.screenUIController.heroesMovablePanel.Hide();

		for (int i = 0; i < buttons.Count; i++) {
			// This uses the same index pairing as Start, so each button's tower is written back to
			// the slot it was read from.
			ProfileService.instance.commonData.heroTowers[i] = buttons[i].towerDefinition;
		}

		WindowPanelController newPossWindow = null;
		foreach (BonusTypes bt in Enum.GetValues(typeof(BonusTypes))) {
			BonusDescriptor bd = GameService.instance.shopDescriptorCollection.GetBonusDescriptor(bt);
			// Only the first bonus whose minLevels equals completedLevels is checked; the loop
			// breaks there even when it is already bought, and then no window opens.
			if (bd.minLevels == ProfileService.instance.commonData.completedLevels) {
				if (!ProfileService.instance.purchasesData.GetBonusItem(bt).bought) {
					newPossWindow = WindowManager.instance.OpenWindow(WindowTypes.NewPossibilities);

					(newPossWindow.mainWindowScript as NewPossibilitiesWindow).Init(bd);
				}
				break;
			}
		}

		// This is checked once per frame, so the victory window opens only after the
		// new-possibility window has closed.
		while (newPossWindow != null && newPossWindow.IsOpened) {
			yield return null;
		}

		WindowPanelController wpc = WindowManager.instance.OpenWindow(WindowTypes.VictoryWindow);
		
		Debug.Log("( wpc.mainWindowScript as VictoryWindow).Init();");
		(wpc.mainWindowScript as VictoryWindow).Init();
	}
}
