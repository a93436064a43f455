// Stand-in for the Parse server: a plain stand-in written for this project from its callers, the in-process store behind the Parse stand-in.
// One file, parse.json under Application.persistentDataPath: { className: { objectId: { key: value } } },
// a ParseObject value kept as {"__type":"Pointer",...} and a DateTime as {"__type":"Date",...}. The file
// is read at each call and written at each save, under one lock (task continuations run on other threads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using OnePF;
using UnityEngine;

namespace Parse
{
    internal static class ParseStore
    {
        /// <summary>The stored field that holds a user's password hash; it is never read into an object.</summary>
        internal const string PasswordKey = "_hashed_password";
        static readonly object gate = new object();

        internal static string FilePath { get { return Path.Combine(Application.persistentDataPath, "parse.json"); } }

        static Dictionary<string, object> Load()
        {
            var path = FilePath;
            if (!File.Exists(path)) return new Dictionary<string, object>();
            return JsonText.Read(File.ReadAllText(path)) as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        static void Write(Dictionary<string, object> db)
        {
            var path = FilePath;
            File.WriteAllText(path + ".tmp", JsonText.Write(db));
            File.Move(path + ".tmp", path, true);
        }

        static Dictionary<string, object> Table(Dictionary<string, object> db, string className)
        {
            object t;
            if (!db.TryGetValue(className, out t)) db[className] = t = new Dictionary<string, object>();
            return (Dictionary<string, object>)t;
        }

        /// <summary>Throws ArgumentException for a value the store cannot keep.</summary>
        internal static void Check(object v)
        {
            if (v == null || v is string || v is bool || v is DateTime || v is ParseObject) return;
            if (!(v is Enum) && !(v is char) && v is IConvertible && Type.GetTypeCode(v.GetType()) >= TypeCode.SByte && Type.GetTypeCode(v.GetType()) <= TypeCode.Decimal) return;
            var dict = v as IDictionary;
            if (dict != null)
            {
                foreach (DictionaryEntry e in dict)
                {
                    if (!(e.Key is string)) throw new ArgumentException("Parse: dictionary keys must be strings, not " + e.Key.GetType().Name);
                    Check(e.Value);
                }
                return;
            }
            var list = v as IEnumerable;
            if (list != null) { foreach (var item in list) Check(item); return; }
            throw new ArgumentException("Parse: invalid type for value: " + v.GetType().FullName);
        }

        static object Encode(object v, Func<ParseObject, string> idOf)
        {
            var po = v as ParseObject;
            if (po != null) return new Dictionary<string, object> { { "__type", "Pointer" }, { "className", po.ClassName }, { "objectId", idOf(po) } };
            if (v is DateTime) return new Dictionary<string, object> { { "__type", "Date" }, { "iso", ((DateTime)v).ToString("o", CultureInfo.InvariantCulture) } };
            if (v == null || v is string) return v;
            var dict = v as IDictionary;
            if (dict != null)
            {
                var d = new Dictionary<string, object>();
                foreach (DictionaryEntry e in dict) d[(string)e.Key] = Encode(e.Value, idOf);
                return d;
            }
            var list = v as IEnumerable;
            if (list != null) return list.Cast<object>().Select(x => Encode(x, idOf)).ToList();
            return v;
        }

        static object Decode(object v)
        {
            var dict = v as Dictionary<string, object>;
            if (dict != null)
            {
                object type;
                dict.TryGetValue("__type", out type);
                if ((type as string) == "Pointer")
                {
                    // As from the server: a pointer only, its fields are not fetched.
                    var p = Create((string)dict["className"]);
                    p.ObjectId = dict["objectId"] as string;
                    return p;
                }
                if ((type as string) == "Date") return DateTime.Parse((string)dict["iso"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return dict.ToDictionary(e => e.Key, e => Decode(e.Value));
            }
            var list = v as List<object>;
            if (list != null) return list.Select(Decode).ToList();
            return v;
        }

        static ParseObject Create(string className)
        {
            return className == "_User" ? new ParseUser() : new ParseObject(className);
        }

        static ParseObject Read(string className, string objectId, Dictionary<string, object> record)
        {
            var o = Create(className);
            o.ObjectId = objectId;
            foreach (var e in record)
                if (e.Key != PasswordKey) o.data[e.Key] = Decode(e.Value);
            return o;
        }

        /// <summary>Saves obj (and its ParseObject values); extra may add stored fields to obj's record.</summary>
        internal static void Save(ParseObject obj, Action<Dictionary<string, object>> extra)
        {
            lock (gate)
            {
                var db = Load();
                var fresh = new List<ParseObject>();
                try
                {
                    Put(db, obj, new HashSet<ParseObject>(), fresh, extra);
                    Write(db);
                }
                catch
                {
                    foreach (var o in fresh) o.ObjectId = null;
                    throw;
                }
            }
        }

        static string Put(Dictionary<string, object> db, ParseObject o, HashSet<ParseObject> seen, List<ParseObject> fresh, Action<Dictionary<string, object>> extra)
        {
            if (o.ObjectId == null)
            {
                // New ids are ten hex characters cut from a GUID, unlike Parse Server, whose
                // object ids are ten random letters and digits.
                o.ObjectId = Guid.NewGuid().ToString("N").Substring(0, 10);
                fresh.Add(o);
            }
            if (!seen.Add(o)) return o.ObjectId;
            var table = Table(db, o.ClassName);
            object old;
            var record = table.TryGetValue(o.ObjectId, out old) ? (Dictionary<string, object>)old : new Dictionary<string, object>();
            // Only the object's own fields and what extra adds are stored; no createdAt or
            // updatedAt is set, unlike Parse Server, which stamps both on each save.
            foreach (var e in o.data.ToList())
                record[e.Key] = Encode(e.Value, child => Put(db, child, seen, fresh, null));
            if (extra != null) extra(record);
            table[o.ObjectId] = record;
            return o.ObjectId;
        }

        /// <summary>The objects of a class whose fields equal the given values ("objectId" matches the id).</summary>
        internal static List<ParseObject> Find(string className, List<KeyValuePair<string, object>> where)
        {
            lock (gate)
            {
                var table = Table(Load(), className);
                var wanted = where.Select(w => new KeyValuePair<string, string>(w.Key, JsonText.Write(Encode(w.Value, o => o.ObjectId)))).ToList();
                var result = new List<ParseObject>();
                // Every matching record is returned, unlike a Parse query, which by default
                // returns at most 100 results.
                foreach (var row in table)
                {
                    var record = (Dictionary<string, object>)row.Value;
                    bool match = wanted.All(w =>
                    {
                        object v;
                        if (w.Key == "objectId") return JsonText.Write(row.Key) == w.Value;
                        return record.TryGetValue(w.Key, out v) && JsonText.Write(v) == w.Value;
                    });
                    if (match) result.Add(Read(className, row.Key, record));
                }
                return result;
            }
        }

        /// <summary>Stores a new user unless the name is taken.</summary>
        internal static void SignUp(ParseUser user, string passwordHash)
        {
            lock (gate)
            {
                if (Find("_User", new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("username", user.Username) }).Any(u => u.ObjectId != user.ObjectId))
                    throw new ParseException(ParseException.ErrorCode.UsernameTaken, "username " + user.Username + " already taken");
                Save(user, record => record[PasswordKey] = passwordHash);
            }
        }

        /// <summary>The user with this name and password hash, or null.</summary>
        internal static ParseUser LogIn(string username, string passwordHash)
        {
            lock (gate)
            {
                foreach (var row in Table(Load(), "_User"))
                {
                    var record = (Dictionary<string, object>)row.Value;
                    object name, hash;
                    if (record.TryGetValue("username", out name) && (name as string) == username
                        && record.TryGetValue(PasswordKey, out hash) && (hash as string) == passwordHash)
                        return (ParseUser)Read("_User", row.Key, record);
                }
                return null;
            }
        }
    }
}
