// Stand-in for the Parse SDK's objects and queries (Parse.ParseObject, Parse.ParseQuery<T>): a plain stand-in written for this project from its callers.
// An in-process store instead of the Parse server: a save really stores the object in the file
// parse.json under Application.persistentDataPath, and gets and queries read it back. The tasks are
// already complete when returned; a failure is a faulted task.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public ParseObject(string className) { ClassName = className; }

        public string ClassName { get; private set; }

        /// <summary>Null until the first save assigns one.</summary>
        public string ObjectId { get; internal set; }

        public ICollection<string> Keys { get { return data.Keys; } }

        /// <summary>
        /// Values: null, strings, numbers, bools, DateTime, ParseObject (stored as a pointer), and
        /// lists and dictionaries of those; anything else throws ArgumentException. A missing key throws
        /// KeyNotFoundException. Read back, lists are List&lt;object&gt; and dictionaries Dictionary&lt;string, object&gt;.
        /// </summary>
        public object this[string key]
        {
            get { return data[key]; }
            set { ParseStore.Check(value); data[key] = value; }
        }

        /// <summary>Stores the object (its unsaved ParseObject values first); fields it does not hold are kept.</summary>
        public Task SaveAsync()
        {
            try
            {
                ParseStore.Save(this, null);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className, new List<KeyValuePair<string, object>>());
        }

        public override string ToString() { return ClassName + " " + ObjectId; }
    }

    public class ParseQuery<T> where T : ParseObject
    {
        readonly string className;
        readonly List<KeyValuePair<string, object>> where;

        internal ParseQuery(string className, List<KeyValuePair<string, object>> where)
        {
            this.className = className;
            this.where = where;
        }

        /// <summary>A new query that also asks that key equal value.</summary>
        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            return new ParseQuery<T>(className, new List<KeyValuePair<string, object>>(where) { new KeyValuePair<string, object>(key, value) });
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            try
            {
                return Task.FromResult<IEnumerable<T>>(ParseStore.Find(className, where).Cast<T>().ToList());
            }
            catch (Exception e)
            {
                return Task.FromException<IEnumerable<T>>(e);
            }
        }

        /// <summary>Faults with ParseException (ObjectNotFound) when there is no such object.</summary>
        public Task<T> GetAsync(string objectId)
        {
            try
            {
                var found = ParseStore.Find(className, new List<KeyValuePair<string, object>>(where) { new KeyValuePair<string, object>("objectId", objectId) }).Cast<T>().FirstOrDefault();
                if (found != null) return Task.FromResult(found);
                return Task.FromException<T>(new ParseException(ParseException.ErrorCode.ObjectNotFound, "no " + className + " object with id " + objectId));
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }
    }
}
