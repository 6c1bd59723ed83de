/*
 * Deactivates the GameObjects of Things in a shared set, either all of them or one picked at
 * random.
 */
using UnityEngine;

namespace SellaTro.Sets
{
    public class ThingDisabler : MonoBehaviour
    {
        public ThingRuntimeSet Set;

        public void DisableAll()
        {
            // Runs backwards because each SetActive(false) fires Thing.OnDisable, which removes
            // that item from this same list.
            for (int i = Set.Items.Count - 1; i >= 0; i--)
            {
                Set.Items[i].gameObject.SetActive( false );
            }
        }

        public void DisableRandom()
        {
            // The integer Range excludes its maximum, so with 3 items the index is 0, 1 or 2, and
            // the set must not be empty.
            int index = Random.Range(0, Set.Items.Count);
            Set.Items[index].gameObject.SetActive(false);            
        }
    }
}
