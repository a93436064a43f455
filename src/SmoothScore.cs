/*
 * Animates a tk2d text label from zero toward a target number using SmoothDamp. The suffix is
 * appended only once the rounded displayed value matches the rounded target. A particle effect
 * plays once after each SetValue. Awake builds that effect as a stopped child on the Window layer.
 */
using UnityEngine;

public class SmoothScore : MonoBehaviour {
	public float smoothTime = 0.5f;
	public GameObject reachedEffectPrefab;
	private GameObject reachedEffect;
	private float currentVelocity;
	private float currentValue;
	private float targetValue;
	private string finalSuffix;
	private bool isReachedEffectWasPlayed = false;

    /// <summary>
    /// Restarts the count from zero and re-arms the effect; the suffix is kept for later calls to
    /// the overload without a suffix.
    /// </summary>
    public void SetValue(float newValue, string suffix)
    {
		targetValue = newValue;
        currentValue = 0;
		isReachedEffectWasPlayed = false;
		finalSuffix = suffix;
    }
	
	public void SetValue(float newValue)
    {
		targetValue = newValue;
        currentValue = 0;
		isReachedEffectWasPlayed = false;
    }

	/// <summary>
	/// Jumps the display to the target on the next Update. This ends the SmoothDamp approach,
	/// though the velocity remains.
	/// </summary>
	public void Flush() {
		currentValue = targetValue;
	}

    void Awake() {
		reachedEffect = Instantiate(reachedEffectPrefab) as GameObject;
		reachedEffect.transform.localScale = reachedEffectPrefab.transform.localScale;
		reachedEffect.SetActive(true);

		reachedEffect.GetComponent<ParticleSystem>().Stop(true);
		reachedEffect.transform.parent = transform;

		EffectsController controller = reachedEffect.GetComponent<EffectsController>();
		if (controller != null)
		{
			controller.SetDeepAndLayer("Dialog", 500);
		}

		reachedEffect.layer = LayerMask.NameToLayer("Window");
		foreach (Transform child in reachedEffect.transform) 
		{
			child.gameObject.layer = LayerMask.NameToLayer("Window");
		}
		// Marking the effect as played stops a burst on the first frames, until SetValue re-arms
		// it.
		isReachedEffectWasPlayed = true;
	}

	// Use this for initialization
	void Start() {

    }
	
	// Update is called once per frame
	void Update () {
        currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref currentVelocity, smoothTime);
		
		int current = (int)Mathf.Round(currentValue);
		int target = (int)Mathf.Round (targetValue);

		// The effect fires on the first frame after SetValue, not when the count arrives. It sits
		// at the right extent of the target text's estimated bounds.
		if (!isReachedEffectWasPlayed) {
			tk2dTextMesh label = gameObject.GetComponent<tk2dTextMesh>();
			Bounds bounds = label.GetEstimatedMeshBoundsForString(targetValue.ToString());
			reachedEffect.transform.position = transform.position + new Vector3(bounds.extents.x, 0, 0);
			reachedEffect.GetComponent<ParticleSystem>().Play(true);
			isReachedEffectWasPlayed = true;
		}

		string text = current.ToString ();
		// Example: for a target of 99.6, the rounded target is 100, so the suffix appears once
		// currentValue reaches 99.5. A suffix that was never set adds nothing.
		if (current == target) {
			text += finalSuffix;
		}

		gameObject.GetComponent<tk2dTextMesh>().text = text;
	}
}
