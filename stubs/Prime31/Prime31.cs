// Stand-in for Prime31's shared code (Prime31.Utils, and the P31RestKit namespace that src only imports): a plain stand-in written for this project from its callers.
using System.Collections;
using UnityEngine;

namespace Prime31
{
    public static class Utils
    {
        /// <summary>Logs a result; dictionaries and lists as JSON text.</summary>
        public static void logObject(object obj)
        {
            Debug.Log(obj is IEnumerable && !(obj is string) ? OnePF.JsonText.Write(obj) : obj);
        }
    }
}

namespace P31RestKit
{
    /// <summary>Imported by one file; nothing of it is called.</summary>
    internal static class ImportedOnly { }
}
