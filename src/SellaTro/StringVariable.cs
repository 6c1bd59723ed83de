/*
 * Holds one string in an asset behind a property, and its serialized private field starts as an
 * empty string, not null.
 */
using UnityEngine;

namespace SellaTro
{
    [CreateAssetMenu(fileName = "New StringVariable",menuName = "ZALRILIX/String Variable")]
    public class StringVariable : ScriptableObject
    {
        [SerializeField] 
        private string value = "";

        public string Value { get => value; set => this.value = value; }
    }
}
