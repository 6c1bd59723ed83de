/*
 * Holds the equipment catalog as a Unity asset and turns catalog entries plus a character's stored
 * copies into display text. LoadJSON and SaveJSON move EquipmentJSON through the base class
 * helpers, and every lookup goes through GetEquipmentItem, which maps a lookup name to an index
 * into EquipmentData. The naming, colouring and description methods combine a catalog entry with a
 * storage entry, and that entry's IsKnown, IsAttuned and IsCostKnown flags decide how much is
 * revealed. These methods also read shared state from CS_GlobalData.GlobalDataInstance and
 * CS_GlobalControllers.GameMode. RenameEquipmentItem splits or merges stacks in a storage list
 * when a custom name is set or cleared.
 */
using SellaTro.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro.Data
{
    /// <summary>
    /// The attribute lets the Unity editor create instances of this asset from its Create menu, and
    /// each asset keeps its own EquipmentJSON.
    /// </summary>
    [CreateAssetMenu(fileName = "New Equipment File", menuName = "N3/Local Data/Equipment")]
    public class DS_EquipmentList : BC_JSONLists
    {
        /// <summary>
        /// Holds the whole catalog. It is passed by ref to the base loader and saver, so a load may
        /// replace this instance, and callers should read the field afresh rather than hold an
        /// older reference.
        /// </summary>
        public DS_EquipmentJSON EquipmentJSON = new DS_EquipmentJSON();

        /// <summary>
        /// GetEquipmentItem, and every method here built on it, reads whatever this load leaves in
        /// EquipmentJSON.
        /// </summary>
        public override void LoadJSON()
        {
            _LoadJSON<DS_EquipmentJSON>(ref EquipmentJSON);
        }

        /// <summary>
        /// The header is stamped before writing so the saved data carries the amendment stamp;
        /// swapping the two calls would save the previous stamp.
        /// </summary>
        public override void SaveJSON()
        {
            EquipmentJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_EquipmentJSON>(ref EquipmentJSON);
        }

        /// <summary>
        /// This is a two-step lookup: the name is a key into LookUpEquipmentName, whose value is an
        /// index into EquipmentData, so the dictionary and the list must stay in step. Null, empty
        /// or unknown names give null rather than throwing, and the other methods treat null as
        /// item not found.
        /// </summary>
        public DS_EquipmentJSON.DS_EquipmentItemData GetEquipmentItem(string _EquipmentLookupName)
        {
            if (!string.IsNullOrEmpty(_EquipmentLookupName) && EquipmentJSON.LookUpEquipmentName.ContainsKey(_EquipmentLookupName))
                return EquipmentJSON.EquipmentData[EquipmentJSON.LookUpEquipmentName[_EquipmentLookupName]];
            else
                return null;
        }

        /// <summary>
        /// Picks the player-facing name, resolving a null catalog entry from the storage entry's
        /// LookupName. Example: with Name "A", UnknownName "B" and IsKnown false, the result is
        /// "B". Once IsKnown is true, a storage Name "C" gives "C", and an empty storage Name gives
        /// "A".
        /// </summary>
        public string GetEquipmentName(DS_EquipmentJSON.DS_EquipmentItemData _EquipmentItemData, DS_CharacterSingleJSON.DS_StorageItemData _StorageItemData)
        {
            string resultName = "";

            // With both arguments null there is nothing to resolve, so the fixed not-found text is
            // returned, the same text as when the lookup fails further down.
            if (_EquipmentItemData == null && _StorageItemData == null)
                return "Item Not Found";
            else
            {
                // If the Equipment Item is null then try to use the storage item
                if (_EquipmentItemData == null)
                    _EquipmentItemData = GetEquipmentItem(_StorageItemData.LookupName);

                // An item counts as hidden only when its unknown name differs from its real name.
                // When the two are equal, the real or custom name is shown even if IsKnown is
                // false, and an empty UnknownName also falls back to Name.
                if (_EquipmentItemData != null)
                {
                    // Determine which name to use, either the unknown name, the original name or the name given by the user
                    if (_EquipmentItemData.Name != _EquipmentItemData.UnknownName && !_StorageItemData.IsKnown)
                        resultName = string.IsNullOrEmpty(_EquipmentItemData.UnknownName) ? _EquipmentItemData.Name : _EquipmentItemData.UnknownName;
                    else
                        resultName = string.IsNullOrEmpty(_StorageItemData.Name) ? _EquipmentItemData.Name : _StorageItemData.Name;

                    return resultName;
                }
                else
                    return "Item Not Found";
            }
        }

        /// <summary>
        /// Gives a name for a catalog entry without any storage entry. It falls back to a lookup by
        /// _LookupName and prefers UnknownName whenever that is set, ignoring any known state or
        /// custom name. A missing entry gives the same not-found text.
        /// </summary>
        public string GetEquipmentName(DS_EquipmentJSON.DS_EquipmentItemData _EquipmentItemData,string _LookupName)
        {
            if (_EquipmentItemData == null)
                _EquipmentItemData = GetEquipmentItem(_LookupName);

            if (_EquipmentItemData != null)
                return string.IsNullOrEmpty(_EquipmentItemData.UnknownName) ? _EquipmentItemData.Name : _EquipmentItemData.UnknownName;
            else
                return "Item Not Found";
        }

        /// <summary>
        /// Wraps an already chosen name in colour markup. Known items, and items whose unknown name
        /// equals the real name, show red italic when attunement is needed but not done, and plain
        /// otherwise. Hidden items and missing catalog entries both get grey italic. _Name is
        /// inserted unchanged, so any markup it holds stays active.
        /// </summary>
        public string GetEquipmentTextDisplay(string _Name, DS_EquipmentJSON.DS_EquipmentItemData _EquipmentItemData, DS_CharacterSingleJSON.DS_StorageItemData _StorageItemData)
        {
            // If the Equipment Item is null then try to use the storage item
            if (_EquipmentItemData == null)
                _EquipmentItemData = GetEquipmentItem(_StorageItemData.LookupName);

            if (_EquipmentItemData != null)
            {
                if (_StorageItemData.IsKnown || _EquipmentItemData.Name == _EquipmentItemData.UnknownName)
                {
                    // if it needs to be attuned and it hasnt been attuned then make it red and italic
                    // if it is attuned (and or) doesnt need to be attuned then just display it normal
                    if (_EquipmentItemData.NeedsAttunement && !_StorageItemData.IsAttuned)
                        return string.Format("<i><color=red>{0}</color></i>", _Name);
                    else
                        return _Name;
                }
                else
                    return string.Format("<i><color=#747474FF>{0}</color></i>", _Name);
            }
            else
                return string.Format("<i><color=#747474FF>{0}</color></i>", _Name);
        }

        /// <summary>
        /// Builds the full rich-text description for one stored item, with _DarkText only choosing
        /// between the two description styles. A missing catalog entry yields a one-line error
        /// naming the storage LookupName, and a hidden item yields a single sentence. Otherwise
        /// sections are appended in a fixed order: attunement, original name, weight and cost,
        /// range, abilities, properties, actions, ammunition, notes, details, modifiers, AC and the
        /// advantage and damage lists.
        /// </summary>
        public string GetEquipmentDescription(bool _DarkText,DS_EquipmentJSON.DS_EquipmentItemData _EquipmentItemData, DS_CharacterSingleJSON.DS_StorageItemData _StorageItemData)
        {
            // First get the right data
            if (_EquipmentItemData == null)
                _EquipmentItemData = GetEquipmentItem(_StorageItemData.LookupName);

            if (_EquipmentItemData != null)
            {
                StringBuilder sb = new StringBuilder();
                string viewableName;
                int equipRangeMin;
                int equipRangeMax;

                // In GamesMaster mode viewableName is the real catalog name, so the original-name
                // line further down is never added in that mode. Other modes show the name chosen
                // by GetEquipmentName.
                if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                    viewableName = _EquipmentItemData.Name;
                else
                    viewableName = GetEquipmentName(_EquipmentItemData, _StorageItemData);

                // Range bonuses come from the stored item's own EquipStackData. A result of 0 is
                // treated below as no bonus, and the green bracketed figure is then left out.
                equipRangeMin = CS_StackingModule.GetStackValue(_StorageItemData.EquipStackData, CS_StackingModule.ENUM_StackType.EquipRangeMin, "", 0);
                equipRangeMax = CS_StackingModule.GetStackValue(_StorageItemData.EquipStackData, CS_StackingModule.ENUM_StackType.EquipRangeMax, "", 0);

                // These tags are opened here and closed at the end, so both the hidden and the
                // known branch below must still reach the closing append.
                sb.Append(_DarkText ? "<size=20><style=Description>" : "<size=20><style=DescriptionLight>");
                sb.Append("<align=center>");
                // This uses the same hidden test as GetEquipmentName: a distinct unknown name with
                // IsKnown false. The hidden branch closes the centre alignment inside its own
                // sentence and skips every stat section. The known branch closes the alignment
                // after the properties and magical lines.
                if (_EquipmentItemData.Name != _EquipmentItemData.UnknownName && !_StorageItemData.IsKnown)
                    sb.Append("This item is completely unknown to you.<br></align>");
                else
                {
                    // Warn for attunement, or show that it is attuned
                    if (_EquipmentItemData.NeedsAttunement && !_StorageItemData.IsAttuned)
                        sb.Append("<color=red><i>Needs Attunement</i></color><br>");
                    else if (_EquipmentItemData.NeedsAttunement && _StorageItemData.IsAttuned)
                        sb.Append("<color=green><i>Item Attuned To You</i></color><br>");

                    // Show original name if it has been changed
                    if (!(viewableName.Equals(_EquipmentItemData.Name, System.StringComparison.OrdinalIgnoreCase)))
                        sb.AppendFormat("<b><color=#EDAA2B>ORIGINAL NAME:</color></b> {0}<br>", _EquipmentItemData.Name);

                    // Weight & Cost
                    sb.AppendFormat("<b><color=#EDAA2B>WEIGHT:</color></b> {0}{1}  |  ", _EquipmentItemData.Weight_Int, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2]);

                    // Cost is shown only when the storage entry has IsCostKnown set, whatever
                    // IsKnown is; otherwise the word Unknown is printed.
                    if (_StorageItemData.IsCostKnown)
                        sb.AppendFormat("<b><color=#EDAA2B>COST:</color></b> {0}{1}<br>", _EquipmentItemData.Cost.Cost, _EquipmentItemData.Cost.Abbr);
                    else
                        sb.Append("<b><color=#EDAA2B>COST:</color></b> Unknown<br>");

                    // Range
                    if (_EquipmentItemData.MinRange > 0 || _EquipmentItemData.MaxRange > 0)
                    {
                        // The labels and the unit suffix come from fixed entries of
                        // MainCommonAttributes, so that list must hold at least that many entries.
                        // Example: MinRange 20 with an equipRangeMin of 10 prints 20 with its
                        // unit, followed by a green (10) carrying the same unit.
                        if (equipRangeMin != 0)
                            sb.AppendFormat("<b><color=#EDAA2B>{0}:</color></b> {1}{2} <color=green>({3}{2})</color>  |  ", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[26], _EquipmentItemData.MinRange, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28], equipRangeMin);
                        else
                            sb.AppendFormat("<b><color=#EDAA2B>{0}:</color></b> {1}{2}  |  ", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[26], _EquipmentItemData.MinRange, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]);

                        // Mirrors the min range line but ends the row with a break instead of a
                        // separator.
                        if (equipRangeMax != 0)
                            sb.AppendFormat("<b><color=#EDAA2B>{0}:</color></b> {1}{2} <color=green>({3}{2})</color><br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[27], _EquipmentItemData.MaxRange, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28], equipRangeMax);
                        else
                            sb.AppendFormat("<b><color=#EDAA2B>{0}:</color></b> {1}{2}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[27], _EquipmentItemData.MaxRange, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]);
                    }
                    // Abilities
                    if (_EquipmentItemData.Ability.Count > 0)
                    {
                        sb.Append("<color=#EDAA2B>ABILITIES:</color> ");
                        // Names are joined with ", ", with no separator after the last index. An
                        // ability the rules reference cannot find contributes an empty name,
                        // because ?. yields null and null concatenates as empty. Example: three
                        // abilities give "A, B, C".
                        for (int i = 0; i < _EquipmentItemData.Ability.Count; i++)
                            sb.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_EquipmentItemData.Ability[i])?.Name + (i == _EquipmentItemData.Ability.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }

                    // Properties
                    if (_EquipmentItemData.Properties.Count > 0)
                    {
                        // Properties are plain strings, so they are printed as stored, with no
                        // lookup.
                        sb.Append("<color=#EDAA2B>PROPERTIES:</color> ");
                        for (int i = 0; i < _EquipmentItemData.Properties.Count; i++)
                            sb.Append(_EquipmentItemData.Properties[i] + (i == _EquipmentItemData.Properties.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }
                    // Magical
                    if (_EquipmentItemData.Magical)
                        sb.AppendLine("<color=green>This item does magical damage</color>");

                    // Centre alignment ends here; the numeric sections that follow are
                    // left-aligned and laid out with pos tags.
                    sb.Append("</align>");
                    // Start of Numerical Stats

                    sb.Append("<br>");
                    // BASE ACTIONS
                    if (_EquipmentItemData.ActionStackData.Count > 0)
                    {
                        // At most one explanatory line precedes the actions: one for hidden items,
                        // or one for known items that need attunement and are not attuned. The
                        // per-action filter below decides which rows are actually listed.
                        if (_EquipmentItemData.Name != _EquipmentItemData.UnknownName && !_StorageItemData.IsKnown)
                            sb.AppendLine("<br><align=center><u>Although you know nothing about this item you can crudely use the following actions</u></align><br>");
                        else if (_EquipmentItemData.NeedsAttunement && !_StorageItemData.IsAttuned)
                            sb.AppendLine("<br><align=center><u>By studying this item you have found the following actions<br>There may be more actions available if you attune to it</u></align><br>");

                        sb.Append("<b><color=#EDAA2B>BASE ACTIONS:</color></b><br>");

                        // The pos percentages in this column header match the rows appended in the
                        // loop, so changing one means changing the other.
                        sb.Append("<u><i><pos=10%>Action<pos=40%>Atk Bonus<pos=60%>Dice/Damage Mod</i></u><br>");
                        // Basic Actions
                        for (int i = 0; i < _EquipmentItemData.ActionStackData.Count; i++)
                        {
                            // Element 3 of each action's int data is cast to an availability type.
                            // The stacks module uses it, together with the item's known and
                            // attuned state, to decide whether the row is shown.
                            if (!CS_EquipmentStacksModule.CanThisActionOrModBeDisplayed((CS_GlobalCollections.ENUM_ItemAvailabilityType)_EquipmentItemData.ActionStackData[i].GetIntFromArray(3), _StorageItemData, _EquipmentItemData))
                                continue;

                            // The action's StackID selects the row format: spell or magical
                            // charges, each global or per item, with every other ID formatted as
                            // an attack. For spells, StringValues[0] is wrapped in an lu link, and
                            // Values[1] is printed before the word charges.
                            if (_EquipmentItemData.ActionStackData[i].StackID == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges)
                            {
                                sb.AppendFormat("<pos=10%>{0}<pos=40%>{1} charges<pos=60%>(Spell)<br>",
                                                                            string.IsNullOrEmpty(_EquipmentItemData.ActionStackData[i].StringValues[0]) ? "Basic Action" : "<lu>spell|" + _EquipmentItemData.ActionStackData[i].StringValues[0] + "</lu>",
                                                                            _EquipmentItemData.ActionStackData[i].Values[1]
                                                                            );
                            }
                            else if (_EquipmentItemData.ActionStackData[i].StackID == CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges)
                            {
                                // Per-item charges read ActionData[i], so the storage entry's
                                // ActionData must line up by position with the catalog's
                                // ActionStackData. A null or empty ActionData shows 0 out of
                                // Values[2].
                                if (_StorageItemData != null && _StorageItemData.ActionData != null && _StorageItemData.ActionData.Count > 0)
                                    sb.AppendFormat("<pos=10%>{0}<pos=40%>{1} charges<pos=60%>(Spell {2}/{3})<br>",
                                                                            string.IsNullOrEmpty(_EquipmentItemData.ActionStackData[i].StringValues[0]) ? "Basic Action" : "<lu>spell|" + _EquipmentItemData.ActionStackData[i].StringValues[0] + "</lu>",
                                                                            _EquipmentItemData.ActionStackData[i].Values[1],
                                                                            _StorageItemData.ActionData[i].ChargesLeft,
                                                                            _EquipmentItemData.ActionStackData[i].Values[2]
                                                                            );
                                else
                                    sb.AppendFormat("<pos=10%>{0}<pos=40%>{1} charges<pos=60%>(Spell {2}/{3})<br>",
                                                                            string.IsNullOrEmpty(_EquipmentItemData.ActionStackData[i].StringValues[0]) ? "Basic Action" : "<lu>spell|" + _EquipmentItemData.ActionStackData[i].StringValues[0] + "</lu>",
                                                                            _EquipmentItemData.ActionStackData[i].Values[1],
                                                                            0,
                                                                            _EquipmentItemData.ActionStackData[i].Values[2]
                                                                            );
                            }
                            else if (_EquipmentItemData.ActionStackData[i].StackID == CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges)
                            {
                                // Magical actions go through GetMagicalDisplay, which expects the
                                // full StringValues layout described there, not just a name.
                                sb.AppendFormat("<pos=10%>{0}<pos=40%>{1} charges<pos=60%>(Magical)<br>",
                                                                            string.IsNullOrEmpty(_EquipmentItemData.ActionStackData[i].StringValues[0]) ? "Basic Action" : GetMagicalDisplay(_EquipmentItemData.ActionStackData[i].StringValues, true),
                                                                            _EquipmentItemData.ActionStackData[i].Values[1]
                                                                            );
                            }
                            else if (_EquipmentItemData.ActionStackData[i].StackID == CS_StackingModule.ENUM_StackType.Action_MagicalSoloCharges)
                            {
                                // Uses the same positional pairing of ActionData with
                                // ActionStackData as the per-item spell case.
                                if (_StorageItemData != null && _StorageItemData.ActionData != null && _StorageItemData.ActionData.Count > 0)
                                    sb.AppendFormat("<pos=10%>{0}<pos=40%>{1} charges<pos=60%>(Magical {2}/{3})<br>",
                                                                            string.IsNullOrEmpty(_EquipmentItemData.ActionStackData[i].StringValues[0]) ? "Basic Action" : GetMagicalDisplay(_EquipmentItemData.ActionStackData[i].StringValues, true),
                                                                            _EquipmentItemData.ActionStackData[i].Values[1],
                                                                            _StorageItemData.ActionData[i].ChargesLeft,
                                                                            _EquipmentItemData.ActionStackData[i].Values[2]
                                                                            );
                                else
                                    sb.AppendFormat("<pos=10%>{0}<pos=40%>{1} charges<pos=60%>(Magical {2}/{3})<br>",
                                                                            string.IsNullOrEmpty(_EquipmentItemData.ActionStackData[i].StringValues[0]) ? "Basic Action" : GetMagicalDisplay(_EquipmentItemData.ActionStackData[i].StringValues, true),
                                                                            _EquipmentItemData.ActionStackData[i].Values[1],
                                                                            0,
                                                                            _EquipmentItemData.ActionStackData[i].Values[2]
                                                                            );
                            }
                            else
                            {
                                // For attack rows, the attack bonus text fills both the dice tag
                                // attribute and the visible ATK label. The damage column comes
                                // from GetAttackDisplayText, with StringValues[1] as dice,
                                // StringValues[2] as damage and the damage modifier text as the
                                // bonus; the out values are discarded here.
                                sb.AppendFormat("<pos=10%>{0}<pos=40%><dice=\"{1}|Attack\">ATK{1}</dice> <pos=60%>{2}<br>",
                                                                            string.IsNullOrEmpty(_EquipmentItemData.ActionStackData[i].StringValues[0]) ? "Basic Action" : _EquipmentItemData.ActionStackData[i].StringValues[0],
                                                                            CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackBonus, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _StorageItemData, _EquipmentItemData, true, out _),
                                                                            GetAttackDisplayText(
                                                                                                    _EquipmentItemData.ActionStackData[i].StringValues[1],
                                                                                                    _EquipmentItemData.ActionStackData[i].StringValues[2],
                                                                                                    CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackDamage, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _StorageItemData, _EquipmentItemData, false, out _),
                                                                                                    true
                                                                                                )
                                                                            );
                            }
                        }

                        sb.Append("<br>");
                    }

                    // AMMUNITION
                    // Now check if the item is a weapon and uses ammunition
                    // Look up the ammo and check if it is a known type of ammo
                    if (_EquipmentItemData.ItemAttr == "A" && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle != null)
                    {
                        if (_EquipmentItemData.Name != _EquipmentItemData.UnknownName && !_StorageItemData.IsKnown)
                            sb.AppendLine("<br><align=center><u>Although you know nothing about this item you see that it might use the following ammunition types</u></align><br>");

                        // Create a list of ammo
                        sb.Append("<b><color=#EDAA2B>AVAILABLE ACCESSIBLE AMMUNITION:</color></b><br>");
                        // Counts the matched storage rows so that an empty result can print the
                        // no-ammunition line.
                        int ammount = 0;
                        var ammoDataString = "";
                        DS_EquipmentJSON.DS_EquipmentItemData ammoData = null;
                        for (int i=0 ; i < _EquipmentItemData.ActionStackData.Count ; i++)
                        {
                            // Only Action_HasAmmo actions with a non-empty StringValues[3] take
                            // part, and that string is compared with each candidate's BaseName.
                            if (!string.IsNullOrEmpty(_EquipmentItemData.ActionStackData[i].StringValues[3]) && _EquipmentItemData.ActionStackData[i].StackID == CS_StackingModule.ENUM_StackType.Action_HasAmmo)
                            {
                                // Find the right ammo type
                                if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Count > 0)
                                {
                                    // Only the active character's first storage container,
                                    // Storage[0], is searched, and only when the character has at
                                    // least one container.
                                    for (int z = 0; z < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[0].StorageItems.Count; z++)
                                    {
                                        ammoData = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[0].StorageItems[z].LookupName);

                                        // Each stored item is resolved back to its catalog entry,
                                        // and items without a catalog entry are skipped.
                                        if (ammoData != null && _EquipmentItemData.ActionStackData[i].StringValues[3] == ammoData.BaseName)
                                        {
                                            // We've found it
                                            ammoDataString = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(ammoData, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[0].StorageItems[z]);

                                            // The ammunition name goes through the same naming and
                                            // colouring as everywhere else, so hidden ammunition
                                            // shows grey under its unknown name, followed by its
                                            // stored Qty.
                                            sb.AppendFormat("<pos=10%>{0} ({1})<br>",
                                                                            CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentTextDisplay(ammoDataString, ammoData, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[0].StorageItems[z]),
                                                                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[0].StorageItems[z].Qty
                                                                            );

                                            ammount++;
                                        }
                                    }
                                }
                            }
                        }

                        // Adds the no-ammunition message and its breaks when nothing matched, and
                        // a plain newline otherwise.
                        if (ammount <= 0)
                            sb.Append("No Ammunition Available<br><br>");
                        else
                            sb.AppendLine();
                    }

                    // Any User Notes
                    if (!string.IsNullOrEmpty(_StorageItemData.Notes))
                        sb.AppendFormat("<b><color=#EDAA2B>USER NOTES: </color>{0}<br><br>", _StorageItemData.Notes);

                    // User notes come from the storage entry, while details come from the catalog
                    // entry.
                    if (!string.IsNullOrEmpty(_EquipmentItemData.Description))
                        sb.AppendFormat("<b><color=#EDAA2B>DETAILS: </color>{0}<br><br>", _EquipmentItemData.Description);

                    // MODIFIERS
                    if (_EquipmentItemData.ItemType == "A" && (CS_StackingModule.StackExists(_EquipmentItemData.ModStackData, CS_StackingModule.ENUM_StackType.Mod_AttackBonus) || CS_StackingModule.StackExists(_EquipmentItemData.ModStackData, CS_StackingModule.ENUM_StackType.Mod_AttackDamage)))
                    {
                        // This section needs ItemType "A", a different field from the ItemAttr
                        // tested for ammunition, plus an attack bonus or damage stack in
                        // ModStackData. Both texts are computed for the active character and this
                        // item.
                        string attackBonus = CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackBonus, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _StorageItemData, _EquipmentItemData, true, out _);
                        string attackDamage = CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackDamage, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _StorageItemData, _EquipmentItemData, false, out _);

                        // The heading is printed only if at least one text is non-empty, so
                        // modifiers that resolve to nothing add no section.
                        if (!string.IsNullOrEmpty(attackBonus) || !string.IsNullOrEmpty(attackDamage))
                        {
                            sb.Append("<b><color=#EDAA2B>AMMUNITION MODIFIERS:</color></b><br>");
                            sb.Append("<u><i><pos=40%>Attack Mod<pos=60%>Damage Mod</i></u><br>");
                            sb.AppendFormat("<pos=40%>{0}<pos=60%>{1}<br>", attackBonus, attackDamage);
                        }
                    }

                    if (CS_StackingModule.StackExists(_EquipmentItemData.ModStackData, CS_StackingModule.ENUM_StackType.Mod_AC))
                    {
                        bool isModifier = false;
                        // Without an active character the AC value is 0, and nothing is printed.
                        // Otherwise GetModifier starts from the character's ArmourClass and
                        // reports through isModifier whether the result adds to AC or replaces it.
                        var ac = (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle == null) ? 0 : CS_EquipmentStacksModule.GetModifier(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass, CS_StackingModule.ENUM_StackType.Mod_AC, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _StorageItemData, _EquipmentItemData, false, out isModifier);
                        if (ac != 0)
                        {
                            // A modifier result goes through GetIntWithPlusMinusPrefix, while a
                            // replacement such as 15 is printed as the bare number.
                            if (isModifier)
                                sb.AppendFormat("<b><color=#EDAA2B>AC MODIFIER:</color> {0}</b><br>", CS_CoreRulesModule.GetIntWithPlusMinusPrefix(ac));
                            else
                                sb.AppendFormat("<b><color=#EDAA2B>AC REPLACEMENT:</color> {0}</b><br>", ac);
                        }
                    }

                    // The six lists from here on share the ability-list pattern: keys are looked
                    // up in the rules reference, names are joined with ", ", and missing entries
                    // print as empty names.
                    if (_EquipmentItemData.AbilityAdvantages.Count > 0)
                    {
                        sb.Append("<color=#EDAA2B>ABILITY ADVANTAGES:</color> ");
                        for (int i = 0; i < _EquipmentItemData.AbilityAdvantages.Count; i++)
                            sb.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_EquipmentItemData.AbilityAdvantages[i])?.Name + (i == _EquipmentItemData.AbilityAdvantages.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }
                    if (_EquipmentItemData.AbilityDisadvantages.Count > 0)
                    {
                        sb.Append("<color=#EDAA2B>ABILITY DISADVANTAGES:</color> ");
                        for (int i = 0; i < _EquipmentItemData.AbilityDisadvantages.Count; i++)
                            sb.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_EquipmentItemData.AbilityDisadvantages[i])?.Name + (i == _EquipmentItemData.AbilityDisadvantages.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }
                    if (_EquipmentItemData.SkillAdvantages.Count > 0)
                    {
                        sb.Append("<color=#EDAA2B>SKILL ADVANTAGES:</color> ");
                        for (int i = 0; i < _EquipmentItemData.SkillAdvantages.Count; i++)
                            sb.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_EquipmentItemData.SkillAdvantages[i])?.Name + (i == _EquipmentItemData.SkillAdvantages.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }
                    if (_EquipmentItemData.SkillDisadvantages.Count > 0)
                    {
                        sb.Append("<color=#EDAA2B>SKILL DISADVANTAGES:</color> ");
                        for (int i = 0; i < _EquipmentItemData.SkillDisadvantages.Count; i++)
                            sb.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_EquipmentItemData.SkillDisadvantages[i])?.Name + (i == _EquipmentItemData.SkillDisadvantages.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }
                    if (_EquipmentItemData.Resistances.Count > 0)
                    {
                        sb.Append("<color=#EDAA2B>RESISTANCES:</color> ");
                        for (int i = 0; i < _EquipmentItemData.Resistances.Count; i++)
                            sb.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_EquipmentItemData.Resistances[i])?.Name + (i == _EquipmentItemData.Resistances.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }
                    if (_EquipmentItemData.Immunities.Count > 0)
                    {
                        sb.Append("<color=#EDAA2B>IMMUNITIES:</color> ");
                        for (int i = 0; i < _EquipmentItemData.Immunities.Count; i++)
                            sb.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_EquipmentItemData.Immunities[i])?.Name + (i == _EquipmentItemData.Immunities.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }
                    if (_EquipmentItemData.Vulnerabilities.Count > 0)
                    {
                        sb.Append("<color=#EDAA2B>VULNERABILITIES:</color> ");
                        for (int i = 0; i < _EquipmentItemData.Vulnerabilities.Count; i++)
                            sb.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_EquipmentItemData.Vulnerabilities[i])?.Name + (i == _EquipmentItemData.Vulnerabilities.Count - 1 ? "" : ", "));

                        sb.Append("<br>");
                    }
                }
                // Closes the size and style opened at the start, for both known and hidden items.
                sb.Append("</style></size>");

                return sb.ToString();
            }
            else
                return string.Format("<size=18>There is a problem with item: <b>{0}</b>.  It cannot be found in your Game Set.</size>", _StorageItemData.LookupName);
        }

        /// <summary>
        /// Wraps the magical text in a pop tag whose attribute is _InputString[0]. The inner text
        /// is exactly what GetMagicalDisplayNoPopup returns.
        /// </summary>
        public string GetMagicalDisplay(string[] _InputString, bool _DisplayTitle)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<pop=\"");
            sb.Append(_InputString[0]);
            sb.Append("\">");
            sb.Append(GetMagicalDisplayNoPopup(_InputString, _DisplayTitle));
            sb.Append("</pop>");

            return sb.ToString();
        }

        public string GetMagicalDisplayNoPopup(string[] _InputString, bool _DisplayTitle)
        {
            // The expected layout is [0] title, [1] dice separated by "|", [2] damage type keys
            // separated by "|", [4] reset trigger key and [5] free text. Index 3 is not read here,
            // and the array needs at least six elements.
            string[] dice = _InputString[1].Split('|');
            string[] dmgTypes = _InputString[2].Split('|');
            StringBuilder sb = new StringBuilder();

            if (_DisplayTitle)
            {
                sb.Append("<style=gmgold>");
                sb.AppendLine(_InputString[0]);
                sb.Append("</style>");
            }
            sb.Append("<size=20>");
            // A reset key that the rules reference does not know shows No Reset Set.
            sb.AppendFormat("<style=gmgold>RESET:</style> {0}<br><br>", (CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupResetTrigger(_InputString[4]) == null) ? "No Reset Set" : CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupResetTrigger(_InputString[4]).Name);
            sb.Append(_InputString[5]);

            // Split always returns at least one element, so the test on the first element decides.
            // An empty dice string gives [""] and skips the ROLLS block.
            if (dice.Length > 0 && !string.IsNullOrEmpty(dice[0]))
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("<style=gmgold>ROLLS</style>");
                for (int i = 0; i < dice.Length; i++)
                {
                    sb.Append("<dice=\"");
                    sb.Append(dice[i]);
                    sb.Append(" ");
                    // Dice and damage types are paired by index, so [2] needs at least as many
                    // entries as [1], and an unknown type prints Unknown Damage. Example:
                    // "1d6|2d4" with "X|Y" gives two dice tags, each carrying its own type.
                    sb.Append((CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(dmgTypes[i]) == null) ? "Unknown Damage" : CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(dmgTypes[i]).Name);
                    sb.Append("\">");
                    sb.Append(dice[i]);
                    sb.AppendLine("</dice>");
                }
            }

            sb.Append("</size>");

            return sb.ToString();
        }

        /// <summary>
        /// Applies a name typed or chosen for a stored item. A null name, or one equal to
        /// LookupName, means reset: a custom name is dropped and matching stacks are merged. Any
        /// other new name first splits the stack, so only one unit carries it. _OnFinish runs on
        /// every path, even when nothing changed.
        /// </summary>
        public void RenameEquipmentItem(List<DS_CharacterSingleJSON.DS_StorageItemData> _StorageItemDataList, DS_CharacterSingleJSON.DS_StorageItemData _StorageItemData, string _NewName, UnityAction _OnFinish)
        {
            // The equipment item needs be renamed
            // The renaming occurs because the current Storage slot occupant is null or is the currently selected equipment
            // eg we have selected a new item for the slot or the blank one
            // The user can type a custom name or they have chosen equipment from the ListBox which would already have had the correct character name from GetEquipmentName()
            if (_NewName == null || _NewName == _StorageItemData.LookupName)
            {
                // If there is a value in Name (e.g the user created it) but doesn't match with the original Name and the SelectedEquipment Item. In these 
                // circumstances the user is resetting the name so return it back to the original
                if (_StorageItemData.Name != _StorageItemData.LookupName)
                {
                    // The name is restored before merging because CombineSameEquipment matches
                    // entries by comparing their Name with LookupName.
                    _StorageItemData.Name = _StorageItemData.LookupName;
                    // Now check and combine all the equal items
                    CombineSameEquipment(_StorageItemDataList, _StorageItemData);
                }
            }
            else
            {
                // If the Equipment Name has changed then check whether we need to separate it from the stack
                if (_StorageItemData.Name != _NewName)
                {
                    // Separate out any stacks
                    SeparateThisEquipment(_StorageItemDataList, _StorageItemData, _NewName);
                    // The name is assigned after the split, so the clone made there keeps the old
                    // name and only this entry is renamed.
                    _StorageItemData.Name = _NewName;
                }
            }
            _OnFinish?.Invoke();
        }

        private void SeparateThisEquipment(List<DS_CharacterSingleJSON.DS_StorageItemData> _StorageItemDataList, DS_CharacterSingleJSON.DS_StorageItemData _StorageItemData, string _NewName)
        {
            // A single unit needs no split.
            if (_StorageItemData.Qty == 1)
                return;

            // The equipment must have been changed from number 1 to a number greater than 1, or the user is attempting to rename this item
            var currentQty = _StorageItemData.Qty;
            // Example: a Qty of 5 leaves this entry with 1 and appends a clone with 4 at the end
            // of the list.
            var newItem = _StorageItemData.Clone();

            _StorageItemData.Qty = 1;
            newItem.Qty = currentQty - 1;

            _StorageItemDataList.Add(newItem);
        }

        /// <summary>
        /// Merges every entry whose Name equals the item's LookupName into one entry. Items
        /// carrying any EquipStackData are left alone, so per-item equipment state is never pooled.
        /// </summary>
        private void CombineSameEquipment(List<DS_CharacterSingleJSON.DS_StorageItemData> _StorageItemDataList, DS_CharacterSingleJSON.DS_StorageItemData _StorageItemData)
        {
            // This is only for regular equipment
            if (_StorageItemData.EquipStackData != null && _StorageItemData.EquipStackData.Count > 0)
                return;

            // The first pass counts the matching entries and sums their Qty.
            var count = 0;
            var totalQty = 0;

            // First get the count and the new stack size
            for (int i = 0; i < _StorageItemDataList.Count; i++)
            {
                if (_StorageItemDataList[i].Name == _StorageItemData.LookupName)
                {
                    totalQty += _StorageItemDataList[i].Qty;
                    count++;
                }
            }

            // Example: matches at indices 0, 3 and 5 with Qty 2, 1 and 4 give a count of 3 and a
            // total of 7. The backward pass removes index 5 and then index 3, and index 0 receives
            // Qty 7.
            if (count > 1)
            {
                // Second modify / delete the stacks
                for (int i = _StorageItemDataList.Count-1; i >= 0; i--)
                {
                    // Walking backwards keeps the lower indices valid after each RemoveAt, and the
                    // lowest-index match is the one that survives.
                    if (_StorageItemDataList[i].Name == _StorageItemData.LookupName)
                    {
                        if (count == 1)
                        {
                            // We've got to the last item so modify the quantity to the newStackSize
                            _StorageItemDataList[i].Qty = totalQty;
                            // Stops once the last remaining match holds the total, since no other
                            // match lies below it.
                            break;
                        }
                        else
                        {
                            _StorageItemDataList.RemoveAt(i);
                            count--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds damage text from parallel "|"-separated dice and damage lists. result pairs each
        /// die with its damage text and joins the pairs with " + ", while result2 holds the dice
        /// alone joined by "|". With links, result goes in the dice tag attribute and result2 is
        /// the visible text. Lists of unequal length return No Match.
        /// </summary>
        public string GetAttackDisplayText(string _Dice, string _Damage, string _Bonus, bool _EnableLinks)
        {
            string[] dice = _Dice.Split('|');
            string[] damage = _Damage.Split('|');
            string[] chopDice;
            int intDice;
            int intBonus;
            int finalDice;
            string result = "";
            string result2 = "";

            // For some reason some of the damage dates don't match, presumably this is an error so error is returned.
            if (dice.Length != damage.Length)
                return "No Match";

            for (int i=0 ; i < dice.Length ; i++)
            {
                // Firstly break the dice info into the dice type and the bonus
                chopDice = dice[i].Split(new char[] { '+', '-' });
                // Only the part after the first sign is parsed, and the value is negated if the
                // dice text contains any '-'. A failed parse leaves 0. Example: "1d8+2" gives 2,
                // "1d6-1" gives -1, and "1d4" gives 0.
                if (chopDice.Length > 1)
                    intDice = int.TryParse(chopDice[1], out intDice) && dice[i].IndexOf('-') >= 0 ? -intDice : intDice;
                else
                    intDice = 0;

                // A separator is added before every entry except the first, keyed on result being
                // non-empty.
                if (!string.IsNullOrEmpty(result))
                {
                    result += " + ";
                    result2 += "|";
                }

                // If it is the first dice it needs to be added to the attack bonus and the sum total displayed
                if (i == 0)
                {
                    // Only the first die takes the external bonus, and an unparsable _Bonus counts
                    // as 0. Example: "1d8+2" with bonus "3" gives 5.
                    int.TryParse(_Bonus, out intBonus);
                    finalDice = intDice + intBonus;
                }
                else
                {
                    finalDice = intDice;
                }

                // Can't have a d0
                if (finalDice == 0)
                {
                    // A zero total drops the modifier entirely. For example, "1d8+2" with bonus
                    // "-2" becomes "1d8" followed directly by the damage text.
                    result += chopDice[0] + damage[i];
                    result2 += chopDice[0];
                }
                else
                {
                    result += chopDice[0] + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(finalDice) + damage[i];
                    result2 += chopDice[0] + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(finalDice);
                }
            }

            if (_EnableLinks)
                return $"<dice=\"{result}\">{result2}</dice>";
            else
                return result;
        }
    }
}
