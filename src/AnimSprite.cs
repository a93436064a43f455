using UnityEngine;

/// <summary>
/// Empty component; Start and Update do nothing yet.
/// </summary>
public class AnimSprite : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
