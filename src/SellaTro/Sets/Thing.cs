/*
 * Keeps this component listed in the assigned ThingRuntimeSet exactly while it is enabled, adding
 * it on enable and removing it on disable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Sets
{
    public class Thing : MonoBehaviour
    {
        public ThingRuntimeSet RuntimeSet;

        private void OnEnable()
        {
            RuntimeSet.Add(this);
        }

        private void OnDisable()
        {
            RuntimeSet.Remove(this);
        }
    }
}
