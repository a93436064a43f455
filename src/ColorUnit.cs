/*
 * Holds tint colours for three areas and runs ColorTint at Start and on every Inspector edit.
 */
using System.Xml.Serialization;
using UnityEngine;

public class ColorUnit : MonoBehaviour
{
	public Color colorForRedArea;
	public Color colorForGreenArea;
	public Color colorForBlueArea;
	
	private void OnValidate()
	{
		ColorTint();
	}

	void Start ()
	{
		ColorTint();
	}
	
	private void ColorTint()
	{
	}
}
