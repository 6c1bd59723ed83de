/*
 * Works out what one equipment item adds to a single stack type for a character, and can format
 * that result as signed text. GetModifierWithTotal runs four passes in order: replacement values
 * plus capped ability or skill modifiers from ModStackData, the equipment's listed abilities
 * combined by AbilityType, the arithmetic entries of ModStackData, and an optional proficiency
 * bonus. Each pass has its own flag and accumulator, zeroed on first use through ResetModifier.
 * CanThisActionOrModBeDisplayed filters ModStackData entries by the item's known and attuned
 * state. A non-zero replacement gives an absolute result; otherwise the other parts are summed and
 * reported as a modifier through _OutIsModifier.
 */
using UnityEngine;
using SellaTro.Data;

namespace SellaTro
{
public class CS_EquipmentStacksModule : MonoBehaviour 
{
		/// <summary>
		/// Returns the result for _ModType as signed text. A null character returns "+0" with
		/// _OutIsModifier false before any lookup. A zero result also gives "+0" without going
		/// through the prefix helper. The total bonus is discarded.
		/// </summary>
		public static string GetModifierText(int _ValueIn, CS_StackingModule.ENUM_StackType _ModType, SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterDetailData _CurrentCharacter, 
		SellaTro.Data.DS_CharacterSingleJSON.DS_StorageItemData _CurrentItemLookup, SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData _CurrentEquipmentLookup, bool _AddProficiency, out bool _OutIsModifier)
    {
        if(_CurrentCharacter == null)
        {
            _OutIsModifier = false;
            
            return "+0";
        }

        int CheckForModifier = GetModifierWithTotal(_ValueIn, _ModType, _CurrentCharacter, _CurrentItemLookup, _CurrentEquipmentLookup, _AddProficiency, out _OutIsModifier, out int UnUsedValue);

		string PositionString = "";
		
		if(CheckForModifier != 0) 
		{
			PositionString = CS_CoreRulesModule.GetIntWithPlusMinusPrefix(CheckForModifier);
		}
		else
		{
			PositionString = "+0";
		}

		return PositionString;
	}

	/// <summary>
	/// Does the same work as GetModifierWithTotal but drops the total bonus. Unlike
	/// GetModifierText, it does not return early on a null character, so the character-based passes
	/// are skipped inside instead.
	/// </summary>
	public static int GetModifier(int _ValueIn, CS_StackingModule.ENUM_StackType _ModType, SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterDetailData _CurrentCharacter, 
		SellaTro.Data.DS_CharacterSingleJSON.DS_StorageItemData _CurrentItemLookup, SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData _CurrentEquipmentLookup, bool _AddProficiency, out bool _OutIsModifier)
	{
		return GetModifierWithTotal(_ValueIn, _ModType, _CurrentCharacter, _CurrentItemLookup, _CurrentEquipmentLookup, _AddProficiency, out _OutIsModifier, out _);
	}

		//OutIsModifier tells us whether the total is a strict value or whether it should be added to a current value we already have.
		//This is used to determine whether or not we should pass OutTotalBonus.
        private static void ResetModifier(ref bool _Assignment, ref int _ValueToReset)
        {
            // On the first call for a flag, this zeroes the accumulator and sets the flag; later
            // calls change neither. Accumulators start at int.MinValue or int.MaxValue so the
            // first max or min comparison succeeds, and this reset keeps that sentinel out of the
            // sums: with MathValue at int.MinValue, an Addition of 3 then gives 0 + 3 = 3.
            if(!_Assignment)
            {
                _ValueToReset = 0;

                _Assignment = true;
            }
        }
        
