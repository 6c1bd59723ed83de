/*
 * Loads and saves spell data as JSON, finds spells by name through the JSON's name lookup, and
 * builds rich-text descriptions for display. PopulateAOE and SplitAOE convert an area of effect to
 * and from an eight-int array in the order type, targets, range, size x, y, z, ray, effect, so the
 * output of one can be fed to the other. The two short GetSpellDescription overloads wrap a name
 * or a spell in a magic-slot record and hand off to the full overload. The full overload fetches
 * the spell by name when none is given, adds slot details only when character magic data is
 * passed, and looks up area-of-effect names in the global rules reference data.
 */
using System;
using System.Text;
using UnityEngine;

namespace SellaTro.Data
{
	[CreateAssetMenu (fileName = "New Spells File", menuName = "N3/Local Data/Spells")]
	public class DS_SpellsList : BC_JSONLists
	{
		#region Save / Load JSON
		public DS_SpellsJSON SpellsJSON = new DS_SpellsJSON();
		public override void LoadJSON ()
		{
			_LoadJSON<DS_SpellsJSON> (ref SpellsJSON);
		}

		public override void SaveJSON ()
		{
			// Amend Header Before Saving
			SpellsJSON.DataHeader.SetAmendedAt();

			_SaveJSON<DS_SpellsJSON> (ref SpellsJSON);
		}

		#endregion

		#region Lookup Methods
		public bool CheckSpellExists (string _SearchSpell)
		{
			return SpellsJSON.LookUpName.ContainsKey (_SearchSpell);
		}

		public DS_SpellsJSON.DS_SpellData GetSpell (string _SpellName)
		{
			// A null or empty name returns null without touching the lookup.
			if (!string.IsNullOrEmpty (_SpellName) && SpellsJSON.LookUpName.ContainsKey (_SpellName))
				return SpellsJSON.SpellData [SpellsJSON.LookUpName[_SpellName]];
			return null;
		}

		public DS_RulesReferencesJSON.DS_AreaOfEffect PopulateAOE (int[] _Array)
		{
			DS_RulesReferencesJSON.DS_AreaOfEffect _AOE = new DS_RulesReferencesJSON.DS_AreaOfEffect();
			// A null array or any length other than eight leaves the area of effect at its
			// defaults instead of throwing.
			if (_Array != null && _Array.Length == 8) {
				_AOE.Type = _Array [0];
				_AOE.Targets = _Array [1];
				_AOE.Range = _Array [2];
				_AOE.Size = new Vector3Int (_Array[3], _Array[4], _Array[5]);
				_AOE.Ray = _Array [6];
				_AOE.Effect = _Array [7];
			}
			return _AOE;
		}

		public int[] SplitAOE (DS_RulesReferencesJSON.DS_AreaOfEffect _AOEBuff)
		{
			// Always eight values, in the same order PopulateAOE reads them.
			int[] _Out = new int[8];

			_Out [0] = _AOEBuff.Type;
			_Out [1] = _AOEBuff.Targets;
			_Out [2] = _AOEBuff.Range;
			_Out [3] = _AOEBuff.Size.x;
			_Out [4] = _AOEBuff.Size.y;
			_Out [5] = _AOEBuff.Size.z;
			_Out [6] = _AOEBuff.Ray;
			_Out [7] = _AOEBuff.Effect;
			return _Out;
		}
		#endregion

		#region Functions
		public void AddNewSpell (DS_SpellsJSON.DS_SpellData _SearchSpell)
		{
			// A spell whose name is already taken is skipped silently, with no save.
			if (CheckSpellExists (_SearchSpell.Name)) return;

			SpellsJSON.SpellData.Add (_SearchSpell);
			SaveJSON ();

			// The lookup maps names to list positions, so it is rebuilt after the add; without
			// this the new spell would not be found by name.
			SpellsJSON.RebuildLookup();
		}

