/*
 * Describes equipment as a list of DS_EquipmentItemData records, with a case-insensitive
 * name-to-index dictionary rebuilt by RebuildLookup. Each item keeps weight and hold as integer
 * thousandths in private serialized fields and exposes them as floats. Unity's serialization
 * callbacks convert between the two forms on every load and save. The smaller nested classes
 * describe item modifiers, actions, ammunition and armour values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_EquipmentJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public Dictionary<string, int> LookUpEquipmentName;

        public List<DS_EquipmentItemData> EquipmentData;

        public void RebuildLookup()
        {
            if (LookUpEquipmentName == null)
            { LookUpEquipmentName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); }
            else { LookUpEquipmentName.Clear(); }
            // Each item's list position becomes its value. Add throws on a null Name, or on a Name
            // that repeats ignoring case.
            for (int _i = 0; _i < EquipmentData.Count; _i++)
            { LookUpEquipmentName.Add(EquipmentData[_i].Name, _i); }
        }

        [System.Serializable]
        public class DS_EquipmentItemData : ISerializationCallbackReceiver
        {
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public string Name;
            public string SourceID;
            public string BaseName;
            public string UnknownName;
            public string ItemType;
            public string ItemSubType;
            public string ItemAttr;
            public int Order = 9999;
            public string Rarity;
            [TextArea(1, 10)]
            public string Description;
            [TextArea(1, 10)]
            public string GMOnly;
            public bool HideFromEquList = false;
            public bool RemoveWhenQtyNone = true;
            public DS_RulesReferencesJSON.DS_AreaOfEffect AOE = new DS_RulesReferencesJSON.DS_AreaOfEffect();
            public CS_Cost Cost = new CS_Cost();
            /// <summary>
            /// Weight is stored in thousandths, so a serialized 2500 reads back as Weight_Int 2.5.
            /// Only this int is written; the float is marked NonSerialized and exists only at
            /// runtime.
            /// </summary>
            [SerializeField]
            private int Weight;
            /// <summary>
            /// This is the runtime weight to read and edit. Changes reach the saved data only
            /// through OnBeforeSerialize, which runs when Unity serializes the object.
            /// </summary>
            [System.NonSerialized]
            public float Weight_Int;
            /// <summary>
            /// Uses the same thousandths encoding as Weight, backing Hold_Int.
            /// </summary>
            [SerializeField]
            private int Hold;
            [System.NonSerialized]
            public float Hold_Int;
            public CS_GlobalCollections.ENUM_LoadWeightType HoldType = CS_GlobalCollections.ENUM_LoadWeightType.None;
            public bool NeedsAttunement;
            public List<string> Ability = new List<string>();
            public int AbilityType = 0;
            public bool Cursed = false;
            public bool Magical = false;
            public int MinRange;
            public int MaxRange;
            public int HP;
            public int HPMax;
            public int GlobalChargesMax;
            public string GlobalChargesReset;
            public bool CanBeEquiped = true;
            public List<string> Properties = new List<string>();
            public List<string> AbilityDisadvantages = new List<string>();
            public List<string> AbilityAdvantages = new List<string>();
            public List<string> SkillDisadvantages = new List<string>();
            public List<string> SkillAdvantages = new List<string>();
            public List<string> Resistances = new List<string>();
            public List<string> Immunities = new List<string>();
            public List<string> Vulnerabilities = new List<string>();
            public int PluginSlots = 0;
            public List<string> AllowedPluginTypes = new List<string>();
            public List<CS_StackingModule.DS_StackData> ModStackData = new List<CS_StackingModule.DS_StackData>();
            public List<CS_StackingModule.DS_StackData> ActionStackData = new List<CS_StackingModule.DS_StackData>();
            [TextArea(1, 10)]
            public string ActionScript;

            /// <summary>
            /// Unity calls this after filling the serialized fields. Dividing by a float 1000
            /// avoids integer division, so 1250 gives 1.25 rather than 1.
            /// </summary>
            public void OnAfterDeserialize()
            {
                Weight_Int = (Weight / (float)1000);
                Hold_Int = (Hold / (float)1000);
            }
            /// <summary>
            /// Unity calls this before writing the object. Multiplying by 1000 and converting
            /// rounds to the nearest whole thousandth, with ties going to even, so digits past the
            /// third decimal are lost. A value above about 2.1 million pushes the product past int
            /// range, and Convert.ToInt32 then throws OverflowException.
            /// </summary>
            public void OnBeforeSerialize()
            {
                Weight = Convert.ToInt32(Weight_Int * 1000);
                Hold = Convert.ToInt32(Hold_Int * 1000);
            }
        }
        [System.Serializable]
        public class DS_EquipmentItemMod
        {
            public int ModValue;
            public string ModEffector;
            public int AddDam;
            public string AddDamType;
        }
        [System.Serializable]
        public class DS_EquipmentItemAction
        {
            public string Name;
            public int ActionID = 0;
            public string Dice;
            public string DamageType;
            public int AmmoUse;
            public CS_GlobalCollections.ENUM_CombatItemDisplayType DisplayType = CS_GlobalCollections.ENUM_CombatItemDisplayType.Normal;
            public int SpellLevel = 0;
            /// <summary>
            /// Null by default, so an action carries ammunition data only when one is assigned.
            /// </summary>
            public DS_EquipmentItemActionAmmo Ammo = null;
        }
        [System.Serializable]
        public class DS_EquipmentItemActionAmmo
        {
            public string BaseAmmoName;
            public int SpecialQtyMax;
            public string SpecialQtyReset;
            public List<DS_EquipmentItemMod> AmmoMod;
        }
        [System.Serializable]
        public class DS_EquipmentItemArmour
        {
            public int AC;
            public int ACMod;
            public string AbilityAdd;
            public int AbilityAddMax;
            public string AbilityReq;
            public int AbilityReqValue;
        }
    }
}
