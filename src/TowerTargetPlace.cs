/*
 * A slot where a tower can be built. It holds at most one tower, opens the buy-tower menu when
 * clicked while free, and closes that menu when a click lands elsewhere. Opening waits one Update
 * through a frame counter. After the menu closes, a freeze of a few Update ticks holds back the
 * open countdown. While the menu is open, it hears every mouse-down through MouseDispatcher until
 * CloseMenu removes that listener.
 */
using UnityEngine;
using System;


public class TowerTargetPlace : BaseBehaviour {

		#region public vars
		public bool inBuyMode;
		public tk2dSprite sprite;
		public BaseTower Tower {
				get {
						return _tower;
				}
				set {
						// Null always clears the slot. A non-null tower is accepted only while the
						// slot is Free, and a dead previous tower's object is destroyed first.
						if(value==null) {
								_tower = value;
								return;
						}
						
						if(!Free) {
						
								Debug.LogError("slot is not free");
								return;
						}
						if(_tower) GameObject.Destroy(_tower.gameObject);
						
										
						_tower = value;

				}

		}
		private BaseTower _tower;
	
		public bool Free { 
				get {
						// A dead tower counts as free, so a new one may take its place.
						return (Tower == null || Tower.state == TowerStates.Died);
				}
		}	

		public MouseEventReceiver mouseEventReceiver;
		#endregion

		#region private vars
		private TargetTowerMenuPanelController targetTowerPanelController;
		private int delayOpenBuyTowerMenu;
		private bool isTowerMenuOpened = false;
		#endregion

		#region ctors
		#endregion

		private int ticksToFreeze      = 3;
		private int currentFreezeTick  = -1;

		public void Init() {
				sprite.collider.enabled = true;
				mouseEventReceiver.onDown += ClickHandler;
				isTowerMenuOpened = false;
				// -1 means no freeze, so any freeze left from an earlier closing is cleared.
				currentFreezeTick = -1;
		}

		public void ClickHandler(Vector3 pos)
		{				
				// Clicks do nothing once the level is finished or while a living tower holds the
				// slot.
				if(ProfileService.instance.currentLevelData.finished) return;
				if(Free == false) return;
				if(currentFreezeTick < 0) { // if we must not to freeze TowerPlace 
						delayOpenBuyTowerMenu = 1;// we must to wait for next frame to get menu opened.
				}
		}
		public void Update() {
				// CloseMenu sets this counter to 0. Each Update raises it until it reaches
				// ticksToFreeze (3), then sets it back to -1. Meanwhile the open countdown below
				// does not run.
				if(currentFreezeTick>=0) {
						currentFreezeTick++;
						if(currentFreezeTick>=ticksToFreeze) {
								currentFreezeTick = -1;
						}
						return;
				}
				// The counter starts at 0, drops to -1 on the first Update without opening, and
				// stays there. A click sets it to 1, so the next Update brings it to 0 and opens
				// the menu.
				if(delayOpenBuyTowerMenu>=0) {
						delayOpenBuyTowerMenu--;
						if(delayOpenBuyTowerMenu==0) {
								OpenBuyTowerMenu();

						}
				}
		}
		
		public void OpenBuyTowerMenu() {

				// The flag keeps MissclickHandler from being subscribed more than once while the
				// menu stays open.
				if(isTowerMenuOpened!=true) {
						targetTowerPanelController = WindowManager.instance.GetWindowController(WindowTypes.TowerTargetPlaceMenu) as TargetTowerMenuPanelController;
						targetTowerPanelController.Open();
						targetTowerPanelController.SetPlace(this);
				
						(targetTowerPanelController.mainWindowScript as TargetTowerMenu).Init(this);
						MouseDispatcher.instance.onMouseDown += MissclickHandler;
						isTowerMenuOpened = true;
				}
		}


		public void MissclickHandler(int but, Vector3 pos, MouseEventReceiver rec) { // event getting order can be unpredictable, so we need to check comration with by tower mouseEventReceiver.
				if(Common.BuildVersions.Instance.IsDebug) {
						Debug.Log("step: MissclickHandler: Checking if we didn't click in buttons rec "+rec+" "+mouseEventReceiver);				
				}
				if(targetTowerPanelController == null) {
						targetTowerPanelController = WindowManager.instance.GetWindowController(WindowTypes.TowerTargetPlaceMenu) as TargetTowerMenuPanelController; 
						targetTowerPanelController.Open();
				}
				// Each buy button's receiver on the panel is compared with the one that got the
				// click.
				TargetTowerMenu ttm = targetTowerPanelController.gameObject.GetComponent<TargetTowerMenu>();
				 
				// A click on this slot's own receiver keeps the menu open.
				bool noParentEvent = rec != mouseEventReceiver; // if click was not on the place
				
				bool noTowerMenuEvent = true;
				if(Tower!=null) 
				noTowerMenuEvent = rec != Tower.mouseEventReceiver; // if tower was not clicked
				bool nobuyAckButtonClicked = ttm.ackAckButton.gameObject.GetComponent<BuyTowerScreenButton>().mouseEventReceiver != rec;
				bool noBuyRiflemanButtonClicked = ttm.riflemanButton.gameObject.GetComponent<BuyTowerScreenButton>().mouseEventReceiver != rec;
				bool noBuyCannonButtonClicked = ttm.cannonButton.gameObject.GetComponent<BuyTowerScreenButton>().mouseEventReceiver != rec;
                bool noBuyFlameButtonClicked = ttm.flamethrowerButton.gameObject.GetComponent<BuyTowerScreenButton>().mouseEventReceiver != rec;
				
				// close the window if the click was not on the window
                if (noTowerMenuEvent && noParentEvent && nobuyAckButtonClicked && noBuyRiflemanButtonClicked && noBuyCannonButtonClicked && noBuyFlameButtonClicked) {
						CloseMenu();
				}
						
				
		}
		
		public void CloseMenu() {
				MouseDispatcher.instance.onMouseDown -= MissclickHandler;
				if(targetTowerPanelController!=null) targetTowerPanelController.Close(this);
				isTowerMenuOpened = false;
				// Starts the freeze counted in Update.
				currentFreezeTick = 0;
				
				
		}


		void TowerMenuClosed() {
		}

		void OnGameBlocking() {
		}

		void OnEnable () {
				EventDispatcher.instance.Subscribe(EventTypes.TowerMenuClosed, TowerMenuClosed);
		}

		void OnDisable () {
				EventDispatcher.instance.Unsubscribe(EventTypes.TowerMenuClosed, TowerMenuClosed);
		}
}
