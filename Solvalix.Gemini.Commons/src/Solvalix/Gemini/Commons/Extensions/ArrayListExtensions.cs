using System.Collections;
using System.Collections.Generic;

namespace SolvaLix.Gemini.Commons.Extensions
{
    public static class ArrayListExtensions
    {

        /// <summary>
        /// Converts an ArrayList to an array
        /// </summary>
        /// <typeparam name="T">The type of the resulting array</typeparam>
        /// <param name="array">The arraylist</param>
        public static T[] ToArray<T>(this ArrayList array)
        {
            // Throws InvalidCastException if any element is not a T. An empty list gives an empty
            // array.
            return (T[])array.ToArray(typeof(T));
        }

        public static List<T> ToList<T>(this ArrayList array)
        {
            // Copies through an intermediate array, so the List<T> does not follow later changes
            // to the ArrayList.
            return new List<T>(ToArray<T>(array));
        }
    }
}
