using UnityEngine;

public class LogString : MonoBehaviour {
	private int _frames = 0;
	private float _lastTime = 0;
	private tk2dTextMesh _tk2DTextMesh;
	
	// Use this for initialization
	void Start () {
	
		_lastTime = Time.realtimeSinceStartup;
		_frames = 0;
		_tk2DTextMesh = gameObject.GetComponent<tk2dTextMesh>();
		
	}
	
	public void SetString (string _text)
    {
        // Looks the text mesh up on every call, so it works even before Start caches it.
        gameObject.GetComponent<tk2dTextMesh>().text = _text;

    }

	// Update is called once per frame
	void Update () {
        
	}
}
