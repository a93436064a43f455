/*
 * Shows the Google Play object and hides the Game Center object when the component starts, and
 * logs when it wakes.
 */
using UnityEngine;

public class AchievementGPLayButton : MonoBehaviour {
    public GameObject googlePlayGo;
    public GameObject gameCenterGo;

    private void Awake()
    {
        Debug.Log("AchievementGPLayButton");
    }

    private void Start () {
        gameCenterGo.SetActive(false);
        googlePlayGo.SetActive(true);
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
