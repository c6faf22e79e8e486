/*
 * Appends a clone of each source element to the destination list and keeps the entries it already
 * holds; if either list is null, it does nothing.
 */
using System;
using System.Collections.Generic;

namespace RALLAZO.TfsInterfaces
{
    public static class ListUtilities
    {
        public static void CopyList<T>(List<T> source, List<T> destination) where T : ICloneable
        {
            if (source == null || destination == null)
                return;
            foreach (T item in source)
                destination.Add((T)item.Clone());
        }
    }
}
