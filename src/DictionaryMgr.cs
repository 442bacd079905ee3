using System;
using System.Collections.Generic;
using CompoundDatabaseClassLibrary.Actions;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Utility class that creates dictionaries with key of type string (having case insensitive behavior).
    /// </summary>
    public static class DictionaryMgr
    {

        /// <summary>
        /// Create Dictionary<string, T> which behaves as a case insensitive dictionary.
        /// </summary>
        /// <typeparam name="T">Any type</typeparam>
        public class Dictionary_StringToBase<T> : Dictionary<string, T>
        {

            /// <summary>
            /// This hides Dictionary.Add rather than overriding it. Case is ignored only when the
            /// object is used through this type; through Dictionary&lt;string,T&gt; or its indexer,
            /// keys are taken as given. Null keys throw NullReferenceException.
            /// </summary>
            public void Add(string key, T val)
            {
                base.Add(key.ToLower(), val);
            }

            /// <summary>
            /// Lowercases the key the same way as Add, so lookups match what was stored.
            /// </summary>
            public bool TryGetValue(string key, out T val)
            {
                return base.TryGetValue(key.ToLower(), out val);
            }
        }

        /// <summary>
        /// Dictionary_StringToBase whose value is an Integer id
        /// </summary>
        public class Dictionary_StringToId : Dictionary_StringToBase<int>
        {

        }

        /// <summary>
        /// Dictionary_StringToBase whose value is an Data object.
        /// </summary>
        public class Dictionary_StringToDataObject<T> : Dictionary_StringToBase<T> where T : Data
        {
        }
    }
}
