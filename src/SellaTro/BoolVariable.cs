/*
 * Holds one bool in an asset that several components can share by reference.
 */
using UnityEngine;

namespace SellaTro
{
    [CreateAssetMenu(fileName = "New BoolVariable", menuName = "ZALRILIX/Bool Variable")]
    public class BoolVariable : ScriptableObject
    {
        public bool Value;
    }
}
