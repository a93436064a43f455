/*
 * Serializable pair of a dialog text type and its string.
 */
using UnityEngine;

[System.Serializable]
public class DialogText
{
	public DialogTextTypes type;
	public string text;

	public DialogText(DialogTextTypes _type, string _text)
	{
		type = _type;
		text = _text;
	}
}
