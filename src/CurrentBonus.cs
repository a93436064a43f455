/*
 * Counts down one active bonus: each BonusUpdate subtracts the game delta time and reports the
 * bonus to the bonus controller at or below zero.
 */
using UnityEngine;
using Boomlagoon.JSON;
internal class CurrentBonus 
{
	public BonusTypes bonusType; // Which type of bonus it is
    public float timer;
    public CurrentBonus(BonusTypes bt, float time){bonusType = bt; timer = time; }
    public void BonusUpdate() { 
        this.timer -= GameService.GameDeltaTime();
        if (this.timer <= 0) {
            GameService.instance.bonusController.CompleteBonus(this);
        }
    }
}
