/*
 * Makes a tk2dButton look pressed by moving every child text mesh, plus an optional icon, by a
 * fixed offset while it is held down. Start records the world position of each text and of the
 * icon, and a press places them at that start position plus Shift. Release puts them back, either
 * at once if the pointer has left the collider, or, when released over the button, after the
 * button's pressedWaitTime through Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonTextShift : MonoBehaviour
{
    /// <summary>
    /// World positions captured once in Start, one for each entry of _allTexts at the same index.
    /// </summary>
    List<Vector3> _startPositions = new List<Vector3>();
    public Vector3 Shift;

    Vector3 _startIconPosition;
    public GameObject Icon;
    tk2dTextMesh[] _allTexts;

	bool _playUnclick;

	float _waitTime;


    void Start()
    {
        gameObject.GetComponent<tk2dButton>().ButtonDownEvent += ButtonDown;
        gameObject.GetComponent<tk2dButton>().ButtonUpEvent += ButtonUp;
        _allTexts = gameObject.GetComponentsInChildren<tk2dTextMesh>();
        for (var i = 0; i < _allTexts.Length; i++)
            _startPositions.Add(_allTexts[i].transform.position);
        if(Icon != null)
            _startIconPosition = Icon.transform.position;
    }

    void ButtonDown(tk2dButton source)
    {
        if (source.gameObject == gameObject)
        {
            for (var i = 0; i < _allTexts.Length; i++)
                _allTexts[i].transform.position = _startPositions[i] + Shift;
            if (Icon != null)
                Icon.transform.position = _startIconPosition + Shift;

        }
    }

    void ButtonUp(tk2dButton source)
    {
        if (source.gameObject == gameObject)
        {
			Vector3 updetectedPosition = Vector3.zero;
				updetectedPosition = Input.mousePosition;
			Ray mouseRay = source.viewCamera.ScreenPointToRay(updetectedPosition);
			RaycastHit hitInfo;
			if (source.collider.Raycast(mouseRay, out hitInfo, float.PositiveInfinity))
			{
				_waitTime = gameObject.GetComponent<tk2dButton>().pressedWaitTime;
				_playUnclick = true;
			}
			else
			{
	            for (var i = 0; i < _allTexts.Length; i++)
	                _allTexts[i].transform.position = _startPositions[i];
	            if (Icon != null)
	                Icon.transform.position = _startIconPosition;
			}
        }
    }

	void Update()
	{
		if (_playUnclick)
		{
			if (_waitTime > 0)
			{
                _waitTime -= Time.deltaTime;
			}
			else
			{
				_playUnclick = false;
                for (var i = 0; i < _allTexts.Length; i++)
                    _allTexts[i].transform.position = _startPositions[i];
                if (Icon != null)
                    Icon.transform.position = _startIconPosition;
			}
		}
	}
}
