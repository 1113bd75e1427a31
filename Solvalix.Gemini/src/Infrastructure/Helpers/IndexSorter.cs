/*
 * Comparers for LabelIndex entries, all ordering null before non-null, plus a reflection-based
 * sorter for IssueSortKey lists. The five comparers differ only in the key they compare: SortKey
 * unboxed as string, int or long, Sequence, or Label.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Models;
using System;
using System.Collections;
using System.Linq;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class AlphaComparer : IComparer<LabelIndex>
    {
        public int Compare(LabelIndex x, LabelIndex y)
        {
            int result = 0;

            if (x == null && y == null)
            {
                result = 0;
            }
            else if (x == null)
            {
                result = -1;
            }
            else if (y == null)
            {
                result = 1;
            }
            else
            {
                // The method casts SortKey to string, so a non-string key throws
                // InvalidCastException.
                var xv = (string)x.SortKey;
                var yv = (string)y.SortKey;

                result = xv.CompareTo(yv);
            }

            return result;
        }
    }

    public class NumericComparer : IComparer<LabelIndex>
    {
        public int Compare(LabelIndex x, LabelIndex y)
        {
            int result = 0;

            if (x == null && y == null)
            {
                result = 0;
            }
            else if (x == null)
            {
                result = -1;
            }
            else if (y == null)
            {
                result = 1;
            }
            else
            {
                // Unboxing requires SortKey to hold a boxed int exactly; a long or short key
                // throws.
                var xv = (int)x.SortKey;
                var yv = (int)y.SortKey;

                result = xv.CompareTo(yv);
            }

            return result;
        }
    }

    public class SequenceComparer : IComparer<LabelIndex>
    {
        public int Compare(LabelIndex x, LabelIndex y)
        {
            int result = 0;

            if (x == null && y == null)
            {
                result = 0;
            }
            else if (x == null)
            {
                result = -1;
            }
            else if (y == null)
            {
                result = 1;
            }
            else
            {
                var xv = x.Sequence;
                var yv = y.Sequence;

                result = xv.CompareTo(yv);
            }

            return result;
        }
    }

    public class LabelComparer : IComparer<LabelIndex>
    {
        public int Compare(LabelIndex x, LabelIndex y)
        {
            int result = 0;

            if (x == null && y == null)
            {
                result = 0;
            }
            else if (x == null)
            {
                result = -1;
            }
            else if (y == null)
            {
                result = 1;
            }
            else
            {
                var xv = x.Label;
                var yv = y.Label;

                result = xv.CompareTo(yv);
            }

            return result;
        }
    }

    public class DateComparer : IComparer<LabelIndex>
    {
        public int Compare(LabelIndex x, LabelIndex y)
        {
            int result = 0;

            if (x == null && y == null)
            {
                result = 0;
            }
            else if (x == null)
            {
                result = -1;
            }
            else if (y == null)
            {
                result = 1;
            }
            else
            {
                // SortKey must hold a boxed long.
                long xv = (long)x.SortKey;
                long yv =(long) y.SortKey;

                result = xv.CompareTo(yv);
            }

            return result;
        }
    }

    public static class GenericSorter
    {
        public enum SortDirection
        {
            Ascending,
            Decending
        }  
 
        /// <summary>
        /// propertyName must name a public property of the object's runtime type, or GetProperty
        /// returns null and the call throws. A null object yields null.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj != null)
            {
                return obj.GetType().GetProperty(propertyName).GetValue(obj, null);
            }

            return null;
        }

        /// <summary>
        /// The caller's variable is replaced by a new sorted list, and the original list is not
        /// reordered. The property values are compared with the default comparer, so they must be
        /// mutually comparable. Equal values keep their order because OrderBy is stable.
        /// </summary>
        public static void SortByProperty( ref List<IssueSortKey> list,  string propertyName,  SortDirection direction)
        {           
                list = direction == SortDirection.Ascending ? list.OrderBy(prop => GetPropertyValue(prop, propertyName)).ToList() : list.OrderByDescending(prop => GetPropertyValue(prop, propertyName)).ToList();
        }       

    }
}
