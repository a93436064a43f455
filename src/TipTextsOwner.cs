/*
 * Shows localised briefing tips in a text mesh: Start sets the opening text, and each TipFor_
 * method replaces it with the string LanguageDispatcher returns for that method's own key.
 */
using UnityEngine;
using System.Collections.Generic;

public class TipTextsOwner : MonoBehaviour
{

	/// <summary>
	/// Static, so one value is shared by every instance; nothing in this class reads or changes it.
	/// </summary>
	public static int counter = 0;
	/// <summary>
	/// Static list holding one dictionary that maps 100 to a briefing key; no method here reads it.
	/// </summary>
	public static List<Dictionary<int, string>> TipsText = new List<Dictionary<int, string>> {
		new Dictionary<int, string> {{100, "Briefing1"}}
		};
	/// <summary>
	/// Must be assigned before Start runs, since Start and every TipFor_ method write to it.
	/// </summary>
	public tk2dTextMesh textMesh;
	// Use this for initialization
	void Start ()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_start");
	}

	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// Each TipFor_ method only sets the text, so the last one called decides what is shown.
	/// </summary>
	public void TipFor_walker()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_walker");
	}

	public void TipFor_halfwalker()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_halfwalker");
	}

	public void TipFor_dogwalker()
	{
		textMesh.text =LanguageDispatcher.instance.GetString("Briefing_dogwalker");
	}

	public void TipFor_dog()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_dogs");
	}

	public void TipFor_demoman()
	{
		textMesh.text =LanguageDispatcher.instance.GetString("Briefing_demoman");
	}

	public void TipFor_toxic()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_toxic");
	}

	public void TipFor_hulk()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_hulk");
	}

	public void TipFor_phoenix()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_phoenix");
	}

	public void TipFor_crows()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_crows");
	}

	public void TipFor_wings()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_wings");
	}

	public void TipFor_flyingfat()
	{
		textMesh.text = LanguageDispatcher.instance.GetString("Briefing_flyingfat");
	}
}
