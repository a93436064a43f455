/*
 * Fades two splash sprites in together over onOffTime seconds, holds them for lightingTime seconds
 * unless Click sets skip, fades them out, then calls the completion callback and destroys its own
 * object.
 */
using System.Collections;
using UnityEngine;

class Splash : BaseBehaviour {
	public tk2dSprite splashSprite;
	public tk2dSprite splashSprite1;
	
	public delegate void OnCompleteDelegate ();
	
	private bool skip;
	private OnCompleteDelegate onComplete;
	
	private float lightingTime = 3.0f;
	private float onOffTime = 1.0f;

	public void Show (OnCompleteDelegate _onComplete) {
		onComplete = _onComplete;

		// Both sprites take the first sprite's color with alpha zero, so the fade starts from
		// invisible.
		Color color = splashSprite.color;
		color.a = 0;
		splashSprite.color = color;
		splashSprite1.color = color;

		StartCoroutine("ShowSplashProcess");
	}

	private IEnumerator ShowSplashProcess () {
		yield return StartCoroutine(LightOn());
		yield return StartCoroutine(Lighting());
		yield return StartCoroutine(LightOff());

		onComplete();

		Destroy(gameObject);
	}

	private IEnumerator LightOn () {
		while (splashSprite.color.a < 1) {
			Color color = splashSprite.color;

			// With onOffTime at 1, alpha rises by each frame's time and reaches 1 after about one
			// second.
			color.a += Time.deltaTime / onOffTime;
			
			splashSprite.color = color;
			splashSprite1.color = color;
			
			yield return null;
		}
	}

	private IEnumerator LightOff () {
		while (splashSprite.color.a > 0) {
			Color color = splashSprite.color;
			
			color.a -= Time.deltaTime / onOffTime;
			
			splashSprite.color = color;
			splashSprite1.color = color;
			
			yield return null;
		}
	}

	private IEnumerator Lighting () {
		float timer = 0;

		while (timer < lightingTime && !skip) {
			timer += Time.deltaTime;
			yield return null;
		}
	}

	public void Click () {
		skip = true;
	}
}
