/*
 * Logs the set's item count, then each item's index and name, once in the frame Space is pressed.
 */
using UnityEngine;

namespace SellaTro.Sets
{
    public class ThingMonitor : MonoBehaviour
    {
        public ThingRuntimeSet Set;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Debug.Log("There are " + Set.Items.Count + " items in the set");
                for (int i = 0; i < Set.Items.Count; i++)
                {
                    Debug.Log("Item " + i + ": " + Set.Items[i].name);
                }
            }
        }
    }
}
