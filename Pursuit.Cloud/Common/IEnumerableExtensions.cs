/*
 * Null-tolerant helpers for sequences, so callers need no separate null checks before testing for
 * emptiness or iterating.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pursuit.Common
{
    public static class IEnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            // The emptiness check and the foreach each enumerate the sequence, so a lazy source
            // runs twice.
            if (items.IsNullOrEmpty())
                return;

            foreach (var item in items)
            {
                // Null elements are skipped, so action never receives null.
                if (item != null)
                    action(item);
            }
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            // Any stops at the first element, so this check does not walk a whole sequence.
            return items == null || !items.Any();
        }

        public static bool HasValues<T>(this IEnumerable<T> items)
        {
            return !items.IsNullOrEmpty();
        }
    }
}
