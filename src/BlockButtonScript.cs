using UnityEngine;

/// <summary>
/// Holds references to two buttons; no behaviour of its own is defined here.
/// </summary>
public class BlockButtonScript : MonoBehaviour {

	public GameObject VideoButton;
	public GameObject MoneyButton;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