		public string GetSpellDescription (bool _DarkText, string _LookupSpellName)
		{
			// Only the name is set, so every preparation flag keeps its default.
			DS_CharacterSingleJSON.DS_MagicSlotSpellData _MagicSlotSpellData = new DS_CharacterSingleJSON.DS_MagicSlotSpellData();
			_MagicSlotSpellData.Name = _LookupSpellName;
			// Null magic data skips the level, slots and preparation lines and the stacked range
			// bonus.
			return GetSpellDescription(_DarkText, null, null, null, _MagicSlotSpellData);
		}

		public string GetSpellDescription (bool _DarkText, DS_SpellsJSON.DS_SpellData _SpellItemData)
		{
			DS_CharacterSingleJSON.DS_MagicSlotSpellData _MagicSlotSpellData = new DS_CharacterSingleJSON.DS_MagicSlotSpellData();
			_MagicSlotSpellData.Name = _SpellItemData.Name;
			return GetSpellDescription(_DarkText, _SpellItemData, null, null, _MagicSlotSpellData);
		}

		public string GetSpellDescription (bool _DarkText, DS_SpellsJSON.DS_SpellData _SpellItemData, DS_CharacterSingleJSON.DS_MagicData _MagicData, DS_CharacterSingleJSON.DS_MagicSlotData _MagicSlotData, DS_CharacterSingleJSON.DS_MagicSlotSpellData _MagicSlotSpellData)
		{
			// When no spell is given it is found by the slot's name; if that fails too, the
			// not-found message below is returned.
			if (_SpellItemData == null) _SpellItemData = GetSpell (_MagicSlotSpellData.Name);

			if (_SpellItemData != null)
			{
				StringBuilder _SpellDetails = new StringBuilder();
				DS_RulesReferencesJSON.DS_AreaOfEffect _AOEOut = null;

				if (_DarkText) _SpellDetails.Append ("<size=20><style=Description>");
				else _SpellDetails.Append ("<size=20><style=DescriptionLight>");
				_SpellDetails.Append ("<align=center>");
				// Each flag closes the green text and opens a new green segment after a pipe; for
				// example, a ritual concentration spell shows its type, then RITUAL, then
				// CONCENTRATION, separated by pipes.
				_SpellDetails.AppendFormat ("<color=green>{0}{1}{2}</color><br>", _SpellItemData.Type, (_SpellItemData.Ritual == 0) ? "" : " </color>|<color=green> RITUAL", (_SpellItemData.Concentration) ? " </color>|<color=green> CONCENTRATION" : ""); 
				if (_MagicData != null)
				{
					// The range bonus comes from the slot's stacked spell AOE values; if they
					// don't form eight values, PopulateAOE yields defaults.
					_AOEOut = PopulateAOE (CS_StackingModule.GetAllStackValues (_MagicSlotSpellData.SpellStackData, CS_StackingModule.ENUM_StackType.SpellAOE, ""));
					// The warning appears unless the spell is prepared, always prepared or a
					// cantrip.
					if (!_MagicSlotSpellData.IsPrepared && !_MagicSlotSpellData.IsAlwaysPrepared && !_MagicSlotSpellData.IsCantrip) _SpellDetails.AppendLine ("<color=red>Spell is not currently prepared</color>"); 
					// For a non-cantrip, _MagicSlotData must be non-null whenever _MagicData is
					// given, since its level and slots are read next.
					if (_MagicSlotSpellData.IsCantrip) _SpellDetails.AppendLine ("<b><color=#EDAA2B>LEVEL:</color></b> Cantrip");
					else _SpellDetails.AppendFormat ("<b><color=#EDAA2B>LEVEL:</color></b> {0}  |  <b><color={1}>SLOTS:</color></b> {2}/{3}<br>", _MagicSlotData.SpellLevel, (_MagicSlotData.SpellSlots > 0) ? "#EDAA2B" : "red", _MagicSlotData.SpellSlots, _MagicSlotData.SpellSlotsMax);
				}
				_SpellDetails.AppendFormat ("<b><color=#EDAA2B>CAST TIME:</color></b> {0}<br>", _SpellItemData.CastTime);

				int _RangeValue;
				// Only a numeric range gets the unit appended; for example, "60" with a bonus of
				// 10 shows 60, a green (+10) and the unit, while a non-numeric range is shown as
				// is.
				if (int.TryParse (_SpellItemData.Range, out _RangeValue))
					_SpellDetails.AppendFormat ("<b><color=#EDAA2B>RANGE:</color></b> {0} {1} {2}<br>", _SpellItemData.Range, (_AOEOut == null || _AOEOut.Range == 0) ? "" : " <color=green>(+" + _AOEOut.Range.ToString() + ")</color>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]); // Feet dist attribute
				else _SpellDetails.AppendFormat ("<b><color=#EDAA2B>RANGE:</color></b> {0} {1} <br>", _SpellItemData.Range, (_AOEOut == null || _AOEOut.Range == 0) ? "" : " <color=green>(+" + _AOEOut.Range.ToString() + ")</color>");
				_SpellDetails.AppendFormat ("<b><color=#EDAA2B>COMPONENTS:</color></b> {0}<br>", _SpellItemData.Components);
				_SpellDetails.AppendFormat ("<b><color=#EDAA2B>DURATION:</color></b> {0}<br>", _SpellItemData.Duration);
				_SpellDetails.Append ("</align>");
				// The details come after the centring ends, so they use the default alignment.
				_SpellDetails.AppendFormat ("<br>{0}<br>", _SpellItemData.Details);
				if (!string.IsNullOrEmpty (_SpellItemData.HigherLevel)) _SpellDetails.AppendFormat ("<size=16><br><u><b><color=#EDAA2B>HIGHER LEVEL:</color></b></u><br></size>{0}", _SpellItemData.HigherLevel);

				// The area-of-effect section is shown only for a positive type that the rules data
				// recognises.
				if (_SpellItemData.AOE.Type > 0 && CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOEType (_SpellItemData.AOE.Type) != null)
				{
					_SpellDetails.Append ("<br><u><b><color=#EDAA2B>AREA OF EFFECT:</color></b></u><br>");
					_SpellDetails.AppendFormat ("Type:<pos=30%>{0}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOEType (_SpellItemData.AOE.Type).Detail);
					// These lines show the spell's own area-of-effect values, without the stacked
					// bonus used for the range above.
					_SpellDetails.AppendFormat ("Targets:<pos=30%>{0}<br>", (_SpellItemData.AOE.Targets));
					_SpellDetails.AppendFormat ("Range:<pos=30%>{0} {1}<br>", (_SpellItemData.AOE.Range), CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]); // Feet dist attribute
					_SpellDetails.AppendFormat ("Size:<pos=30%>X:{0}, Y:{1}, Z:{2}<br>", _SpellItemData.AOE.Size.x, _SpellItemData.AOE.Size.y, _SpellItemData.AOE.Size.z);
					// Ray and Effect lines are left out when their codes have no match in the
					// rules data.
					if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOERay (_SpellItemData.AOE.Ray) != null) _SpellDetails.AppendFormat ("Ray:<pos=30%>{0}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOERay (_SpellItemData.AOE.Ray).Detail);
					if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOEEffect (_SpellItemData.AOE.Effect) != null) _SpellDetails.AppendFormat ("Effect:<pos=30%>{0}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOEEffect (_SpellItemData.AOE.Effect).Detail);

				}
				if (!string.IsNullOrEmpty (_SpellItemData.ActionScript)) _SpellDetails.Append ("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");
				_SpellDetails.Append ("</style>");

				return _SpellDetails.ToString();
				
			}
			else return string.Format ("<size=18>There is a problem with spell: <b>{0}</b>.  It cannot be found in your Game Set.</size>", _MagicSlotSpellData.Name);
		}

		#endregion
	}
}
