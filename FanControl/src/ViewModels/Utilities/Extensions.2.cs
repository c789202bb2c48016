/*
 * Adds every pair to the dictionary in enumeration order through Add, so a duplicate key throws
 * and the pairs before it stay added.
 */
using FanControl.Domain.Utilities;
using System.Collections.Generic;

namespace FanControl.ViewModels.Utilities
{
    public static class Extensions
    {
        public static void AddRange<T, U>(
            this IDictionary<T, U> dictionary,
            IEnumerable<KeyValuePair<T, U>> keyValuePairs)
        {
            foreach (var (Key, Value) in keyValuePairs)
            {
                dictionary.Add(Key, Value);
            }
        }
    }
}
