/*
 * Shows one remote action offer in a window. SetAction fills the caption and text from the given
 * localization and starts a coroutine that downloads its picture. Update writes the receiver's
 * remaining time into the timer each frame and closes the window once that time is no longer
 * positive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class RemoteActionDialog: MainWindowScript
{
	private RAction currentAction = null;

	public tk2dTextMesh timerText = null;
	public tk2dTextMesh caption = null;
	public tk2dTextMesh mainText = null;
	public tk2dSprite picture = null;

	private string pictureUrl;

	public int maxPictureHeight = 120;

	void Start()
	{
	}

	void Update()
	{
		double secondsLeft = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance.SecondsLeft;

		if (secondsLeft > 0)
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(secondsLeft);
			// Hours count the whole days too: a 90000-second offer shows 25:00:00.
			string countdown = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);

			timerText.text = countdown;
		}
		else
		{
			windowController.Close();
		}
	}

	public void SetAction(RAction action, Localization preferableLocalization)
	{
		currentAction = action;

		// With a null localization the texts stay as they were and no download starts.
		if (preferableLocalization != null) 
		{
			caption.text = preferableLocalization.Caption;
			mainText.text = preferableLocalization.Text;
			pictureUrl = preferableLocalization.PictureURL;
		
			StartCoroutine(LoadPicture());
		}
	}

	IEnumerator LoadPicture()
	{
	    WWW www = new WWW(pictureUrl);
	    // Resumes only after the download completes.
	    yield return www;
		picture.renderer.material.mainTexture = www.texture;
		picture.renderer.material.mainTextureOffset = new Vector2(0, 0);
		picture.renderer.material.mainTextureScale = new Vector2(1f, 1f);
		Color tmp = picture.color;
		float correctScaleCoef = 1f;
		// Only pictures taller than the limit shrink, and they keep their proportions: a 300x200
		// texture with the limit 120 gets 0.6 and becomes 180x120.
		if (www.texture.height > maxPictureHeight)
		{
			correctScaleCoef = (float)maxPictureHeight / (float)(www.texture.height);
		}
		picture.GetComponent<tk2dSprite>().scale = new Vector3(www.texture.width * correctScaleCoef, www.texture.height * correctScaleCoef, 1);
		// Alpha is forced to 1, so the sprite is fully opaque once the picture is set.
		tmp.a = 1f;
		picture.color = tmp;
		www.Dispose();
	}
}
