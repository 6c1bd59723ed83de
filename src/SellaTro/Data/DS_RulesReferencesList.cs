/*
 * Holds the game's rules reference data as a Unity asset, loaded and saved through the base class
 * JSON helpers. It also gives lookups that turn a key or ID into one reference entry. Abilities,
 * skills and alignments go through dictionaries that map a string key to an index in the matching
 * list. Every other lookup scans its list in order and returns the first match. Every lookup
 * returns null when nothing matches, and GetSourceDisplay turns that case into a placeholder
 * label.
 */
using System;
using System.IO;
using UnityEngine;
using SellaTro.Data;

namespace SellaTro.Data
	{
	[CreateAssetMenu (fileName = "New RulesReferences File", menuName = "N3/Local Data/RulesReferences")]
	public class DS_RulesReferencesList : BC_JSONLists
		{

		public DS_RulesReferencesJSON RulesReferencesJSON = new DS_RulesReferencesJSON();


		public override void LoadJSON()
			{
			this._LoadJSON(ref RulesReferencesJSON);
			}


		public override void SaveJSON()
			{
			// Stamping the header before the write puts this save's time into the file.
			RulesReferencesJSON.DataHeader.SetAmendedAt();
			this._SaveJSON(ref RulesReferencesJSON);
			}


		public DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData LookupAbility(string _Lookup)
			{
			// The dictionary gives a position in AbilityStatData, so the dictionary and the list
			// must stay in step for the right entry to come back. An empty or null key returns
			// null without touching the dictionary.
			if (!string.IsNullOrEmpty(_Lookup) && RulesReferencesJSON.LookUpAbilities.ContainsKey(_Lookup))
				return RulesReferencesJSON.AbilityStatData[RulesReferencesJSON.LookUpAbilities[_Lookup]];
			else return null;
			}



		/// <summary>
		/// Works like LookupAbility, but uses LookUpSkills as an index into SkillStatData.
		/// </summary>
		public DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData LookupSkill(string _Lookup)
			{
			if (!string.IsNullOrEmpty(_Lookup) && RulesReferencesJSON.LookUpSkills.ContainsKey(_Lookup))
				return RulesReferencesJSON.SkillStatData[RulesReferencesJSON.LookUpSkills[_Lookup]];
			else return null;
			}



		/// <summary>
		/// Works like LookupAbility, but uses LookUpAlignments as an index into Alignments.
		/// </summary>
		public DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithStrLookupData LookupAlignment(string _Lookup)
			{
			if (!string.IsNullOrEmpty(_Lookup) && RulesReferencesJSON.LookUpAlignments.ContainsKey(_Lookup))
				return RulesReferencesJSON.Alignments[RulesReferencesJSON.LookUpAlignments[_Lookup]];
			else return null;
			}



		public DS_RulesReferencesJSON.DS_RulesReferenceSpeedLookupData LookupSpeed(string _Lookup)
			{
			// The match is exact and case-sensitive, unlike the name lookups that use
			// OrdinalIgnoreCase.
			for (int i = 0; i < RulesReferencesJSON.SpeedData.Count; i++) if (RulesReferencesJSON.SpeedData[i].Lookup == _Lookup) return RulesReferencesJSON.SpeedData[i]; 
			return null;
			}


		public DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithStrLookupData LookupDamageType(string _Lookup)
			{
			for (int i = 0; i < RulesReferencesJSON.DamageTypes.Count; i++) if (RulesReferencesJSON.DamageTypes[i].Lookup == _Lookup) return RulesReferencesJSON.DamageTypes[i]; 
			return null;
			}


		/// <summary>
		/// Numeric IDs are matched by scanning the list, so the first entry with a repeated ID
		/// wins.
		/// </summary>
		public DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData LookupAvailabilityType(int _Lookup)
			{
			for (int i = 0; i < RulesReferencesJSON.ItemAvailability.Count; i++) if (RulesReferencesJSON.ItemAvailability[i].ID == _Lookup) return RulesReferencesJSON.ItemAvailability[i]; 
			return null;
			}



		public DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData LookupEquipmentPropertyType(string _Lookup)
			{
			// Property names are matched without regard to case, so "Light" and "light" find the
			// same entry.
			for (int i = 0; i < RulesReferencesJSON.EquipmentPropertiesData.Count; i++) if (RulesReferencesJSON.EquipmentPropertiesData[i].Name.Equals(_Lookup, StringComparison.OrdinalIgnoreCase)) return RulesReferencesJSON.EquipmentPropertiesData[i]; 
			return null;
			}


		public DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData LookupSource(string _Lookup)
			{
			// A null key returns at once, before the scan begins.
			if (_Lookup == null) return null;
			for (int i = 0; i < RulesReferencesJSON.AvailableSources.Count; i++) if (RulesReferencesJSON.AvailableSources[i].Lookup == _Lookup) return RulesReferencesJSON.AvailableSources[i]; 
			return null;
			}


		public string GetSourceDisplay(string _Lookup = null)
			{
			// A null or empty key gets a fixed grey, semi-transparent rich-text label and skips
			// the search.
			if (_Lookup == null || string.IsNullOrEmpty(_Lookup)) return "<color=#3F19007D>Source Unknown</color>";
			// An unknown key, or a found source with no DisplayStyle, falls back to the same
			// label.
			return LookupSource(_Lookup)?.DisplayStyle ?? "<color=#3F19007D>Source Unknown</color>";
			}



		public DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithStrLookupData LookupResetTrigger(string _Lookup)
			{
			for (int i = 0; i < RulesReferencesJSON.ResetTriggers.Count; i++) if (RulesReferencesJSON.ResetTriggers[i].Lookup == _Lookup) return RulesReferencesJSON.ResetTriggers[i]; 
			return null;
			}



		public DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData LookupAOEType(int _Lookup)
			{
			for (int i = 0; i < RulesReferencesJSON.AOETypes.Count; i++) if (RulesReferencesJSON.AOETypes[i].ID == _Lookup) return RulesReferencesJSON.AOETypes[i]; 
			return null;
			}



		public DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData LookupAOERay(int _Lookup)
			{
			for (int i = 0; i < RulesReferencesJSON.AOERays.Count; i++) if (RulesReferencesJSON.AOERays[i].ID == _Lookup) return RulesReferencesJSON.AOERays[i]; 
			return null;
			}



		public DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData LookupAOEEffect(int _Lookup)
			{
			for (int i = 0; i < RulesReferencesJSON.AOEEffects.Count; i++) if (RulesReferencesJSON.AOEEffects[i].ID == _Lookup) return RulesReferencesJSON.AOEEffects[i]; 
			return null;
			}


		public DS_RulesReferencesJSON.DS_RulesReferenceExchangeTypeData LookupCurrency(string _Lookup)
			{
			if (_Lookup == null) return null;
			// Currencies are found by their abbreviation, with an exact, case-sensitive match.
			for (int i = 0; i < RulesReferencesJSON.CurrencyExchangeTable.Count; i++) if (RulesReferencesJSON.CurrencyExchangeTable[i].Abbr == _Lookup) return RulesReferencesJSON.CurrencyExchangeTable[i];
			return null;
			}


		public DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup GetSpecialRoll(string _RuleName)
			{
			// The rule name is compared against each entry's Name while ignoring case. The call
			// runs on _RuleName itself, so that argument must not be null.
			for (int i = 0; i < RulesReferencesJSON.RollsSpecial.Count; i++) if (_RuleName.Equals(RulesReferencesJSON.RollsSpecial[i].Name, StringComparison.OrdinalIgnoreCase)) return RulesReferencesJSON.RollsSpecial[i];
			return null;
			}


		}

	}
