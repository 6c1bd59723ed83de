/*
 * Holds references to the character sheet controller, its functions and a special rolls prefab
 * behind a static instance; the first component to wake becomes that instance and any later copy
 * destroys its GameObject. The two sheet references are not shown in the Inspector.
 */
using SellaTro.Data;
using SellaTro.Dice;
using UnityEngine;

namespace SellaTro
{
    public class CS_GlobalCache : MonoBehaviour
    {
        //********************************** PUBLIC
        public static CS_GlobalCache GlobalCacheInstance;

        //********************************** IN SCENE, NEED TO BE ASSIGNED
        [Header("Character Sheet Based Caches")]
        [HideInInspector]
        public CS_CharacterSheetController CharacterSheetController = null;

        [HideInInspector]
        public CS_CharacterSheetFunctions CharacterSheetFunctions = null;

        [Header("GM Based Caches")]
        public GameObject SpecialRollsPrefab = null;

        //********************************** OVERRIDE
        private void Awake()
        {
            if (GlobalCacheInstance == null)
            {
                GlobalCacheInstance = this;
            }
            else if (GlobalCacheInstance != this)
            {                
                Destroy(gameObject);
            }
        }
    }
}
