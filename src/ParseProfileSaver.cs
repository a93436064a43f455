/*
 * Mirrors the local player profile into a Parse object. SyncProfile starts at most one save
 * coroutine, and at most one per 90 seconds. The coroutine finds or creates the Parse object,
 * copies profile data into it, saves it and records its object id back into the profile. The
 * loaded object is cached in _profileObject and reused by later saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Parse;
using UnityEngine;

public class ParseProfileSaver : SingletonMonoBehaviour<ParseProfileSaver>
{
    /// <summary>
    /// Minimum number of seconds between the end of one save and the start of the next.
    /// </summary>
    public const int SaveDelay = 90;
    public const string ParseProfileClassName = "ProfileData";

    #region Data
    private ParseObject _profileObject;
    private bool _saveInProgress;
    /// <summary>
    /// A date far in the past lets the first SyncProfile call pass the delay check.
    /// </summary>
    private DateTime _lastSaveTime = new DateTime(2000, 1, 1);
    #endregion


    #region PublicMethods
    public void SyncProfile()
    {
        if ((DateTime.Now - _lastSaveTime).TotalSeconds < SaveDelay || _saveInProgress)
            return;
        StartCoroutine(SaveCourutine());
    }

    public string GetSerializedVersion()
    {
        // Returns the version on the cached Parse object, empty when nothing is cached or the key
        // is absent.
        if (_profileObject != null && _profileObject.Keys.Contains("version"))
            return _profileObject["version"] as string;
        return string.Empty;
    }
    #endregion

    #region PrivateMethods
    /// <summary>
    /// Overwrites the cached object's fields with current profile data; any exception is logged,
    /// leaving the fields set before it in place.
    /// </summary>
    private void ModifyProfileObject()
    {
        try
        {
            if (_profileObject == null)
            {
                Debug.LogError("_profileObject == null in parse ModifyProfileObject");
                return;
            }

            {
                var b = SingletonMonoBehaviour<BuildVersions>.Instance;
                if (b != null)
                {
                    var version = b.GetSetting("version");
                    _profileObject["version"] = version;
                }
            }

            var p = ProfileService.instance;
            if (p == null)
                return;

            var cd = p.commonData;
            _profileObject["coins"] = cd.gold;
            _profileObject["stars"] = cd.stars;
            _profileObject["ressurectionBonusPackShowed"] = cd.ressurectionBonusPackShowed;
            _profileObject["belnotiaUserId"] = cd.belnotiaUserId;

            // Only opened levels are stored, keyed like MissionsData, each as a map of its result
            // and award counts.
            var levels = new Dictionary<string, object>();
            foreach (var pair in p.MissionsData)
            {
                var level = pair.Value;
                if (!level.opened)
                    continue;
                levels[pair.Key] = new Dictionary<string, object>
                {
                    {"opened", level.opened},
                    {"result", level.levelResult.ToString()},
                    {"award", level.award},
                    {"mcoinsAward", level.mcoinsAward},
                    {"medkitAward", level.medkitAward},
                    {"resurrectionAward", level.resurrectionAward},
                    {"fireworksAward", level.fireworksAward},
                    {"airstrikeAward", level.airstrikeAward},
                    {"score", level.score},
                };
            }
            _profileObject["levelData"] = levels;

            var pd = p.purchasesData;
            _profileObject["supplies"] = pd.SerializeSupplies();
            _profileObject["upgrades"] = pd.SerializeUpgrades();
            _profileObject["castleUpgrades"] = pd.SerializeCastleItems();

            _profileObject["commonStatistic"] = p.StatData.GetCommonStatistic();
            _profileObject["purchases"] = p.StatData.Purchases;

            var buildVersions = SingletonMonoBehaviour<BuildVersions>.Instance;
            // The rating is written only on Google builds and only once the player has given a
            // positive mark.
            if (buildVersions != null && buildVersions.IsGoogle && p.rateMeData.mark > 0)
            {
                _profileObject["rateMark"] = p.rateMeData.mark;
            }

        }
        catch (Exception exc)
        {
            Debug.LogException(exc);
        }
        
    }

    /// <summary>
    /// Lets a coroutine wait for a task by checking it once per frame.
    /// </summary>
    private IEnumerator WaitForTask(Task task)
    {
        while (!task.IsCompleted)
            yield return null;
    }

    private IEnumerator SaveCourutine()
    {
        _saveInProgress = true;
        Debug.Log("starting save profile to parse");

        yield return new WaitForSeconds(5f);

        yield return StartCoroutine(GetProfileObject());

        if (_profileObject != null)
        {
            ModifyProfileObject();
            var saveTask = _profileObject.SaveAsync();
            yield return StartCoroutine(WaitForTask(saveTask));

            // Storing ObjectId lets the next session load this object by id instead of searching
            // by device.
            if (!saveTask.IsFaulted)
            {
                ProfileService.instance.ParseId = _profileObject.ObjectId;
                Debug.Log("profile saved on parse");
            }
            else
            {
                Debug.LogError("can't save profile to parse. " + saveTask.Exception);
            }
        }
        else
        {
            Debug.LogWarning("can't save profile to parse");
        }
        // Updated on failure too, so a failed save also waits SaveDelay before the next attempt.
        _lastSaveTime = DateTime.Now;
        _saveInProgress = false;
    }

    /// <summary>
    /// Resolves the profile object in order: the cached one, then a fetch by the id stored in the
    /// profile, then a search by device identifier, and finally a new unsaved object tagged with
    /// the device identifier. It waits first until the network is reachable.
    /// </summary>
    private IEnumerator GetProfileObject()
    {
        while (Application.internetReachability == NetworkReachability.NotReachable)
            yield return new WaitForSeconds(5f);

        if (_profileObject != null)
            yield break;

        var parseId = ProfileService.instance.ParseId;
        if (!string.IsNullOrEmpty(parseId))
        {
            var getTask = ParseObject.GetQuery(ParseProfileClassName).GetAsync(parseId);
            yield return StartCoroutine(WaitForTask(getTask));
            if (!getTask.IsFaulted)
            {
                _profileObject = getTask.Result;
                Debug.Log("parse profile loaded with id " + _profileObject.ObjectId);
                yield break;
            }
            Debug.LogError("can't find parse profile with id " + parseId);
        }

        var findTask = ParseObject.GetQuery(ParseProfileClassName)
            .WhereEqualTo("deviceId", SystemInfo.deviceUniqueIdentifier)
            .FindAsync();
        yield return StartCoroutine(WaitForTask(findTask));
        if (!findTask.IsFaulted)
        {
            // Takes the first match and stores its id so later sessions fetch it directly.
            if (findTask.Result != null)
                foreach (var p in findTask.Result)
                {
                    _profileObject = p;
                    ProfileService.instance.ParseId = _profileObject.ObjectId;
                    Debug.Log("parse profile was found by device id. Profile id " + _profileObject.ObjectId);
                    yield break;
                }
            Debug.Log("can't find parse profile by device id");
        }

        Debug.Log("creating new parse object for profile");
        // The new object gets an ObjectId only after SaveCourutine saves it.
        _profileObject = new ParseObject(ParseProfileClassName);
        _profileObject["deviceId"] = SystemInfo.deviceUniqueIdentifier;
    }
    #endregion
}
