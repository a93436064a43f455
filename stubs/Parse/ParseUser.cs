// Stand-in for the Parse SDK's users, errors, analytics and start-up behaviour (ParseUser, ParseException, ParseAnalytics, ParseInitializeBehaviour): a plain stand-in written for this project from its callers.
// Users sign up into and log in from the in-process store (ParseStore); analytics calls are logged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        string password;

        public ParseUser() : base("_User") { }

        public string Username { get { return Text("username"); } set { this["username"] = value; } }
        public string Email { get { return Text("email"); } set { this["email"] = value; } }
        /// <summary>Kept only as a hash in the store; never read back.</summary>
        public string Password { internal get { return password; } set { password = value; } }

        string Text(string key) { object v; return data.TryGetValue(key, out v) ? v as string : null; }

        static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
        }

        /// <summary>Faults with ParseException: UsernameMissing, PasswordMissing or UsernameTaken.</summary>
        public Task SignUpAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(Username)) throw new ParseException(ParseException.ErrorCode.UsernameMissing, "cannot sign up a user with an empty name");
                if (string.IsNullOrEmpty(password)) throw new ParseException(ParseException.ErrorCode.PasswordMissing, "cannot sign up a user with an empty password");
                ParseStore.SignUp(this, Hash(password));
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        /// <summary>Faults with ParseException (ObjectNotFound) when no user has this name and password.</summary>
        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            try
            {
                var user = ParseStore.LogIn(username, Hash(password));
                if (user == null) return Task.FromException<ParseUser>(new ParseException(ParseException.ErrorCode.ObjectNotFound, "invalid login parameters"));
                return Task.FromResult(user);
            }
            catch (Exception e)
            {
                return Task.FromException<ParseUser>(e);
            }
        }
    }

    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            OtherCause = -1,
            ObjectNotFound = 101,
            UsernameMissing = 200,
            PasswordMissing = 201,
            UsernameTaken = 202
        }

        public ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause) { Code = code; }

        public ErrorCode Code { get; private set; }
    }

    public static class ParseAnalytics
    {
        public static Task TrackAppOpenedAsync()
        {
            Debug.Log("Parse analytics: app opened");
            return Task.CompletedTask;
        }

        public static Task TrackEventAsync(string name, IDictionary<string, string> dimensions = null)
        {
            var text = dimensions == null ? "" : " {" + string.Join(", ", dimensions.Select(d => d.Key + "=" + d.Value)) + "}";
            Debug.Log("Parse analytics: " + name + text);
            return Task.CompletedTask;
        }
    }

    /// <summary>The component that starts Parse with the application's keys (here: the in-process store).</summary>
    public class ParseInitializeBehaviour : MonoBehaviour
    {
        public string applicationID;
        public string dotnetKey;

        public virtual void Awake()
        {
            Debug.Log("Parse: initialized for application " + applicationID + ", data kept in " + ParseStore.FilePath);
        }
    }
}
