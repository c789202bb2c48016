using System.Collections.Generic;

namespace FanControl.ViewModels.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// Add elements of collection to existing collection
        /// </summary>
        /// <typeparam name="T">Key type in dictionary</typeparam>
        /// <typeparam name="U">Value type in dictionary</typeparam>
        public static void AddRange<T, U>(this IDictionary<T, U> dictionary, IEnumerable<KeyValuePair<T, U>> keyValuePairs)
        {
            // Uses Add, so a key that is already present throws ArgumentException, and pairs added
            // before it stay in the dictionary.
            foreach (var keyValuePair in keyValuePairs)
            {
                dictionary.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }
}
