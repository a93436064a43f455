/*
 * Polls Parse every 5 seconds for special offers and keeps, as the active action, the first one
 * that is running now and has text in the player's language. It counts down the action's remaining
 * time each frame and asks for its dialog once per new action. The id of the last shown action is
 * kept in PlayerPrefs across sessions, so restarting during the same offer does not show the
 * dialog again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Common;
using Parse;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// One offer read from Parse: its time window, parameters and texts per language.
/// </summary>
class RAction
{
	public string							Name				{ get; set; }
	public string							TypeName			{ get; set; }
	public string							ParseObjectID		{ get; set; }
	public DateTime							Start				{ get; set; }
	public DateTime							Finish				{ get; set; }
	public Localization						preferableLocalization;
	public List<Parameter>					parameters			= new List<Parameter>();
	public List<Localization>				localizations		= new List<Localization>();
}

class Localization
{
	public string							Lang				{ get; set; }
	public string							Text				{ get; set; }
	public string							Caption				{ get; set; }
	public string							PictureURL			{ get; set; }
	public string							IconURL				{ get; set; }
}

class Parameter
{
	public string							Param				{ get; set; }
	public string							Value				{ get; set; }
}


class RemoteActionsReceiver : SingletonMonoBehaviour<RemoteActionsReceiver>
{
    public delegate void CloudCallback();

	private List<RAction>					allActions			= new List<RAction>();

    RAction									activeAction;
	Localization							actionPreferableLocalization;
	/// <summary>
	/// Seconds until the active action ends; -1 means no countdown is running.
	/// </summary>
	double									secondsLeft;
	/// <summary>
	/// Set when a new action starts; Update opens the dialog once no window is on top and showing
	/// is allowed.
	/// </summary>
	bool									remoteActionDialogRequested;
	private static readonly string			PREV_ACTION_PARSEOBJECT_ID		= "PREV_ACTION_PARSEOBJECT_ID";
	/// <summary>
	/// Id of the action whose dialog was last requested; empty when no action is active.
	/// </summary>
	public string							prevActionParseObjectID		= "";
	public bool								IsDialogCanBeShowed			{ get; set; }
	public double							SecondsLeft					{ get { return secondsLeft; } }
	public RAction							ActiveAction				{ get { return activeAction; } }

	void Start()
	{
		secondsLeft = -1;
		prevActionParseObjectID = "";
		activeAction = null;
		actionPreferableLocalization = null;
		if (PlayerPrefs.HasKey(PREV_ACTION_PARSEOBJECT_ID) && !string.IsNullOrEmpty(PlayerPrefs.GetString(PREV_ACTION_PARSEOBJECT_ID)))
		{
			prevActionParseObjectID = PlayerPrefs.GetString(PREV_ACTION_PARSEOBJECT_ID);
		}
		StartCoroutine(InternetMonitor());
	}

	void OnDestroy()
	{
		PlayerPrefs.SetString(PREV_ACTION_PARSEOBJECT_ID, prevActionParseObjectID);
		PlayerPrefs.Save();
	}


	void Update()
	{
		// Counts down in frame time and finishes the action once the remaining time drops below
		// zero.
		if (secondsLeft >= 0)
		{
			secondsLeft -= Time.deltaTime;
			if (secondsLeft < 0)
            {
                FinishAction();
			}
		}
		else if (IsActionActive())
        {
            FinishAction();
		}

		if (remoteActionDialogRequested && WindowManager.instance.TopWindow == null && IsDialogCanBeShowed)
		{
			OpenRemoteActionDialog();
			remoteActionDialogRequested = false;
		}
	}

	IEnumerator WaitForTask(Task task)
	{
		while (!task.IsCompleted)
			yield return null;
	}

	/// <summary>
	/// Starts a new fetch every 5 seconds without waiting for the previous one; while offline, an
	/// active action is finished.
	/// </summary>
	public IEnumerator InternetMonitor()
	{
		while (true)
		{
			var internetErr = Application.internetReachability == NetworkReachability.NotReachable;

			if (!internetErr)
            {
                StartCoroutine(UpdateActionsFromParse());
            }
			else if (IsActionActive())
            {
				FinishAction();
            }

			yield return new WaitForSeconds(5f);
		}
	}

	public IEnumerator UpdateActionsFromParse()
	{
		var getTask = ParseObject.GetQuery("SpecialOffers").FindAsync();
		yield return StartCoroutine(WaitForTask(getTask));

		if (!getTask.IsFaulted)
		{
			// The list is rebuilt only after a successful fetch, so a failed query keeps the
			// previous actions.
			allActions.Clear();

			foreach (ParseObject po in getTask.Result)
			{
                var action = new RAction();
                action.Name = po["name"].ToString();
                action.TypeName = po["type"].ToString();
                var startTime = po["start"].ToString();
				var finishTime = po["finish"].ToString();
                // Times are parsed as local, day-first values in the given format and are later
                // compared with DateTime.Now.
                action.Start = DateTime.ParseExact(startTime, "dd.MM.yyyy HH:mm:ss", new CultureInfo("de-De"));
                action.Finish = DateTime.ParseExact(finishTime, "dd.MM.yyyy HH:mm:ss", new CultureInfo("de-De"));
                // The id comes from name and type, e.g. name "sale" and type "gold" give
                // "sale_gold", so an offer keeps its id across fetches.
                action.ParseObjectID = action.Name + "_" + action.TypeName;

				List<object> localizationsObjects	= (List<object>)po["localizations"];
				List<object> parametersObjects		= (List<object>)po["params"];

				var parameters = new List<Parameter>();
				var localizations = new List<Localization>();

				foreach (var locObject in localizationsObjects)
                {
                    var localizationDict = (IDictionary<string,object>)locObject;
					var localization = new Localization();
                    localization.Lang		= localizationDict["language"].ToString();
                    localization.Text		= localizationDict["text"].ToString();
					localization.Caption	= localizationDict["caption"].ToString();
					localization.PictureURL	= localizationDict["picture_url"].ToString();
					localization.IconURL	= localizationDict["icon_url"].ToString();
					localizations.Add(localization);
				}

                foreach (var paramObject in parametersObjects)
				{
                    var paramDict = (IDictionary<string,object>)paramObject;
					var parameter = new Parameter();
                    parameter.Param	= paramDict["param"].ToString();
                    parameter.Value	= paramDict["value"].ToString();
                    parameters.Add(parameter);
				}

				action.localizations	= localizations;
				action.parameters		= parameters;

				allActions.Add(action);
			}

			TryStartAction();
		}
	}

    /// <summary>
    /// Returns the first action whose window strictly contains the current time and that has a
    /// localization for the game language, falling back to English except for Russian; it also
    /// stores the chosen localization. With no match it returns null and leaves the stored
    /// localization unchanged.
    /// </summary>
    private RAction ComputeResemblingAction()
    {
		RAction resembling = null;

	    foreach (var action in allActions)
        {
            var now = DateTime.Now;
            if (now > action.Start && now < action.Finish)
	        {
				var lang = SingletonMonoBehaviour<BuildVersions>.Instance.GetShortLanguageName();
				Localization localization = action.localizations.Find(loc => loc.Lang.ToLower() == lang);
				if (localization == null && lang != "ru")
					localization = action.localizations.Find(loc => loc.Lang.ToLower() == "en");
				if (localization != null)
				{
					resembling = action;
					actionPreferableLocalization = localization;
					break;
				}
            }
        }

		return resembling;
    }

	double ComputeSecondsLeft()
	{
		// Also writes the field, so callers see -1 when no action is set; a finish time already
		// passed gives a negative value.
		secondsLeft = -1;
		if (activeAction != null)
		{
			var diff = activeAction.Finish - DateTime.Now;
			secondsLeft = diff.TotalSeconds;
		}
		return secondsLeft;
	}

	public bool	IsActionActive()
	{
		// An action counts as active only while it is set and has time left.
		var result = secondsLeft > 0 && activeAction != null;
		return result;
	}

	/// <summary>
	/// Reselects the active action from the current list. The dialog is requested only when the
	/// selected action's id differs from the stored one, so repeated 5-second refreshes of the same
	/// offer do not reopen it.
	/// </summary>
	public void TryStartAction()
	{
		bool prevActionIsActive = IsActionActive();

		activeAction = ComputeResemblingAction();
		secondsLeft = ComputeSecondsLeft();

        if (prevActionIsActive && !IsActionActive())
            FinishAction();

		if (!IsActionActive())
			prevActionParseObjectID = "";
		else
		{
			if (prevActionParseObjectID != activeAction.ParseObjectID)
				remoteActionDialogRequested = true;
			prevActionParseObjectID = activeAction.ParseObjectID;
		}
	}

	public void FinishAction()
	{
		activeAction = null;
		actionPreferableLocalization = null;
		secondsLeft = -1;
        // Clearing the stored id means the same offer, if selected again later, requests its
        // dialog again.
        prevActionParseObjectID = "";
	}

	public void OpenRemoteActionDialog()
	{
		var wc = WindowManager.instance.OpenWindow(WindowTypes.RemoteAction);
		var script = wc.mainWindowScript as RemoteActionDialog;
        script.SetAction(activeAction, actionPreferableLocalization);
	}
}
