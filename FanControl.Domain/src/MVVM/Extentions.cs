/*
 * Helpers that append a sequence to an ObservableCollection and round floating-point values to
 * int.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FanControl.MVVM
{
    public static class Extentions
    {
        public static void AddRange<T>(this ObservableCollection<T> observableCollection, IEnumerable<T> items)
        {
            // Items are added one at a time, so CollectionChanged fires once per item.
            foreach (var item in items)
            {
                observableCollection.Add(item);
            }
        }

        public static int RoundToInt32(this float fp)
        {
            // Math.Round defaults to rounding halves to even: 2.5 gives 2 and 3.5 gives 4.
            return (int)Math.Round(fp);
        }

        public static int RoundToInt32(this double d)
        {
            return (int)Math.Round(d);
        }
    }
}
