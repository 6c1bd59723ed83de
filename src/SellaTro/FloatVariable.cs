/*
 * Holds one float in an asset that several components can share by reference.
 */
using UnityEngine;

namespace SellaTro
{
    [CreateAssetMenu(fileName = "New FloatVariable", menuName = "ZALRILIX/Float Variable")]
    public class FloatVariable : ScriptableObject
    {
        public float Value;
    }
}
