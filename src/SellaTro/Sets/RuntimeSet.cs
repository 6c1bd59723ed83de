/*
 * Keeps a duplicate-free list of objects in an asset, so scene objects can find each other at
 * runtime. Add skips items already present, and Remove skips absent ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Sets
{
    [System.Serializable]
    public class RuntimeSet<T> : ScriptableObject
    {
        public List<T> Items = new List<T>();

        public void Add(T thisThing)
        {
            if (!Items.Contains(thisThing))
                Items.Add(thisThing);
        }

        public void Remove(T thisThing)
        {
            if (Items.Contains(thisThing))
                Items.Remove(thisThing);
        }
    }
}