        /// <summary>
        /// Each branch reads the item lookups only after its availability value matches, so
        /// AlwaysAvailable needs neither lookup. In LearnedAttuned, &amp;&amp; binds tighter than
        /// ||, so the entry applies when the item is known, or when it needs attunement and is
        /// attuned. LearnedNotLearned checks only that the item is not attuned. Any other value
        /// returns false.
        /// </summary>
        public static bool CanThisActionOrModBeDisplayed(CS_GlobalCollections.ENUM_ItemAvailabilityType _Availability, SellaTro.Data.DS_CharacterSingleJSON.DS_StorageItemData _CurrentItemLookup,
        SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData _CurrentEquipmentLookup)
        {
            if(_Availability == CS_GlobalCollections.ENUM_ItemAvailabilityType.AlwaysAvailable)
            {
                return true;
            }
            else if(_Availability == CS_GlobalCollections.ENUM_ItemAvailabilityType.NotLearnedOnly && !_CurrentItemLookup.IsKnown)
            {
                return true;
            }
            else if(_Availability == CS_GlobalCollections.ENUM_ItemAvailabilityType.LearnedOnly && _CurrentItemLookup.IsKnown && !_CurrentItemLookup.IsAttuned)
            {
                return true;
            }
            else if(_Availability == CS_GlobalCollections.ENUM_ItemAvailabilityType.AttunedOnly && _CurrentEquipmentLookup.NeedsAttunement && _CurrentItemLookup.IsAttuned)
            {
                return true;
            }
            else if(_Availability == CS_GlobalCollections.ENUM_ItemAvailabilityType.LearnedAttuned && (_CurrentItemLookup.IsKnown || _CurrentEquipmentLookup.NeedsAttunement && _CurrentItemLookup.IsAttuned))
            {
                return true;
            }
            else if(_Availability == CS_GlobalCollections.ENUM_ItemAvailabilityType.LearnedNotLearned && !_CurrentItemLookup.IsAttuned)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// _CurrentEquipmentLookup must be non-null because its AbilityType and ModStackData are
        /// read unconditionally. A null _CurrentCharacter only skips the ability, skill, attunement
        /// and proficiency lookups.
        /// </summary>
        public static int GetModifierWithTotal(int _StartingValue, CS_StackingModule.ENUM_StackType _ModType, SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterDetailData _CurrentCharacter, 
			SellaTro.Data.DS_CharacterSingleJSON.DS_StorageItemData _CurrentItemLookup, SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData _CurrentEquipmentLookup, 
			bool _AddProficiency, out bool _OutIsModifier, out int OutTotalBonus)
	{
            
		bool HasReplacementModifier = false;
		bool HasAttunementModifier = false;
		bool HasMathModifier = false;
		bool HasProficiencyModifier = false;

		int ReplacementValue = int.MinValue;
		// Lowest keeps a minimum, so its accumulator starts at int.MaxValue and the first matched
		// ability wins. Every other type starts at int.MinValue, so Highest's first comparison
		// succeeds.
		int AttunementValue = _CurrentEquipmentLookup.AbilityType == (int)CS_GlobalCollections.ENUM_AbilityType.Lowest ? int.MaxValue : int.MinValue;
		int MathValue = int.MinValue;
		int ProficiencyValue = int.MinValue;
		int CompleteValue = int.MinValue;

		//First Check Modifiers.
		foreach(CS_StackingModule.DS_StackData Item in _CurrentEquipmentLookup.ModStackData)
		{
			// Availability is the entry's integer at array index 2, cast to the enum. Entries that
			// don't apply are skipped here and in the arithmetic pass.
			if(!CanThisActionOrModBeDisplayed((CS_GlobalCollections.ENUM_ItemAvailabilityType)Item.GetIntFromArray(2), _CurrentItemLookup, _CurrentEquipmentLookup))
			{
				continue;
			}
			
			// Among matching Replacement entries the largest Values[0] is kept, starting from the
			// int.MinValue sentinel. A later, larger Replacement overwrites any ability or skill
			// amounts that earlier entries already added.
			if(Item.StackID == _ModType && Item.MathType == CS_StackingModule.ENUM_StackMathType.Replacement && Item.Values[0] > ReplacementValue)
			{
				ResetModifier(ref HasReplacementModifier, ref ReplacementValue);
				ReplacementValue = Item.Values[0];
			}

			// Ability and skill lookups run for every applicable entry, whatever its StackID.
			// StringValues[1], an ability abbreviation, takes priority over StringValues[2], a
			// skill name. Both are matched case-insensitively, and only the first match counts.
			if(!string.IsNullOrEmpty(Item.StringValues[1]))
			{
				if(_CurrentCharacter != null)
				{ 
					for(int ab = 0; ab < _CurrentCharacter.AbilityData.Count; ab++)
					{
						if(Item.StringValues[1].Equals(_CurrentCharacter.AbilityData[ab].Abbr, System.StringComparison.OrdinalIgnoreCase))
						{
							int PickedModifier = 0;
							
							if(_AddProficiency)
							{
								// With proficiency on, a proficient score is raised by
								// ProficiencyBonus before it becomes a modifier. That bonus is
								// read from the global active character's CombatStats, not from
								// _CurrentCharacter.
								PickedModifier = CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.AbilityData[ab].Value + (_CurrentCharacter.AbilityData[ab].IsProficient ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus : 0));
							}
							else
							{
								PickedModifier = CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.AbilityData[ab].Value);
							}
							
							ResetModifier(ref HasReplacementModifier, ref ReplacementValue);
							
							// Values[1] caps the modifier on one side: a positive value sets a
							// maximum, a negative value sets a minimum, and zero leaves it
							// unclamped. With Values[1] = 2, a modifier of 4 adds 2; with
							// Values[1] = -1, a modifier of -3 adds -1. The amount is added on top
							// of any replacement already set.
							ReplacementValue += Mathf.Clamp(PickedModifier, Item.Values[1] < 0 ? Item.Values[1] : int.MinValue, Item.Values[1] > 0 ? Item.Values[1] : int.MaxValue);
							
							break;
						}
					}
				}
			}
			else if(!string.IsNullOrEmpty(Item.StringValues[2]))
			{
				if(_CurrentCharacter != null)
				{ 
					for(int sk = 0; sk < _CurrentCharacter.SkillData.Count; sk++)
					{
						if(Item.StringValues[2].Equals(_CurrentCharacter.SkillData[sk].Name, System.StringComparison.OrdinalIgnoreCase))
						{
							int PickedModifier = 0;
							
							if(_AddProficiency)
							{
								PickedModifier += CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.SkillData[sk].Value + (_CurrentCharacter.SkillData[sk].IsProficient ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus : 0));
							}
							else
							{
								PickedModifier += CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.SkillData[sk].Value);
							}

							ResetModifier(ref HasReplacementModifier, ref ReplacementValue);
						
							ReplacementValue += Mathf.Clamp(PickedModifier, Item.Values[1] < 0 ? Item.Values[1] : int.MinValue, Item.Values[1] > 0 ? Item.Values[1] : int.MaxValue);
							
							break;
						}
					}
				}
			}
		}
        
		//Then check Attunement, we should override these with any modifiers we have just checked.
		int GetAttunementAbility = 0;

		if(_CurrentCharacter != null)
		{
			// For each ability abbreviation on the equipment, the first matching character ability
			// is scored. Its stacked Ability bonus from the character's StackData is added to the
			// score before conversion.
			for(int a = 0; a < _CurrentEquipmentLookup.Ability.Count; a++)
			{
				for(int ab = 0; ab < _CurrentCharacter.AbilityData.Count; ab++)
				{
					if(_CurrentEquipmentLookup.Ability[a].Equals(_CurrentCharacter.AbilityData[ab].Abbr, System.StringComparison.OrdinalIgnoreCase))
					{   
						GetAttunementAbility = CS_StackingModule.GetStackValue(_CurrentCharacter.StackData, CS_StackingModule.ENUM_StackType.Ability, _CurrentCharacter.AbilityData[ab].Abbr, 0);
						
						// Highest and Lowest keep the single largest or smallest modifier among
						// the listed abilities. The explicit 0 after the reset only clears the
						// previous best before the new one is added.
						if(_CurrentEquipmentLookup.AbilityType == (int)CS_GlobalCollections.ENUM_AbilityType.Highest)
						{
							if(CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.AbilityData[ab].Value + GetAttunementAbility) > AttunementValue)
							{
								ResetModifier(ref HasAttunementModifier, ref AttunementValue);
								
								AttunementValue = 0;
							
								AttunementValue += CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.AbilityData[ab].Value + GetAttunementAbility);
							}
						}
						else if(_CurrentEquipmentLookup.AbilityType == (int)CS_GlobalCollections.ENUM_AbilityType.Lowest)
						{
						    if(CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.AbilityData[ab].Value + GetAttunementAbility) < AttunementValue)
							{
								ResetModifier(ref HasAttunementModifier, ref AttunementValue);
								
								AttunementValue = 0;
							
								AttunementValue += CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.AbilityData[ab].Value + GetAttunementAbility);
							}
						}
						else if(_CurrentEquipmentLookup.AbilityType == (int)CS_GlobalCollections.ENUM_AbilityType.Add)
						{
							// Add sums every listed ability's modifier, and Remove subtracts each
							// one from 0, so modifiers +2 and +1 give 3 or -3. Any other
							// AbilityType leaves HasAttunementModifier false.
							ResetModifier(ref HasAttunementModifier, ref AttunementValue);
								
							AttunementValue += CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.AbilityData[ab].Value + GetAttunementAbility);
						}
						else if(_CurrentEquipmentLookup.AbilityType == (int)CS_GlobalCollections.ENUM_AbilityType.Remove)
						{
							ResetModifier(ref HasAttunementModifier, ref AttunementValue);
								
							AttunementValue -= CS_CoreRulesModule.GetAbilityModifier(_CurrentCharacter.AbilityData[ab].Value + GetAttunementAbility);
						}

						break;
					}
				}
			}
		}

		//Finally check maths.
		foreach(CS_StackingModule.DS_StackData Item in _CurrentEquipmentLookup.ModStackData)
		{
			if(!CanThisActionOrModBeDisplayed((CS_GlobalCollections.ENUM_ItemAvailabilityType)Item.GetIntFromArray(2), _CurrentItemLookup, _CurrentEquipmentLookup))
			{
				continue;
			}

			// Non-replacement entries for this stack type apply in list order to a total that
			// starts at 0, so order matters. Addition 4 then Multiplication 3 gives 12, while the
			// reverse gives 0 * 3 + 4 = 4. Division truncates toward zero (7 / 2 = 3) and throws
			// when Values[0] is 0.
			if(Item.StackID == _ModType && Item.MathType != CS_StackingModule.ENUM_StackMathType.Replacement)
			{
				if(Item.MathType == CS_StackingModule.ENUM_StackMathType.Addition)
				{
					ResetModifier(ref HasMathModifier, ref MathValue);
					MathValue += Item.Values[0];
				}
				else if(Item.MathType == CS_StackingModule.ENUM_StackMathType.Subtraction)
				{
					ResetModifier(ref HasMathModifier, ref MathValue);
					MathValue -= Item.Values[0];
				}
				else if(Item.MathType == CS_StackingModule.ENUM_StackMathType.Multiplication)
				{
					ResetModifier(ref HasMathModifier, ref MathValue);
					MathValue *= Item.Values[0];
				}
				else if(Item.MathType == CS_StackingModule.ENUM_StackMathType.Division)
				{
					ResetModifier(ref HasMathModifier, ref MathValue);
					MathValue /= Item.Values[0];
				}
			}
		}

		//Check proficiency, same as attunement we are comparing an ability to the proficiency rather than a direct value.
		if(_AddProficiency)
		{
			bool IsEquipmentProficient = false;
		
			if(_CurrentCharacter != null)
			{
				// The character's proficiency names are matched to global proficiency definitions.
				// The item counts as proficient when a matched definition contains its LookupName,
				// and the outer loop stops at the first such hit.
				foreach(string HasProficiency in _CurrentCharacter.PersonalDetails.ProficiencyData)
				{
					foreach(SellaTro.Data.DS_ProficiencyJSON.DS_ProficiencyData Proficiency in CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData)
					{
						if(HasProficiency.Equals(Proficiency.Name, System.StringComparison.OrdinalIgnoreCase))
						{
							IsEquipmentProficient = CS_GlobalData.GlobalDataInstance.ProficiencyData.GetProficiencyItemExists(Proficiency, _CurrentItemLookup.LookupName);//we only care about a single proficiency, not multiples.

							break;
						}
					}

					if(IsEquipmentProficient)
					{
						break;
					}
				}
			}

			if(_CurrentCharacter != null)
			{
				for(int a = 0; a < _CurrentEquipmentLookup.Ability.Count; a++)//only need the highest modifier
				{
					for(int ab = 0; ab < _CurrentCharacter.AbilityData.Count; ab++)
					{
						if(_CurrentEquipmentLookup.Ability[a].Equals(_CurrentCharacter.AbilityData[ab].Abbr, System.StringComparison.OrdinalIgnoreCase))
						{
							// Because ?: binds looser than ||, this reads as (item proficient or
							// ability proficient) ? bonus : 0. The largest value over the listed
							// abilities is kept. Since the accumulator starts at int.MinValue, a
							// match whose value is 0 still sets HasProficiencyModifier.
							if((IsEquipmentProficient || _CurrentCharacter.AbilityData[ab].IsProficient ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus : 0) > ProficiencyValue)
							{
								ResetModifier(ref HasProficiencyModifier, ref ProficiencyValue);
								
								ProficiencyValue = (IsEquipmentProficient || _CurrentCharacter.AbilityData[ab].IsProficient ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus : 0);
							}

							break;
						}
					}
				}
			}
		}

		//Now we have all the values, return what we want.
		if(HasReplacementModifier && ReplacementValue != 0)
		{
			// A non-zero replacement makes the result absolute: a replacement of 15 with
			// attunement +2 returns 17, flagged as not a modifier. A replacement that totals 0
			// falls through to the modifier branch.
			CompleteValue = (ReplacementValue + (HasAttunementModifier ? AttunementValue : 0) + (HasMathModifier ? MathValue : 0) + (HasProficiencyModifier ? ProficiencyValue : 0));
			
			_OutIsModifier = false;
		}
		else
		{
			// _StartingValue is added and then subtracted back, so the result is just the sum of
			// the parts that were set. Attunement +2, math +1 and proficiency +2 give 5 whatever
			// the starting value.
			CompleteValue = _StartingValue + (HasAttunementModifier ? AttunementValue : 0) + (HasMathModifier ? MathValue : 0) + (HasProficiencyModifier ? ProficiencyValue : 0) - _StartingValue;
			
			_OutIsModifier = true;
		}
			
		// The total bonus is the starting value minus the result, so a start of 10 with a result
		// of 5 gives 5.
		OutTotalBonus = _StartingValue - CompleteValue;

		return CompleteValue;
	}
}
}
