/*
 * Shows a wave number once a short delay passes, then grows the label to full scale and fades it
 * out before destroying its object; Init must run first to arm the timer.
 */
using UnityEngine;
using System.Collections;

internal class NextWaveIndexLabel : BaseBehaviour {

	public Transform labelTransform;
	public tk2dTextMesh label;
	public float waveIndexTimeDelay = .5f;
	public float waveIndexTimer = - 1f;

	public void Init(int index) {
		label.text = index.ToString ();
		labelTransform.localScale = new Vector3 (0.2f, 0.2f, 1);
		// Any positive value arms the delay check in Update, while -1 means idle.
		waveIndexTimer = 0.01f;
		GetComponent<Renderer> ().enabled = false;
	}

	public void Update() {
		if (waveIndexTimer > 0) {
			waveIndexTimer += Time.deltaTime;
			if (waveIndexTimer > waveIndexTimeDelay) {
				StartCoroutine("Dissolve");
				waveIndexTimer = -1;
				GetComponent<Renderer>().enabled = true;
			}
		}
	}

	private IEnumerator Dissolve() {
		while (labelTransform.localScale.x < 1) {
			// Unscaled time keeps the animation running when game time is paused or slowed, so
			// growing from 0.2 to full scale takes about 0.8 real seconds.
			labelTransform.localScale += new Vector3(Time.unscaledDeltaTime, Time.unscaledDeltaTime, 0);
			yield return null;
		}
		while (label.color.a > 0) {
			labelTransform.localScale += new Vector3(Time.unscaledDeltaTime, Time.unscaledDeltaTime, 0);
			label.color -= new Color (0, 0, 0, Time.unscaledDeltaTime);
			yield return null;
		}
		Destroy (gameObject);
	}
}
