// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): sequence helpers.
using System;
using System.Collections.Generic;

namespace JalraLia.NET.Common.Utils.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }
    }
}
