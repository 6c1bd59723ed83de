using System.Collections;
using System.Collections.Generic;

using SellaTro.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro.Dice
{
    /// <summary>
    /// A single die, either physical with a result read from its sides or non-physical with a
    /// result from the true random service.
    /// </summary>
    public class CS_Dice : MonoBehaviour
    {
        // Public Enumerators / Structures
        // IF YOU ADD / ADJUST ENUMS YOU MUST ALSO AJUST "GetDiceName" FUNCTION
        public enum ENUM_DiceType : byte
        {
            Coin = 1,
            d2 = 2,
            d3 = 3,
            d4 = 4,
            d6 = 6,
            d8 = 8,
            d10 = 10,
            /// <summary>
            /// d10pc is 253 so it stays apart from d10 while still fitting in the byte type.
            /// </summary>
            d10pc = 253,
            d12 = 12,
            d20 = 20,
            d100 = 100,
            NonPhysicalDice = 0
        };

        // Public Accessors (Visible in inspectors)
        public ENUM_DiceType DiceType;
        
        // Public Accessors (not visible)
        [HideInInspector]
        public int DiceID; // Used to Identify the Unique Instance of Dice in the Scene

        [HideInInspector]
        public int DiceExplodedQty; // This will allow for us to track which Die was exploded and add its result to the overall total.
        
        // If this value is greater than 0 we get a random number between 1 and this value
        public int NonPhysicalRollSides = -1;

        // Physically Moving Dice
        // Used to prevent all Dice rolling at once.
        public bool ReadyToRoll = false;

        // Holds the Final rolled result for Dice.
        public int Result = -1;

        // Public Components
        public MeshRenderer Renderer;
        public Rigidbody Rigidbody;
        public CS_DiceSide[] Sides;

        // Used to indicate to group if Result shuold be part of Group
        public bool UseInResults = true;
        
        /// <summary>
        /// Coroutine that reports Result through the callback. Result is -1 when the random service
        /// fails.
        /// </summary>
        public IEnumerator GetResult(UnityAction< int > _RollResult)
        {
            // If this is a physical dice we check the Transform Position of each dice. Then when finished set the result.
            if (NonPhysicalRollSides <= 0)
            {
                // _Current is 1-based, so Sides must not be empty.
                int _Current = 1;

                for (int i = 0; i < Sides.Length; i++)
                {
                    // The side with the lowest z wins. With <=, a tie goes to the later side.
                    if (Sides[i].transform.position.z <= Sides[_Current-1].transform.position.z)
                        _Current = i+1;
                }

                Result = Sides[_Current-1].SideValue;
            }
            else // This is a Non Physical roll
            {
                // Finalise the Rolls
                yield return CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegerWait(1, NonPhysicalRollSides, false,
                    (_Success, _RandomInt) =>
                    {
                        Result = _Success ? _RandomInt[0] : -1;
                    });
            }

            _RollResult(Result);
        }

        /// <summary>
        /// Display name for each type. Unknown values fall back to the non-physical name.
        /// </summary>
        public static string GetDiceName(ENUM_DiceType _DiceType)
        {
            switch (_DiceType)
            {
                case ENUM_DiceType.Coin: return "UGM Coin";
                case ENUM_DiceType.d2: return "d2";
                case ENUM_DiceType.d3: return "d3";
                case ENUM_DiceType.d4: return "d4";
                case ENUM_DiceType.d6: return "d6";
                case ENUM_DiceType.d8: return "d8";
                case ENUM_DiceType.d10: return "d10";
                case ENUM_DiceType.d10pc: return "d10 Percentile";
                case ENUM_DiceType.d12: return "d12";
                case ENUM_DiceType.d20: return "d20";
                case ENUM_DiceType.d100: return "d100";
                default: return "Non Physical Dice";
            }

        }

        public static ENUM_DiceType GetActualDiceType(ENUM_DiceType _DiceType)
        {
            switch (_DiceType)
            {
                // A coin is rolled as a d2.
                case ENUM_DiceType.Coin: return ENUM_DiceType.d2;
                case ENUM_DiceType.d2: return ENUM_DiceType.d2;
                case ENUM_DiceType.d3: return ENUM_DiceType.d3;
                case ENUM_DiceType.d4: return ENUM_DiceType.d4;
                case ENUM_DiceType.d6: return ENUM_DiceType.d6;
                case ENUM_DiceType.d8: return ENUM_DiceType.d8;
                case ENUM_DiceType.d10: return ENUM_DiceType.d10;
                case ENUM_DiceType.d10pc: return ENUM_DiceType.d10pc;
                case ENUM_DiceType.d12: return ENUM_DiceType.d12;
                case ENUM_DiceType.d20: return ENUM_DiceType.d20;
                case ENUM_DiceType.d100: return ENUM_DiceType.d100;
            
                // Reset to Default Random
                default: return ENUM_DiceType.NonPhysicalDice;
            }
        }
    }
}
