/*
 * Edits one action entry on an equipment item, stored as a CS_StackingModule.DS_StackData record,
 * through a popup whose fields are shown or locked according to the chosen action type. SetData
 * must run first: it stores the record references, fills the dropdowns and wires each field button
 * to a modal dialog that writes its result back into that field. The base editor's PopulateDisplay
 * or ClearDisplay then loads the fields, and EnableCorrectInputForStack sets which ones are active
 * for the current type. On save, ValidateData gates PopulateDataForSaving, which packs the fields
 * into the record's Values and StringValues arrays using the same slots PopulateDisplay reads
 * from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro {
	/// <summary>
	/// Popup editor for one equipment action. The damage list rows each carry a DamageStorage pair,
	/// and the record is only written when a save passes validation.
	/// </summary>
	public class CS_EquipmentActionEditor : BC_CompendiumDataPopupEditor {
		[Header("Action Popup")]
		[SerializeField] private CS_DropDownWithButtonNew ActionStackTypeDropDown = null;
		[SerializeField] private CS_EditWithButton ActionNameEditor = null;
		[SerializeField] private CS_ListScroller DiceAndDamageScrollList = null;
		[SerializeField] private CS_EditWithButton CommentsEditor = null;
		[SerializeField] private CS_EditWithButton UseQtyEditor = null;
		[SerializeField] private CS_EditWithButton BaseAmmoEditor = null;
		[SerializeField] private CS_EditWithButton SpellLevelEditor = null;
		[SerializeField] private CS_EditWithButton MaxUsesEditor = null;
		[SerializeField] private CS_DropDownWithButtonNew UsesResetDropDown = null;
		[SerializeField] private CS_DropDownWithButtonNew AvailabilityDropDown = null;

		/// <summary>
		/// Record that SaveData writes into. It is created there if it is still null.
		/// </summary>
		private CS_StackingModule.DS_StackData InternalData = null;
		/// <summary>
		/// Compared by reference with InternalData to choose which record PopulateDisplay reads.
		/// When both point to the same object, the two branches read identical data.
		/// </summary>
		private CS_StackingModule.DS_StackData OriginalData = null;
		/// <summary>
		/// Stack type whose field states were last applied. EnableCorrectInputForStack compares
		/// against it to detect a real change of type, and it starts at the enum's default value.
		/// </summary>
		private CS_StackingModule.ENUM_StackType CurrentStackType;

		#region Popup Methods
		/// <summary>
		/// Wires the popup to a record and its controls, and must run before the display is
		/// populated. Hiding the object during setup and activating it at the end means any
		/// OnEnable logic under it runs only after the references and dropdown contents are in
		/// place.
		/// </summary>
		public void SetData(CS_StackingModule.DS_StackData _InternalData, CS_StackingModule.DS_StackData _OriginalData = null) {
			InternalData = _InternalData;
			OriginalData = _OriginalData;
			gameObject.SetActive(false);
			// The display names are listed in the same order as the enum values in the fourth
			// list. GetIntValueByIndex therefore turns a dropdown index back into an
			// ENUM_StackType, and index 0 is Action_Normal.
			ActionStackTypeDropDown.SetUpDropdown(new List<string> { "Normal", "Has Ammo", "Potion", "Spell (Global Charges)" , "Spell (Solo Charges)" , "Thrown", "Magical (Global Charges)", "Magical (Solo Charges)"},
				null, null,
				new List<int> { (int)CS_StackingModule.ENUM_StackType.Action_Normal, (int)CS_StackingModule.ENUM_StackType.Action_HasAmmo,
					(int)CS_StackingModule.ENUM_StackType.Action_Potion,	(int)CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges,
					(int)CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges,	(int)CS_StackingModule.ENUM_StackType.Action_Thrown,
					(int)CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges, (int)CS_StackingModule.ENUM_StackType.Action_MagicalSoloCharges});
			// Every change of action type re-evaluates which inputs are enabled and whether the
			// action name has to be cleared.
			ActionStackTypeDropDown.DropDownField.onValueChanged.AddListener((int _Index) => EnableCorrectInputForStack());
			ActionNameEditor.InputFieldButton.onClick.AddListener(() => {
				// For both spell types, the name comes from the spell compendium rather than free
				// text. The current name is preselected, or null is passed when the name is empty,
				// and only the first selected spell's Name is used.
				if (ActionStackTypeDropDown.GetIntValueByIndex(ActionStackTypeDropDown.DropDownField.value) == (int)CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges || ActionStackTypeDropDown.GetIntValueByIndex(ActionStackTypeDropDown.DropDownField.value) == (int)CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges) {
					ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_SpellsJSON.DS_SpellData>>> SelectSpell = new ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_SpellsJSON.DS_SpellData>>>("Spell Compendium", "Spell Compendium");
					SelectSpell.Button1Details = new EventButtonDetails<UnityAction<List<SellaTro.Data.DS_SpellsJSON.DS_SpellData>>>("Cancel", (List<SellaTro.Data.DS_SpellsJSON.DS_SpellData> _) => { });
					SelectSpell.Button2Details = new EventButtonDetails<UnityAction<List<SellaTro.Data.DS_SpellsJSON.DS_SpellData>>>("Use Spell", (List<SellaTro.Data.DS_SpellsJSON.DS_SpellData> _Item) => {
							if (_Item.Count > 0)
								ActionNameEditor.AssignValues(_Item[0].Name);
						}
					);
					CS_DialogGameModule.DialogController.SpellsMultiSelectDialog(SelectSpell, false, String.IsNullOrEmpty(ActionNameEditor.GetDBValue()) ? null : ActionNameEditor.GetDBValue());
				} else {
					// Non-spell types get a single-line free-text prompt seeded with the current
					// display text.
					ModalPanelDetails ActionName = new ModalPanelDetails("Change Action Name", ActionNameEditor.GetDisplayText());
					ActionName.Button1Details = new EventButtonDetails("Cancel", () => { });
					ActionName.Button2Details = new EventButtonDetails("Update Name", () => { }, (string x) => {
						ActionNameEditor.AssignValues(x);
					});
					CS_DialogModule.DialogController.GetInput(ActionName, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
				}
			});
			// The add button creates a new damage row. It passes a null item, which
			// AddEditDiceAndDamage treats as "add" rather than "edit".
			DiceAndDamageScrollList.AddButton.onClick.AddListener(() => AddEditDiceAndDamage((OriginalData == InternalData ? OriginalData : InternalData), null));
			CommentsEditor.InputFieldButton.onClick.AddListener(() => {
				ModalPanelDetails Comments = new ModalPanelDetails("Change Description", CommentsEditor.GetDisplayText());
				Comments.Button1Details = new EventButtonDetails("Cancel", () => { });
				Comments.Button2Details = new EventButtonDetails("Update Description", () => { }, (string x) => {
					CommentsEditor.AssignValues(x);
				});
				// Unlike the name prompt, the description accepts newlines.
				CS_DialogModule.DialogController.GetInput(Comments, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});
			UseQtyEditor.InputFieldButton.onClick.AddListener(() => {
				ModalPanelDetails<UnityAction<int>> ChangeUseQty = new ModalPanelDetails<UnityAction<int>>("", "Change Ammo (per shot) Qty: {0}");
				ChangeUseQty.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _) => { });
				ChangeUseQty.Button2Details = new EventButtonDetails<UnityAction<int>>("OK", (int _ValueToAssign) => {
					UseQtyEditor.AssignValues(_ValueToAssign.ToString());
				});
				// The per-use quantity is limited to 0 to 500 and starts at the field's current
				// integer value.
				CS_DialogModule.DialogController.GetQuickIntAdv(ChangeUseQty, UseQtyEditor.GetDBValueInt(), 0, 500);
			});
			BaseAmmoEditor.InputFieldButton.onClick.AddListener(() => {
				// A confirmation question comes before the equipment compendium opens. Choosing
				// "Use as Base" stores the first selected item's Name as the base ammo, and an
				// empty selection leaves the field unchanged.
				ModalPanelDetails AskChangeBaseAmmo = new ModalPanelDetails("", "Select a base item for ammo?");
				AskChangeBaseAmmo.Button1Details = new EventButtonDetails("Cancel", () => { });
				AskChangeBaseAmmo.Button2Details = new EventButtonDetails("Choose Base", () => {
					ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData>>> SelectBaseAmmo = new ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Equipment Compendium", "Equipment Compendium");
					SelectBaseAmmo.Button1Details = new EventButtonDetails<UnityAction<List<SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Cancel", (List<SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData> _) => { });
					SelectBaseAmmo.Button2Details = new EventButtonDetails<UnityAction<List<SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Use as Base", (List<SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData> _Item) => {
							if (_Item.Count > 0)
								BaseAmmoEditor.AssignValues(_Item[0].Name);
						}
					);
					CS_DialogGameModule.DialogController.EquipmentMultiSelectDialog(SelectBaseAmmo, false, String.IsNullOrEmpty(BaseAmmoEditor.GetDBValue()) ? null : BaseAmmoEditor.GetDBValue());
				});
				CS_DialogModule.DialogController.AskQuestion(AskChangeBaseAmmo, true);
				
			});
			SpellLevelEditor.InputFieldButton.onClick.AddListener(() => {
				ModalPanelDetails<UnityAction<int>> ChangeSpellLevel = new ModalPanelDetails<UnityAction<int>>("", "Spell Level: {0}");
				ChangeSpellLevel.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _) => { });
				ChangeSpellLevel.Button2Details = new EventButtonDetails<UnityAction<int>>("OK", (int _ValueToAssign) => {
					SpellLevelEditor.AssignValues(_ValueToAssign.ToString());
				});
				// The spell level is limited to 0 to 500.
				CS_DialogModule.DialogController.GetQuickIntAdv(ChangeSpellLevel, SpellLevelEditor.GetDBValueInt(), 0, 500);
			});
			MaxUsesEditor.InputFieldButton.onClick.AddListener(() => {
				ModalPanelDetails<UnityAction<int>> ChangeSpellMaxCharges = new ModalPanelDetails<UnityAction<int>>("", "Special Qty Maximum: {0}");
				ChangeSpellMaxCharges.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _) => { });
				ChangeSpellMaxCharges.Button2Details = new EventButtonDetails<UnityAction<int>>("OK", (int _ValueToAssign) => {
					MaxUsesEditor.AssignValues(_ValueToAssign.ToString());
				});
				// The maximum uses start their range at 1, unlike the other quantity prompts.
				CS_DialogModule.DialogController.GetQuickIntAdv(ChangeSpellMaxCharges, MaxUsesEditor.GetDBValueInt(), 1, 500);
			});

			// The display list and the value list are both prefixed with one extra entry so they
			// stay index-aligned. Index 0 shows "No Reset Trigger" and saves an empty lookup
			// string.
			UsesResetDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ResetTriggers.Select(_ResetTriggers => _ResetTriggers.Name).Prepend("No Reset Trigger").ToList(),
				null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ResetTriggers.Select(_ResetTriggers => _ResetTriggers.Lookup).Prepend("").ToList(), null);

			// The availability list has no blank entry, so index 0, the cleared state, is the
			// first ItemAvailability entry. Its saved value is that entry's integer ID.
			AvailabilityDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemAvailability.Select(_Availability => _Availability.Detail).ToList(),
				null, null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemAvailability.Select(_Availability => _Availability.ID).ToList());
			
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Applies the enable/lock state for each field according to the selected type. It changes
		/// nothing when the type matches CurrentStackType, so repeated calls for the same type are
		/// no-ops.
		/// </summary>
		private void EnableCorrectInputForStack() {
			CS_StackingModule.ENUM_StackType DropdownValue = (CS_StackingModule.ENUM_StackType)ActionStackTypeDropDown.GetIntValueByIndex(ActionStackTypeDropDown.DropDownField.value);
			if (DropdownValue == CurrentStackType)
				return;

			// Moving between the two spell types, or between two non-spell types, keeps the name.
			// Only a switch across the spell/non-spell boundary clears it, because spell names
			// come from the compendium and other names are free text.
			if ((CurrentStackType == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges || CurrentStackType == CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges) &&
				(DropdownValue != CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges && DropdownValue != CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges))
				ActionNameEditor.Clear(); //clear the spell name when leaving spell

			else if (CurrentStackType != CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges && CurrentStackType != CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges &&
				(DropdownValue == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges || DropdownValue == CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges))
				ActionNameEditor.Clear(); //clear regular action name when going to spell

			// The damage list is enabled by default here and turned off again only by the two
			// spell cases.
			DiceAndDamageScrollList.SetEnabled(true);
			switch (DropdownValue) {
			case CS_StackingModule.ENUM_StackType.Action_HasAmmo:
				UseQtyEditor.SetEnabled(true, true);
				BaseAmmoEditor.SetEnabled(true, true);
				SpellLevelEditor.SetEnabled(false, false);
				MaxUsesEditor.SetEnabled(false, false);
				UsesResetDropDown.SetEnabled(false, false);
				break;
			case CS_StackingModule.ENUM_StackType.Action_Thrown:
				UseQtyEditor.SetEnabled(false, false);
				BaseAmmoEditor.SetEnabled(false, false);
				SpellLevelEditor.SetEnabled(false, false);
				MaxUsesEditor.SetEnabled(false, false);
				UsesResetDropDown.SetEnabled(false, false);
				// Thrown and Potion both force a single use per action, with no reset trigger.
				// Index 0 is the prepended "No Reset Trigger" entry.
				UseQtyEditor.AssignValues("1");
				MaxUsesEditor.AssignValues("1");
				UsesResetDropDown.DropDownField.value = 0;
				break;
			case CS_StackingModule.ENUM_StackType.Action_Potion:
				UseQtyEditor.SetEnabled(false, false);
				BaseAmmoEditor.SetEnabled(false, false);
				SpellLevelEditor.SetEnabled(false, false);
				MaxUsesEditor.SetEnabled(false, false);
				UsesResetDropDown.SetEnabled(false, false);
				UseQtyEditor.AssignValues("1");
				MaxUsesEditor.AssignValues("1");
				UsesResetDropDown.DropDownField.value = 0;
				break;
			// Spell types take their damage from the spell itself, so the damage list is locked.
			// Global-charge spells also lock the maximum uses and the reset trigger.
			case CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges:
				DiceAndDamageScrollList.SetEnabled(false);
				UseQtyEditor.SetEnabled(true, true);
				BaseAmmoEditor.SetEnabled(false, false);
				SpellLevelEditor.SetEnabled(true, true);
				MaxUsesEditor.SetEnabled(false, false);
				UsesResetDropDown.SetEnabled(false, false);
				break;
			// Solo-charge spells track their own charges, so the maximum uses and the reset
			// trigger stay editable.
			case CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges:
				DiceAndDamageScrollList.SetEnabled(false);
				UseQtyEditor.SetEnabled(true, true);
				BaseAmmoEditor.SetEnabled(false, false);
				SpellLevelEditor.SetEnabled(true, true);
				MaxUsesEditor.SetEnabled(true, true);
				UsesResetDropDown.SetEnabled(true, true);
				break;
			case CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges:
				UseQtyEditor.SetEnabled(true, true);
				BaseAmmoEditor.SetEnabled(false, false);
				SpellLevelEditor.SetEnabled(false, false);
				MaxUsesEditor.SetEnabled(false, false);
				UsesResetDropDown.SetEnabled(false, false);
				break;
			// Magical actions keep their damage list. The solo-charge variant also unlocks the
			// maximum uses and the reset trigger, matching the spell pattern.
			case CS_StackingModule.ENUM_StackType.Action_MagicalSoloCharges:
				UseQtyEditor.SetEnabled(true, true);
				BaseAmmoEditor.SetEnabled(false, false);
				SpellLevelEditor.SetEnabled(false, false);
				MaxUsesEditor.SetEnabled(true, true);
				UsesResetDropDown.SetEnabled(true, true);
				break;
			case CS_StackingModule.ENUM_StackType.Action_Normal:
			default:
				UseQtyEditor.SetEnabled(false, false);
				BaseAmmoEditor.SetEnabled(false, false);
				SpellLevelEditor.SetEnabled(false, false);
				MaxUsesEditor.SetEnabled(false, false);
				UsesResetDropDown.SetEnabled(false, false);
				break;
			}
			// Recorded only after the states are applied, so the next call can tell whether the
			// type has actually changed.
			CurrentStackType = DropdownValue;
		}

		/// <summary>
		/// Resets every field to its empty state: the Normal type, a use quantity, spell level and
		/// maximum uses of "1", no damage rows, no reset trigger and the first availability entry.
		/// </summary>
		protected override void ClearDisplay() {
			ActionStackTypeDropDown.DropDownField.value = 0;
			ActionNameEditor.AssignValues("");
			DiceAndDamageScrollList.Clear();
			CommentsEditor.AssignValues("");
			UseQtyEditor.AssignValues("1");
			BaseAmmoEditor.AssignValues("");
			SpellLevelEditor.AssignValues("1");
			MaxUsesEditor.AssignValues("1");
			UsesResetDropDown.DropDownField.value = 0;
			AvailabilityDropDown.DropDownField.value = 0;
			// Runs last so the field states match the reset type. It has no effect if
			// CurrentStackType is already Normal.
			EnableCorrectInputForStack();
		}
		/// <summary>
		/// Loads the fields from the record's array slots. Strings: 0 name, 1 dice, 2 damage types,
		/// 3 base ammo, 4 reset lookup, 5 comments. Integers: 0 spell level, 1 use quantity, 2
		/// maximum uses, 3 availability ID.
		/// </summary>
		protected override void PopulateDisplay() {
			if (OriginalData == InternalData) {
				ActionStackTypeDropDown.DropDownField.value = ActionStackTypeDropDown.GetIndex((int)OriginalData.StackID);
				ActionNameEditor.AssignValues(OriginalData.GetStringFromArray(0));
				// Clicking a row reopens the dice dialogs for that row's GenericMultiSelect. The
				// list's first callback argument is ignored.
				DiceAndDamageScrollList.GenerateListView(GetDiceAndDamageList(OriginalData), (string x, CS_ListScrollerItem y) => AddEditDiceAndDamage(OriginalData, y.ItemData));
				CommentsEditor.AssignValues(OriginalData.GetStringFromArray(5));
				UseQtyEditor.AssignValues(OriginalData.GetIntFromArray(1).ToString());
				BaseAmmoEditor.AssignValues(OriginalData.GetStringFromArray(3));
				SpellLevelEditor.AssignValues(OriginalData.GetIntFromArray(0).ToString());
				MaxUsesEditor.AssignValues(OriginalData.GetIntFromArray(2).ToString());
				UsesResetDropDown.DropDownField.value = UsesResetDropDown.GetIndex(OriginalData.GetStringFromArray(4));
				AvailabilityDropDown.DropDownField.value = AvailabilityDropDown.GetIndex(OriginalData.GetIntFromArray(3));
			} else {
				ActionStackTypeDropDown.DropDownField.value = ActionStackTypeDropDown.GetIndex((int)InternalData.StackID);
				ActionNameEditor.AssignValues(InternalData.GetStringFromArray(0));
				DiceAndDamageScrollList.GenerateListView(GetDiceAndDamageList(InternalData), (string x, CS_ListScrollerItem y) => AddEditDiceAndDamage(InternalData, y.ItemData));
				CommentsEditor.AssignValues(InternalData.GetStringFromArray(5));
				UseQtyEditor.AssignValues(InternalData.GetIntFromArray(1).ToString());
				BaseAmmoEditor.AssignValues(InternalData.GetStringFromArray(3));
				SpellLevelEditor.AssignValues(InternalData.GetIntFromArray(0).ToString());
				MaxUsesEditor.AssignValues(InternalData.GetIntFromArray(2).ToString());
				UsesResetDropDown.DropDownField.value = UsesResetDropDown.GetIndex(InternalData.GetStringFromArray(4));
				AvailabilityDropDown.DropDownField.value = AvailabilityDropDown.GetIndex(InternalData.GetIntFromArray(3));
			}
			// Runs after all values are assigned so the locks reflect the loaded type.
			EnableCorrectInputForStack();
		}

		/// <summary>
		/// Rebuilds the damage rows from two parallel '|'-separated strings. For example, dice
		/// "2d6+1|1d4" with types "A|B" gives two rows with IDs "0" and "1". If the counts differ,
		/// the method returns an empty list.
		/// </summary>
		private List<GenericMultiSelect> GetDiceAndDamageList(CS_StackingModule.DS_StackData _StackData) {
			List<GenericMultiSelect> DamageList = new List<GenericMultiSelect>();
			DamageStorage NewStore;
			string[] Dice = _StackData.GetStringFromArray(1).Split('|');
			string[] DamageType = _StackData.GetStringFromArray(2).Split('|');
			if (Dice.Length != DamageType.Length)
				return DamageList;
			for (int i = 0; i < Dice.Length; i++) {
				NewStore = new DamageStorage(Dice[i], DamageType[i]);
				// Entries with empty dice are skipped, but the index still advances, so row IDs
				// can have gaps. An empty record splits to one empty entry on each side and
				// produces no rows. The row title places the damage type name at 30% of the width
				// and shows "?" when the lookup finds nothing.
				if (NewStore.Dice.Length > 0)
					DamageList.Add(new GenericMultiSelect(i.ToString(), $"{NewStore.Dice}:<pos=30%>{CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(NewStore.DamageType)?.Name ?? "?"}", NewStore));
			}
			return DamageList;
		}
		/// <summary>
		/// Opens the dice dialog chain, either to edit an existing row or to add one. A non-null
		/// item whose ID is not an integer is ignored.
		/// </summary>
		private void AddEditDiceAndDamage(CS_StackingModule.DS_StackData _StackData, GenericMultiSelect _ItemData) {
			DamageStorage OriginalData;
			int i;
			// When editing, the dialogs start from the row's stored dice and type. The row's
			// title, description and data are then updated in place, and only its displayed text
			// is refreshed.
			if (_ItemData != null && int.TryParse(_ItemData.ID, out i)) {
				OriginalData = _ItemData.Data as DamageStorage;
				GetDamageDice(OriginalData.Dice, OriginalData.DamageType, (DamageStorage _NewDamageStorage) => {
					_ItemData.Title = $"{_NewDamageStorage.Dice}:<pos=30%>{CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_NewDamageStorage.DamageType)?.Name ?? "?"}";
					_ItemData.Description = _ItemData.Title;
					_ItemData.Data = _NewDamageStorage;
					DiceAndDamageScrollList.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
				});
			} else if(_ItemData == null) {
					// A new row starts from empty values, so GetDiceAndDamage yields a quantity of
					// 1, no dice and a modifier of 0. Its ID is the current row count, and it is
					// added only if the whole dialog chain completes.
					GetDamageDice("", "", (DamageStorage _NewDamageStorage) => {
						_ItemData = new GenericMultiSelect();
						_ItemData.ID = DiceAndDamageScrollList.ListItemData.Count.ToString();
						_ItemData.Title = $"{_NewDamageStorage.Dice}:<pos=30%>{CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_NewDamageStorage.DamageType)?.Name ?? "?"}";
						_ItemData.Description = _ItemData.Title;
						_ItemData.Value = 0;
						_ItemData.Data = _NewDamageStorage;
						DiceAndDamageScrollList.AddItem(_ItemData);
					});
			}
		}

		/// <summary>
		/// Splits a dice string into a quantity, a die part and a signed modifier. For "2d6+3", the
		/// last '+' is at 3, so the modifier is 3 and "2d6" remains. The 'd' is at 1, so the
		/// quantity is 2 and the dice part is "d6". "d8" gives 1, "d8" and 0.
		/// </summary>
		private void GetDiceAndDamage(string _OriginalValue, out int _Qty, out string _Dice, out int _Modifier) {
			_Qty = 1;
			_Dice = "";
			_Modifier = 0;
			int p = _OriginalValue.LastIndexOfAny(new char[] { '+', '-' });
			// Requiring p > 0 means a sign at the very start is never taken as a modifier. If the
			// tail does not parse, TryParse leaves the modifier at 0 and the string unchanged.
			if (p > 0 && int.TryParse(_OriginalValue.Substring(p, _OriginalValue.Length - p), out _Modifier)) //there's an index and we could retrieve it as an int
				_OriginalValue = _OriginalValue.Remove(p, _OriginalValue.Length - p); //removed index value from original string
			// Only a lowercase 'd' is recognised. Without one, the dice part stays empty and the
			// quantity stays 1.
			if (!String.IsNullOrEmpty(_OriginalValue) && _OriginalValue.Contains("d")) {
				// A 'd' at position 0, or a prefix that is not an integer, falls back to a
				// quantity of 1. A prefix that parses is kept as written.
				if (_OriginalValue.IndexOf("d") == 0 || !int.TryParse(_OriginalValue.Substring(0, _OriginalValue.IndexOf("d")), out _Qty)) //we can't retrieve the number or it's zero ("D6"/"0D6")
					_Qty = 1;
				_Dice = _OriginalValue.Substring(_OriginalValue.IndexOf("d"), _OriginalValue.Length - _OriginalValue.IndexOf("d"));
			}
		}
		/// <summary>
		/// Chains four dialogs: pick a draw/roll type (preselecting the parsed die), the quantity
		/// (0 to 500), the modifier (-500 to 500), then the damage type. _ReturnDamage runs only if
		/// every step is confirmed, and cancelling any step drops the whole edit.
		/// </summary>
		private void GetDamageDice(string _OriginalValue, string _OriginalDamageID, UnityAction<DamageStorage> _ReturnDamage) {
			int _OrigModifier;
			int _OrigQty;
			string _OrigDice;
			GetDiceAndDamage(_OriginalValue, out _OrigQty, out _OrigDice, out _OrigModifier);
			ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> ChooseDrawOrRoll =
			new ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Choose Dice", "Draw/Roll Compendium");
			ChooseDrawOrRoll.Button1Details = new EventButtonDetails<UnityAction<List<SellaTro.Data.DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Close", (List<SellaTro.Data.DS_DrawRollTypesJSON.DS_DrawRollTypeData> _) => { });
			ChooseDrawOrRoll.Button2Details = new EventButtonDetails<UnityAction<List<SellaTro.Data.DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Choose Dice", (List<SellaTro.Data.DS_DrawRollTypesJSON.DS_DrawRollTypeData> _DiceAbbr) => {
				if (_DiceAbbr != null && _DiceAbbr.Count > 0) {
					// Only the first chosen draw/roll type is used. Its Abbr becomes the die part
					// of the rebuilt string.
					ModalPanelDetails<UnityAction<int>> ChangeDamageQty = new ModalPanelDetails<UnityAction<int>>("", "Change " + _DiceAbbr[0].Abbr + " Dice Qty: {0}");
					ChangeDamageQty.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _) => { });
					ChangeDamageQty.Button2Details = new EventButtonDetails<UnityAction<int>>("OK", (int _NewQuantity) => {
						ModalPanelDetails<UnityAction<int>> ChangeDamageModifier = new ModalPanelDetails<UnityAction<int>>("", "Change " + _NewQuantity.ToString() + _DiceAbbr[0].Abbr + " Dice Modifier: {0}");
						ChangeDamageModifier.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _) => { });
						ChangeDamageModifier.Button2Details = new EventButtonDetails<UnityAction<int>>("OK", (int _NewModifier) => {
							// "None" is prepended with an empty ID, so choosing it saves an empty
							// damage type, which later displays as "?" if no type matches.
							List<GenericMultiSelect> AllDamageType = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes.Select(_AbilityList => new GenericMultiSelect(){ID = _AbilityList.Lookup, Title = _AbilityList.Name, Description = _AbilityList.Description }).Prepend(new GenericMultiSelect("", "None")).ToList();
							ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ChooseDamageType = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Damage Types", "Damage Types");
							ChooseDamageType.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", (List<GenericMultiSelect> _) => { });
							ChooseDamageType.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Damage", (List<GenericMultiSelect> _DamageType) => {
									if (_DamageType != null && _DamageType.Count > 0)
										_ReturnDamage(new DamageStorage(_NewQuantity + _DiceAbbr[0].Abbr + (_NewModifier != 0 ? CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_NewModifier) : ""), _DamageType[0].ID));
								});
								// The current damage type is preselected by its looked-up name, or
								// by an empty string when the lookup fails.
								CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ChooseDamageType, AllDamageType, false, CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_OriginalDamageID)?.Name ?? "");});
						CS_DialogModule.DialogController.GetQuickIntAdv(ChangeDamageModifier, _OrigModifier, -500, 500);});
					CS_DialogModule.DialogController.GetQuickIntAdv(ChangeDamageQty, _OrigQty, 0, 500);
			}
			});
			CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(ChooseDrawOrRoll, false, _OrigDice);
		}
		protected override void SetWhatIsAvailableForThisGameSet() {
		}
		/// <summary>
		/// Only the spell and magical types need a name: spells must have one picked from the
		/// compendium, and magical actions must be given one. Every other type passes without
		/// checks.
		/// </summary>
		protected override bool ValidateData() {
			if ((ActionStackTypeDropDown.GetIntValueByIndex(ActionStackTypeDropDown.DropDownField.value) == (int)CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges || ActionStackTypeDropDown.GetIntValueByIndex(ActionStackTypeDropDown.DropDownField.value) == (int)CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges) && String.IsNullOrEmpty(ActionNameEditor.GetDBValue())) {
				CS_DialogModule.DialogController.DisplayInformationBox("You have not chosen a spell for this spell action.");
				return false;
			} else
			if ((ActionStackTypeDropDown.GetIntValueByIndex(ActionStackTypeDropDown.DropDownField.value) == (int)CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges || ActionStackTypeDropDown.GetIntValueByIndex(ActionStackTypeDropDown.DropDownField.value) == (int)CS_StackingModule.ENUM_StackType.Action_MagicalSoloCharges) && String.IsNullOrEmpty(ActionNameEditor.GetDBValue())) {
				CS_DialogModule.DialogController.DisplayInformationBox("You have not given this magical action a name.");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Stops without writing if validation fails. Edit, Add and Duplicate all write into
		/// InternalData. Finished is still invoked for any other mode, just without writing.
		/// </summary>
		protected override void SaveData() {
			if (!ValidateData())
				return;
			if (InternalData == null)
				InternalData = new CS_StackingModule.DS_StackData();
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit) {
				PopulateDataForSaving(InternalData);
			} else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) {
				PopulateDataForSaving(InternalData);
			}
			// Reports success together with the chosen type's display name, such as "Potion".
			Finished?.Invoke(true, ActionStackTypeDropDown.GetDisplayNameByIndex(ActionStackTypeDropDown.DropDownField.value));
		}
		/// <summary>
		/// Writes the fields into the record using the same slots that PopulateDisplay reads. The
		/// damage rows are joined into two parallel '|'-separated strings in list order. For rows
		/// "2d6" with type A and "1d4" with type B, this gives "2d6|1d4" and "A|B".
		/// </summary>
		protected void PopulateDataForSaving(CS_StackingModule.DS_StackData _UpdateData) {
			string DamageDice = "";
			string DamageType = "";
			foreach (CS_ListScrollerItem Stuff in DiceAndDamageScrollList.ListItemData) {
				// The first row is appended without a separator. Every later row is prefixed with
				// '|', which keeps the two strings aligned for GetDiceAndDamageList.
				if (DamageDice.Length == 0) {
					DamageDice += (Stuff.ItemData.Data as DamageStorage).Dice;
					DamageType += (Stuff.ItemData.Data as DamageStorage).DamageType;
				} else {
					DamageDice += $"|{(Stuff.ItemData.Data as DamageStorage).Dice}";
					DamageType += $"|{(Stuff.ItemData.Data as DamageStorage).DamageType}";
				}
			}
			_UpdateData.StackID = (CS_StackingModule.ENUM_StackType)ActionStackTypeDropDown.GetIntValueByIndex(ActionStackTypeDropDown.DropDownField.value);
			// Action records are always saved as stackable, with no stack math type.
			_UpdateData.CanStack = true;
			_UpdateData.MathType = CS_StackingModule.ENUM_StackMathType.None;
			// The order here defines the integer slots: spell level, use quantity, maximum uses,
			// then the availability ID.
			_UpdateData.Values = new int[] { SpellLevelEditor.GetDBValueInt(), UseQtyEditor.GetDBValueInt(), MaxUsesEditor.GetDBValueInt(), AvailabilityDropDown.GetIntValueByIndex(AvailabilityDropDown.DropDownField.value) };
			// The order here defines the string slots: name, dice, damage types, base ammo, reset
			// lookup, then comments.
			_UpdateData.StringValues = new string[] { ActionNameEditor.GetDBValue(), DamageDice, DamageType, BaseAmmoEditor.GetDBValue(), UsesResetDropDown.GetStringValueByIndex(UsesResetDropDown.DropDownField.value), CommentsEditor.GetDBValue() };
		}
		
		#endregion
		#region Helper Classes
		/// <summary>
		/// One damage row: a dice string such as "2d6+1" and a damage type lookup ID, which may be
		/// empty. It is attached to each list row as its Data and read back when saving.
		/// </summary>
		private class DamageStorage {
			public DamageStorage(string _Dice, string _DamageType) {
				Dice = _Dice;
				DamageType = _DamageType;
			}
			public string Dice;
			public string DamageType;
		}
		#endregion
	}
}
