/*
 * Saves Parse records linking purchases to the spending around them. It keeps every Purchases and
 * MoneySpent event in memory and, on each one, uploads a snapshot of nearby events.
 */
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;

namespace Common.Statistic
{
    public class ParseDB : MonoBehaviour, IReporter
    {
		public List<ParseObject> Events = new List<ParseObject>();

		public void ReportEvent(string eventName, Dictionary<string, object> param)
		{
			bool purchaseEvents = eventName == "Purchases" || eventName == "MoneySpent";
			if (!purchaseEvents) return;

			var parseEvent = new ParseObject(eventName);
			foreach (var pair in param)
			{
				parseEvent[pair.Key] = pair.Value;
			}
			Events.Add(parseEvent);

			if (eventName == "Purchases")
			{
				var beforePay = new ParseObject("BeforePayActivity");
				beforePay["paymentEvent"] = Events.Last();

				var moneySpent = new List<ParseObject>();
				// Collects up to the 14 newest events, the purchase included, in oldest-first
				// order; with only 3 events, i runs 2, 1, 0 and all three are kept.
				for (int i = Events.Count - 1; i >= 0 && i > Events.Count - 15; --i)
				{
					moneySpent.Insert(0, Events[i]);
				}
				beforePay["moneySpent"] = moneySpent;

				beforePay.SaveAsync();
			}
			else
			{
				var indiciesFromLast = new[] {1, 5, 10};
				foreach (var ind in indiciesFromLast)
				{
					// With n events, ind 5 checks Events[n-6]: if it is a purchase, the 5 spends
					// after it become the snapshot; ind < Count keeps the index non-negative.
					var purcheNeeded = ind < Events.Count && Events[Events.Count - ind - 1].ClassName == "Purchases";
					if(!purcheNeeded)
						continue;

					{
						var afterPay = new ParseObject("AfterPayActivity");
						afterPay["paymentEvent"] = Events[Events.Count - ind - 1];

						var moneySpent = new List<ParseObject>();
						for (int i = Events.Count - ind; i < Events.Count; ++i)
						{
							moneySpent.Add(Events[i]);
						}
						afterPay["moneySpent"] = moneySpent;
						afterPay.SaveAsync();
					}
				}
			}
		}
    }
}
