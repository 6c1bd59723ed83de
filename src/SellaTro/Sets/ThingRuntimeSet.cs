using UnityEngine;

namespace SellaTro.Sets
{
    /// <summary>
    /// Concrete subclass so the generic set can be created as an asset from the menu.
    /// </summary>
    [CreateAssetMenu]
    public class ThingRuntimeSet : RuntimeSet<Thing>
    {
        //no need to do anything here
    }
}
