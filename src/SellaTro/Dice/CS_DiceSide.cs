/*
 * Holds the number one die face shows; CS_Dice reads it after a roll.
 */
using SellaTro.Dice;
using UnityEngine;

namespace SellaTro.Dice
{
    public class CS_DiceSide : MonoBehaviour
    {
        public int SideValue;
    }
}
