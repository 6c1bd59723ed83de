/*
 * Holds one int in an asset that several components can share by reference.
 */
using UnityEngine;

namespace SellaTro
{
    [CreateAssetMenu(fileName = "New IntVariable", menuName = "ZALRILIX/Integer Variable")]
    public class IntVariable : ScriptableObject
    {
        public int Value;
    }
}
