/*
 * Turns a remote message into rewards and a notice: a dictionary is copied into a JSON object, its
 * "gift" field is scanned for coin and star amounts, and its "msg" field, if non-empty, is shown
 * in a one-button dialog.
 */
using System.Collections;
using System.Text.RegularExpressions;
using static MyAchievement;
using OnePF;
using UnityEngine;

namespace Common
{ 
	public static class RemoteMessagesHandler
	{
		public static void HandleMessage(IDictionary dict)
		{
			var json = new JSON();
			foreach (var key in dict.Keys)
			{
				json[key.ToString()] = dict[key.ToString()];
			}
			HandleMessage(json);
		}
		
		public static void HandleMessage(JSON message)
		{
			GetGifts(message.ToString("gift"));
			ShowInfoDialog(message.ToString("msg"));
		}

		public static void ShowInfoDialog(string text)
		{
			if (string.IsNullOrEmpty(text)) return;
			
			var dialog = WindowManager.instance.OpenWindow(WindowTypes.OneButtonDialog).mainWindowScript as Dialog;
			dialog.InitAsOneButton(null, DialogTextTypes.NoInternet);
			dialog.textMesh.text = text;
		}
		

		public static void GetGifts(string giftStr)
		{
			if (string.IsNullOrEmpty(giftStr)) return;
			Debug.Log("gift is " + giftStr);
			// Each run of digits followed by M grants that many coins and each followed by S
			// grants stars, so "100M5S" gives 100 coins and 5 stars; int.Parse throws on a number
			// beyond int range.
			var coinsGiftMatches = Regex.Matches(giftStr, @"(\d+)M");
			foreach (Match match in coinsGiftMatches)
			{
				var amount = match.Value.Replace("M", string.Empty);
				Debug.Log("M amount " + amount);
				Utils.GetReward(RewardType.Coins, int.Parse(amount));
			}
			var starsGiftMatches = Regex.Matches(giftStr, @"(\d+)S");
			foreach (Match match in starsGiftMatches)
			{
				var amount = match.Value.Replace("S", string.Empty);
				Debug.Log("S amount " + amount);
				Utils.GetReward(RewardType.Stars, int.Parse(amount));
			}
		}
	}
}
