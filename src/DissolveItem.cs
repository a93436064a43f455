/*
 * Fades an enemy's dissolve sprite to transparent while the game is in Play mode, then removes it
 * from the dissolvings manager and destroys its object.
 */
using UnityEngine;
using System.Collections;

class DissolveItem : BaseBehaviour
{
	public tk2dSprite sprite;
	public float time;
	
	public void Init(EnemyUnit unit)
	{
		// GetSpriteName also sets time, so it runs before Dissolve reads time.
		sprite.SetSprite(GetSpriteName(unit));
		StartCoroutine(Dissolve());
	}
	
	IEnumerator Dissolve()
	{
		float timer = time;
		
		while (timer >= 0)
		{
			// Outside Play mode the timer is frozen, so the fade pauses.
			if (GameService.instance.mode == GameModes.Play)
			{
				timer -= GameService.GameDeltaTime();
				
				Color c = sprite.color;
				// Alpha is the remaining fraction: with time 2 and timer 1, alpha is 0.5.
				c.a = timer / time;
				sprite.color = c;
			}
			
			yield return null;
		}
		
		GameService.instance.dissolvingsManager.Remove(this);
		Destroy(gameObject);
	}
	
	string GetSpriteName(EnemyUnit unit)
	{
		switch (unit.descriptor.type)
		{
		case EnemyType.walker:
			time = 2;
			return "enemies_0";
		case EnemyType.halfwalker:
			time = 2;
			return "enemies_1";
		case EnemyType.dogwalker:
			time = 2;
			return "enemies_1";
		case EnemyType.dog:
			time = 5.5f;
			return "enemies_2";
		case EnemyType.demoman:
			time = 8;
			return "enemies_2";
		case EnemyType.toxic:
			time = 8;
			return "enemies_2";
		case EnemyType.hulk:
			time = 2;
			return "enemies_0";
		case EnemyType.phoenix:
			time = 2;
			return "enemies_0";
		}
		// Unmatched types leave time at its existing value.
		return string.Empty;
	}
}
