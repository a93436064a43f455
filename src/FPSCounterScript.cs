/*
 * Shows frames per second on a text mesh: Update counts frames, and once more than a second of
 * real time has passed, it writes the count including the current frame and starts over.
 */
using UnityEngine;

public class FPSCounterScript : MonoBehaviour 
{
	int _frames;

	float _lastTime;
	tk2dTextMesh _tk2DTextMesh;
	// Use this for initialization
	void Start () 
	{
		_lastTime = Time.realtimeSinceStartup;
		_frames = 0;

		_tk2DTextMesh = gameObject.GetComponent<tk2dTextMesh>();
	}
	
	// Update is called once per frame
	void Update () {
		float curTime = Time.realtimeSinceStartup;
		if ((curTime - _lastTime) > 1)
		{
			if(_tk2DTextMesh != null)
				_tk2DTextMesh.text = (_frames + 1).ToString();
			_frames = 0;
			_lastTime = curTime;
		}
		else
		{
			_frames++;
		}
	}
}
