/*
 * Drives a tabbed Unity editor panel for one equipment record. SetData stores the record, wires
 * the panel's buttons to text, number and multi-select dialogs, and fills each dropdown with a
 * label list and a parallel value list taken from the global rules reference data. PopulateDisplay
 * then copies the record into the controls, or ClearDisplay resets them to defaults. Dropdown
 * fields are loaded with GetIndex(value) and saved by mapping the selected index back to its
 * value. SaveData validates the name, writes every control into the original record (Edit) or into
 * a new record appended to the global equipment list (Add, Duplicate), saves and reloads that
 * list, and reports the saved name through Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using SellaTro.Data;
using static SellaTro.Data.DS_RulesReferencesJSON;
using static SellaTro.Data.DS_EquipmentJSON;

namespace SellaTro
{
    /// <summary>
    /// SourceButton, SourceText, SourceID, EditMode and Finished are used here without being
    /// declared in this class, so they come from BC_CompendiumDataEditor. That base class also
    /// declares the virtual members overridden below.
    /// </summary>
    public class CS_EquipmentEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// The record passed to SetData. PopulateDisplay reads it without a null check.
        /// GetModifierList and GetActionList clone its stack entries, and the edit popups receive
        /// its entries. In Edit mode, SaveData writes the control values back into this same
        /// object.
        /// </summary>
        private DS_EquipmentItemData OriginalData = null;

        /// <summary>
        /// Each tab button only calls SetActiveTab with its matching tab. The listeners are
        /// attached in SetData.
        /// </summary>
        [Header("Tab Buttons")]
        [SerializeField] private Button MainDetailsButton = null;
        [SerializeField] private Button OtherDetailsButton = null;
        [SerializeField] private Button ItemModsButton = null;
        [SerializeField] private Button ActionsButton = null;

        /// <summary>
        /// SetActiveTab shows exactly one of these four tabs, scrolls MainScrollRect back to the
        /// top, and sizes the tabs' parent to match the shown tab.
        /// </summary>
        [Header("Tabs")]
        [SerializeField] private ScrollRect MainScrollRect = null;
        [SerializeField] private GameObject MainDetailsTab = null;
        [SerializeField] private GameObject OtherDetailsTab = null;
        [SerializeField] private GameObject ItemModsTab = null;
        [SerializeField] private GameObject ActionsTab = null;

        /// <summary>
        /// These are prefabs, not live objects. AddEditMod and AddEditAction instantiate a fresh
        /// copy under this object on every open and destroy it in the popup's completion callback.
        /// </summary>
        [Header("Cached Components")]
        [SerializeField] private GameObject EquipmentModifierPopup = null;
        [SerializeField] private GameObject EquipmentActionPopup = null;

        [Header("Main Details")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton BaseNameEditor = null;
        [SerializeField] private CS_EditWithButton UnknownNameEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew ItemTypeEditor = null;
        /// <summary>
        /// The sub-type options depend on the type selection. Each type change rebuilds this list
        /// from the rules reference data and resets it to index 0.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew ItemSubTypeEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew ItemAttrEditor = null;

        [SerializeField] private CS_EditWithButton OrderEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew RemoveWhenZeroEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew RarityEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton GMOnlyNotesEditor = null;
        /// <summary>
        /// Index 0 of this dropdown means no area of effect. Whenever that index is selected,
        /// SetAreaOfEffectType disables and zeroes the seven AOE controls that follow.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew AreaOfEffectTypeDropDown = null;
        [SerializeField] private CS_EditWithButton AOETargetsEditor = null;
        [SerializeField] private CS_EditWithButton AOERangeEditor = null;
        [SerializeField] private CS_EditWithButton AOESizeXEditor = null;

        [SerializeField] private CS_EditWithButton AOESizeYEditor = null;
        [SerializeField] private CS_EditWithButton AOESizeZEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew AOERayTypeDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew AOEEffectTypeDropDown = null;

        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;

        [Header("Other Details")]
        [SerializeField] private CS_EditWithButton CostEditor = null;
        [SerializeField] private CS_EditWithButton PurchaseQtyEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew CoinageDropDown = null;
        [SerializeField] private CS_EditWithButton WeightEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew HoldTypeDropDown = null;
        [SerializeField] private CS_EditWithButton HoldWeightEditor = null;
        [SerializeField] private CS_EditWithButton MinRangeEditor = null;
        [SerializeField] private CS_EditWithButton MaxRangeEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew CanBeEquipedDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew HideFromEquListDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew NeedsAttunementDropDown = null;
        [SerializeField] private CS_EditWithButton GlobalChargesMaxEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew GlobalChargesResetDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew CursedDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew MagicalDropDown = null;
        /// <summary>
        /// Rows store ability Lookup values as their IDs. The picker and the loading join in
        /// PopulateDisplay both key on Lookup.
        /// </summary>
        [SerializeField] private CS_ListScroller AbilitiesScrollList = null;
        [SerializeField] private CS_DropDownWithButtonNew AbilitiesTypeDropDown = null;
        /// <summary>
        /// Unlike the ability and skill lists, property rows use the property Name as their ID, and
        /// the loading join in PopulateDisplay matches on Name to agree.
        /// </summary>
        [SerializeField] private CS_ListScroller PropertiesScrollList = null;
        [SerializeField] private CS_ListScroller AbilityAdvantagesScrollList = null;
        [SerializeField] private CS_ListScroller AbilityDisadvantagesScrollList = null;
        [SerializeField] private CS_ListScroller SkillAdvantagesScrollList = null;
        [SerializeField] private CS_ListScroller SkillDisadvantagesScrollList = null;
        [SerializeField] private CS_ListScroller ResistancesScrollList = null; // - Multi Select
        [SerializeField] private CS_ListScroller ImmunitiesScrollList = null; // - Multi Select
        [SerializeField] private CS_ListScroller VulnerabilitiesScrollList = null; // - Multi Select

        [Header("Item Mods")]
        [SerializeField] private CS_ListScroller ModifiersScrollList = null;
        [SerializeField] private CS_EditWithButton PlugInSlotsEditor = null;
        /// <summary>
        /// Rows store equipment item names. The picker offers only items whose ItemType is exactly
        /// "PI", ordered by Order.
        /// </summary>
        [SerializeField] private CS_ListScroller CompatiblePlugInsScrollList = null;

        [Header("Item Actions")]
        [SerializeField] private CS_ListScroller ActionsScrollList = null;

        /// <summary>
        /// Holds the most recently instantiated modifier popup. Each AddEditMod call overwrites it,
        /// and each completion callback destroys whatever this field refers to when that callback
        /// runs.
        /// </summary>
        private CS_EquipmentModifierEditor EquipmentModifierEditor = null;
        private CS_EquipmentActionEditor EquipmentActionEditor = null;

        /// <summary>
        /// Must run before PopulateDisplay or ClearDisplay. It stores the record and builds every
        /// dropdown's label and value lists, which GetIndex and the ValueByIndex reads depend on.
        /// Option lists reflect the global rules reference data as it is at this call. Listeners
        /// are only added here, never removed, so a second call on the same instance attaches a
        /// second copy of every handler.
        /// </summary>
        public void SetData(DS_EquipmentItemData _TableData)
        {
            // Cache the Initial Data
            OriginalData = _TableData;

            // Set the Listeners for each button
            MainDetailsButton.onClick.AddListener(() =>
            {
                SetActiveTab(MainDetailsTab);
            });
            OtherDetailsButton.onClick.AddListener(() =>
            {
                SetActiveTab(OtherDetailsTab);
            });
            ItemModsButton.onClick.AddListener(() =>
            {
                SetActiveTab(ItemModsTab);
            });
            ActionsButton.onClick.AddListener(() =>
            {
                SetActiveTab(ActionsTab);
            });

            // The source picker can return several entries, but only the first is kept. An empty
            // result leaves the current source untouched, and Close does nothing.
            SourceButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>> CurrentPanel = new ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Close", new UnityAction<List<DS_RulesReferenceSourceLookupData>>((x) => { }));
                CurrentPanel.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Save Source", new UnityAction<List<DS_RulesReferenceSourceLookupData>>((_Source) =>
                {
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        // SourceID is what PopulateDataForSaving writes to the record. SourceText
                        // is only the label shown beside the button.
                        SourceID = _Source[0].Lookup;
                    }
                }));
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(CurrentPanel);
            });

            // Text fields share one pattern. The dialog opens with the current display text, and
            // Cancel is a no-op. The second button's empty UnityAction is a placeholder, while its
            // string callback stores the entered text with one-argument AssignValues.
            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails CurrentPanel = new ModalPanelDetails("Change Equipment Name", NameEditor.GetDisplayText());
                CurrentPanel.Button1Details = new EventButtonDetails("Cancel", new UnityAction(() => { }));
                CurrentPanel.Button2Details = new EventButtonDetails("Update Name", new UnityAction(() => { }), new UnityAction<string>((x) => { NameEditor.AssignValues(x); }));
                CS_DialogModule.DialogController.GetInput(CurrentPanel);
            });
            BaseNameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails CurrentPanel = new ModalPanelDetails("Change Base Name", BaseNameEditor.GetDisplayText());
                CurrentPanel.Button1Details = new EventButtonDetails("Cancel", new UnityAction(() => { }));
                CurrentPanel.Button2Details = new EventButtonDetails("Update Base Name", new UnityAction(() => { }), new UnityAction<string>((x) => { BaseNameEditor.AssignValues(x); }));
                CS_DialogModule.DialogController.GetInput(CurrentPanel);
            });
            // Offers three outcomes: Cancel, choosing an existing equipment item as the base, or
            // copying the main name. Copy Main uses two-argument AssignValues, so both the display
            // text and the stored value come from NameEditor.
            BaseNameEditor.AdditionalButton.onClick.AddListener(() =>
            {
                ModalPanelDetails CurrentPanel = new ModalPanelDetails("", "Select a base item or copy the main name?");
                CurrentPanel.Button1Details = new EventButtonDetails("Cancel", new UnityAction(() => { }));
                CurrentPanel.Button2Details = new EventButtonDetails("Choose Base", new UnityAction(() =>
                {
                    ModalPanelDetails<UnityAction<List<DS_EquipmentItemData>>> ItemPanel = new ModalPanelDetails<UnityAction<List<DS_EquipmentItemData>>>("Equipment Compendium", "Equipment Compendium");
                    ItemPanel.Button1Details = new EventButtonDetails<UnityAction<List<DS_EquipmentItemData>>>("Cancel", new UnityAction<List<DS_EquipmentItemData>>((_) => { }));
                    // Only the first returned item's Name is used. An empty selection changes
                    // nothing.
                    ItemPanel.Button2Details = new EventButtonDetails<UnityAction<List<DS_EquipmentItemData>>>("Use as Base", new UnityAction<List<DS_EquipmentItemData>>((_Item) => { if (_Item.Count > 0) BaseNameEditor.AssignValues(_Item[0].Name); }));
                    // The current base name is passed to the picker, converted to null when it is
                    // empty.
                    CS_DialogGameModule.DialogController.EquipmentMultiSelectDialog(ItemPanel, false, (string.IsNullOrEmpty(BaseNameEditor.GetDBValue()) ? null : BaseNameEditor.GetDBValue()));
                }));
                CurrentPanel.Button3Details = new EventButtonDetails("Copy Main", new UnityAction(() => { BaseNameEditor.AssignValues(NameEditor.GetDisplayText(), NameEditor.GetDBValue()); }));
                CS_DialogModule.DialogController.AskQuestion(CurrentPanel);
            });
            UnknownNameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails CurrentPanel = new ModalPanelDetails("Change Unknown Name", UnknownNameEditor.GetDisplayText());
                CurrentPanel.Button1Details = new EventButtonDetails("Cancel", new UnityAction(() => { }));
                CurrentPanel.Button2Details = new EventButtonDetails("Update Unknown Name", new UnityAction(() => { }), new UnityAction<string>((x) => { UnknownNameEditor.AssignValues(x); }));
                CS_DialogModule.DialogController.GetInput(CurrentPanel);
            });
            // Copies the main name immediately, with no dialog. Leaving this field empty gives a
            // similar saved result, because PopulateDataForSaving substitutes the main name for an
            // empty unknown name.
            UnknownNameEditor.AdditionalButton.onClick.AddListener(() =>
            {
                UnknownNameEditor.AssignValues(NameEditor.GetDisplayText(), NameEditor.GetDBValue());
            });

            // Labels and values come from two separate queries with the same ordering (Order, then
            // Name), so entry i of each list describes the same item type. Index 0 pairs "No Item
            // Type" with an empty value. Example: type X with Order 2 and type Y with Order 1 give
            // labels [No Item Type, Y, X] and values ["", Y.Lookup, X.Lookup]. Changing one
            // query's sort without the other would save the wrong lookup.
            ItemTypeEditor.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemTypes.OrderBy(_ItemTypes => _ItemTypes.Order).ThenBy(_ItemTypes => _ItemTypes.Name).Select(_ItemTypes => _ItemTypes.Name).Prepend("No Item Type")).ToList(), null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemTypes.OrderBy(_ItemTypes => _ItemTypes.Order).ThenBy(_ItemTypes => _ItemTypes.Name).Select(_ItemTypes => _ItemTypes.Lookup).Prepend("")).ToList());

            // Index 0 (no type) empties the sub-type options. Any other index lists only sub-types
            // whose ParentItem equals the selected type's lookup, again built from parallel label
            // and value queries with an empty value at index 0. The sub-type then resets to index
            // 0, so an earlier sub-type choice is dropped on every type change.
            ItemTypeEditor.DropDownField.onValueChanged.AddListener((_Index) =>
            {
                if (_Index > 0)
                    ItemSubTypeEditor.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemSubTypes.Where(_ItemSubTypes => _ItemSubTypes.ParentItem == ItemTypeEditor.GetStringValueByIndex(ItemTypeEditor.DropDownField.value)).OrderBy(_ItemSubTypes => _ItemSubTypes.Order).ThenBy(_ItemSubTypes => _ItemSubTypes.Name).Select(_ItemSubTypes => _ItemSubTypes.Name).Prepend("No Item Type")).ToList(), null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemSubTypes.Where(_ItemSubTypes => _ItemSubTypes.ParentItem == ItemTypeEditor.GetStringValueByIndex(ItemTypeEditor.DropDownField.value)).OrderBy(_ItemSubTypes => _ItemSubTypes.Order).ThenBy(_ItemSubTypes => _ItemSubTypes.Name).Select(_ItemSubTypes => _ItemSubTypes.Lookup).Prepend("")).ToList());
                else
                    ItemSubTypeEditor.DropDownField.ClearOptions();
                ItemSubTypeEditor.DropDownField.value = 0;
            });

            // A placeholder used until a type is chosen: a single entry whose value is empty.
            ItemSubTypeEditor.SetUpDropdown((new List<string>() { "No Item Sub-Type Selected" }), null, new List<string>() { "" });
            // Attributes are sorted by Name only, with an empty value at index 0 for no attribute.
            ItemAttrEditor.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemAttribs.OrderBy(_ItemAttribs => _ItemAttribs.Name).Select(_ItemAttribs => _ItemAttribs.Name).Prepend("No Item Attribute")).ToList(), null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemAttribs.OrderBy(_ItemAttribs => _ItemAttribs.Name).Select(_ItemAttribs => _ItemAttribs.Lookup).Prepend("")).ToList());

            OrderEditor.InputFieldButton.onClick.AddListener(() =>
            {
                // The prompt keeps a literal {0}, like the other GetQuickIntAdv prompts.
                // GetQuickIntAdv takes the current value before the minimum and maximum, whereas
                // GetQuickInt takes it last, so keep the argument order in mind when switching
                // between them.
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "Select the order for this item?  Set to {0}.");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { OrderEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickIntAdv(CurrentPanel, OrderEditor.GetDBValueInt(), 0, int.MaxValue);
            });
            // Integer-keyed dropdowns pass their values as the fourth argument and are read with
            // GetIntValueByIndex; string-keyed ones pass the third. Here the values run opposite
            // to the labels: index 0 maps to 1 and index 1 maps to 0. Saving treats value 1 as
            // RemoveWhenQtyNone true, so the first option means true, and a cleared editor saves
            // true.
            RemoveWhenZeroEditor.SetUpDropdown(new List<string>() { "Remove Item When Zero Quantity", "Display NONE When zero" }, null, null, new List<int>() { 1, 0 });
            // Rarities are ordered by Order, then Name, with an empty value at index 0, in two
            // parallel queries like the item type list.
            RarityEditor.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RarityData.OrderBy(_Rarity => _Rarity.Order).ThenBy(_Rarity => _Rarity.Name).Select(_Rarity => _Rarity.Name).Prepend("No Rarity Selected")).ToList(), null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RarityData.OrderBy(_Rarity => _Rarity.Order).ThenBy(_Rarity => _Rarity.Name).Select(_Rarity => _Rarity.Lookup).Prepend("")).ToList());
            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails CurrentPanel = new ModalPanelDetails("Change Equipment Description", DescriptionEditor.GetDisplayText());
                CurrentPanel.Button1Details = new EventButtonDetails("Cancel", new UnityAction(() => { }));
                CurrentPanel.Button2Details = new EventButtonDetails("Update Description", new UnityAction(() => { }), new UnityAction<string>((x) => { DescriptionEditor.AssignValues(x); }));
                // Description and GM notes open the input dialog in multi-line mode, unlike the
                // single-line name dialogs.
                CS_DialogModule.DialogController.GetInput(CurrentPanel, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });
            GMOnlyNotesEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails CurrentPanel = new ModalPanelDetails("Change GM Only Notes", GMOnlyNotesEditor.GetDisplayText());
                CurrentPanel.Button1Details = new EventButtonDetails("Cancel", new UnityAction(() => { }));
                CurrentPanel.Button2Details = new EventButtonDetails("Update GM Notes", new UnityAction(() => { }), new UnityAction<string>((x) => { GMOnlyNotesEditor.AssignValues(x); }));
                CS_DialogModule.DialogController.GetInput(CurrentPanel, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });
            // Area-of-effect entries keep their source order and use integer IDs. Value 0 is
            // paired with the added "No Area of Effect" label at index 0.
            AreaOfEffectTypeDropDown.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOETypes.Select(_AOETypes => _AOETypes.Detail).Prepend("No Area of Effect")).ToList(), null, null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOETypes.Select(_AOETypes => _AOETypes.ID).Prepend(0)).ToList());
            // The handler receives the dropdown index, not the AOE ID. SetAreaOfEffectType tests
            // that index, which works because index 0 is always the added no-effect entry.
            AreaOfEffectTypeDropDown.DropDownField.onValueChanged.AddListener((_Index) =>
            {
                SetAreaOfEffectType(_Index);
            });
            AOETargetsEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "How many targets can this enhancement have?");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { AOETargetsEditor.AssignValues(_ValueToAssign.ToString()); }));
                // Targets are limited to 0 through 500, and the dialog starts at the current
                // value.
                CS_DialogModule.DialogController.GetQuickInt(CurrentPanel, 0, 500, AOETargetsEditor.GetDBValueInt());
            });
            // The label is built once, from the shared attribute list as it is during SetData. A
            // later change to that entry is not shown until SetData runs again.
            AOERangeEditor.SetTitleText($"Range ({CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]}):");
            AOERangeEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "What is the range of this enhancement?");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { AOERangeEditor.AssignValues(_ValueToAssign.ToString()); }));
                // Range accepts any non-negative int, up to int.MaxValue.
                CS_DialogModule.DialogController.GetQuickInt(CurrentPanel, 0, int.MaxValue, AOERangeEditor.GetDBValueInt());
            });
            AOESizeXEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "What is the width (X) of this enhancement?");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { AOESizeXEditor.AssignValues(_ValueToAssign.ToString()); }));
                // Each of the three size axes accepts 0 through 500 and starts at its current
                // value.
                CS_DialogModule.DialogController.GetQuickInt(CurrentPanel, 0, 500, AOESizeXEditor.GetDBValueInt());
            });
            AOESizeYEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "What is the length (Y) of this enhancement?");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { AOESizeYEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickInt(CurrentPanel, 0, 500, AOESizeYEditor.GetDBValueInt());
            });
            AOESizeZEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "What is the height (Z) of this enhancement?");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { AOESizeZEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickInt(CurrentPanel, 0, 500, AOESizeZEditor.GetDBValueInt());
            });
            // Ray and effect dropdowns follow the AOE type pattern: source order, with ID 0 at
            // index 0. SetAreaOfEffectType and ClearDisplay both return them to index 0.
            AOERayTypeDropDown.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOERays.Select(_AOERays => _AOERays.Detail).Prepend("No Ray")).ToList(), null, null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOERays.Select(_AOERays => _AOERays.ID).Prepend(0).ToList()));
            AOEEffectTypeDropDown.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOEEffects.Select(_AOEEffects => _AOEEffects.Detail).Prepend("No Effect")).ToList(), null, null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOEEffects.Select(_AOEEffects => _AOEEffects.ID).Prepend(0).ToList()));

            CostEditor.InputFieldButton.onClick.AddListener(() =>
            {
                // Cost accepts 0 up to int.MaxValue. It is saved as Cost.Cost alongside the
                // purchase quantity and coinage.
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "How much will this item cost?  New Cost: {0}");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { CostEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickIntAdv(CurrentPanel, CostEditor.GetDBValueInt(), 0, int.MaxValue);
            });
            PurchaseQtyEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "How many do you get for this price?  New Purchase Qty: {0}");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { PurchaseQtyEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickIntAdv(CurrentPanel, PurchaseQtyEditor.GetDBValueInt(), 0, int.MaxValue);
            });
            // No empty entry is prepended here, so index 0 is the first currency in the exchange
            // table, and a cleared editor saves that currency. The stored value is Abbr, which
            // GetIndex matches on when loading.
            CoinageDropDown.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CurrencyExchangeTable.Select(_CoinageTypes => _CoinageTypes.Name)).ToList(), null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CurrencyExchangeTable.Select(_CoinageTypes => _CoinageTypes.Abbr)).ToList());
            WeightEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<float>> CurrentPanel = new ModalPanelDetails<UnityAction<float>>("", "What is the item weight?");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<float>>("OK", new UnityAction<float>((_ValueToAssign) => { WeightEditor.AssignValues(_ValueToAssign.ToString()); }));
                // The float dialog receives the current weight as its last argument. The value is
                // stored on the record as Weight_Int through GetDBValueFloat.
                CS_DialogModule.DialogController.GetQuickFloat(CurrentPanel, 0f, float.MaxValue, 0f, 999, WeightEditor.GetDBValueFloat());
            });
            // Values are the ENUM_LoadWeightType members cast to int, and saving casts the
            // selected value back to the enum. Labels can be reordered as long as each keeps its
            // own member.
            HoldTypeDropDown.SetUpDropdown(new List<string>() { "No Storage Capacity", "Real Life (Eg. Rucksack)", "Added Weight No Effect (Eg. Bag of Holding)", "Not Player Carried (Eg. Wagon)" }, null, null, new List<int>() { (int)CS_GlobalCollections.ENUM_LoadWeightType.None, (int)CS_GlobalCollections.ENUM_LoadWeightType.RealLife, (int)CS_GlobalCollections.ENUM_LoadWeightType.AddedWeightNoEffect, (int)CS_GlobalCollections.ENUM_LoadWeightType.NotPlayerCarried });
            HoldWeightEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<float>> CurrentPanel = new ModalPanelDetails<UnityAction<float>>("", "How much can this storage hold in weight?");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<float>>("OK", new UnityAction<float>((_ValueToAssign) => { HoldWeightEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickFloat(CurrentPanel, 0f, float.MaxValue, 0f, 999, HoldWeightEditor.GetDBValueFloat());
            });

            MinRangeEditor.InputFieldButton.onClick.AddListener(() =>
            {
                // The doubled braces survive interpolation as a literal {0}, so this prompt
                // matches the plain-string prompts. The label text is read from the shared
                // attribute list each time the button is clicked.
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", $"What is the {CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[26]}?  New Value: {{0}}");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { MinRangeEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickIntAdv(CurrentPanel, MinRangeEditor.GetDBValueInt(), 0, int.MaxValue);
            });
            MaxRangeEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", $"What is the {CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[27]}?  New Value: {{0}}");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { MaxRangeEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickIntAdv(CurrentPanel, MaxRangeEditor.GetDBValueInt(), 0, int.MaxValue);
            });
            // These yes/no dropdowns share one rule. Value 1 saves as true, and a true field loads
            // through GetIndex(1), which here is index 1.
            CanBeEquipedDropDown.SetUpDropdown(new List<string>() { "Can't Be Equipped", "Can Be Equipped" }, null, null, new List<int>() { 0, 1 });
            NeedsAttunementDropDown.SetUpDropdown(new List<string>() { "Doesn't Require Attunement", "Requires Attunement" }, null, null, new List<int>() { 0, 1 });
            HideFromEquListDropDown.SetUpDropdown(new List<string>() { "Show On Equipment List", "Hide From Equipment List" }, null, null, new List<int>() { 0, 1 });
            GlobalChargesMaxEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "What is the special maximum quantity for this item?  New Special Max Qty: {0}");
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { GlobalChargesMaxEditor.AssignValues(_ValueToAssign.ToString()); }));
                // The special maximum accepts 0 through 5000.
                CS_DialogModule.DialogController.GetQuickIntAdv(CurrentPanel, GlobalChargesMaxEditor.GetDBValueInt(), 0, 5000);
            });
            // Index 0 pairs "No Special Reset Trigger" with an empty lookup. Triggers keep their
            // source order.
            GlobalChargesResetDropDown.SetUpDropdown((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ResetTriggers.Select(_ResetTriggers => _ResetTriggers.Name)).Prepend("No Special Reset Trigger").ToList(), null, (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ResetTriggers.Select(_ResetTriggers => _ResetTriggers.Lookup)).Prepend("").ToList());
            CursedDropDown.SetUpDropdown(new List<string>() { "Normal Item", "Cursed Item" }, null, null, new List<int>() { 0, 1 });
            MagicalDropDown.SetUpDropdown(new List<string>() { "Normal Item", "Causes Magical Damage" }, null, null, new List<int>() { 0, 1 });

            // Multi-select lists share one flow. The full choice list is built from rules
            // reference data and handed to the dialog together with the IDs already shown. On
            // confirmation the list is cleared and refilled with exactly the returned selection,
            // so the result replaces the list rather than merging with it, and an empty result
            // empties the list.
            AbilitiesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = AbilitiesScrollList.GetIDs();
                // Abilities use Lookup as the row ID, and that is the string saved into the
                // record's Ability list.
                List<GenericMultiSelect> ListOfAbilities = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Select(_AbilityList => new GenericMultiSelect()
                {
                    ID = _AbilityList.Lookup,
                    Title = _AbilityList.Name,
                    Description = _AbilityList.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Ability for Action Selection", $"Abilities");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Abilities", new UnityAction<List<GenericMultiSelect>>((_Abilities) =>
                {
                    AbilitiesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Abilities)
                    {
                        AbilitiesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfAbilities, false, null, CollectedIDList, true);
            });

            // Values are ENUM_AbilityType members cast to int, and they are saved as the int in
            // AbilityType.
            AbilitiesTypeDropDown.SetUpDropdown(new List<string>() { "Highest Value", "Lowest Value", "Additive", "Subtractive" }, null, null, new List<int>() { (int)CS_GlobalCollections.ENUM_AbilityType.Highest, (int)CS_GlobalCollections.ENUM_AbilityType.Lowest, (int)CS_GlobalCollections.ENUM_AbilityType.Add, (int)CS_GlobalCollections.ENUM_AbilityType.Remove });

            PropertiesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = PropertiesScrollList.GetIDs();
                // Properties use Name as the ID, so the record stores property names rather than
                // lookups.
                List<GenericMultiSelect> ListOfProperties = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EquipmentPropertiesData.Select(_PropertyList => new GenericMultiSelect()
                {
                    ID = _PropertyList.Name,
                    Title = _PropertyList.Name,
                    Description = _PropertyList.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Property Selection", $"Properties");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Properties", new UnityAction<List<GenericMultiSelect>>((_Properties) =>
                {
                    PropertiesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Properties)
                    {
                        PropertiesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfProperties, false, null, CollectedIDList, true);
            });

            // Uses the same ability source and flow as the abilities list. Advantages and
            // disadvantages are kept in separate lists and never share rows.
            AbilityAdvantagesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = AbilityAdvantagesScrollList.GetIDs();
                List<GenericMultiSelect> ListOfAbilities = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Select(_AbilityList => new GenericMultiSelect()
                {
                    ID = _AbilityList.Lookup,
                    Title = _AbilityList.Name,
                    Description = _AbilityList.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Ability Advantage Selection", $"Abilities");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Abilities", new UnityAction<List<GenericMultiSelect>>((_Abilities) =>
                {
                    AbilityAdvantagesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Abilities)
                    {
                        AbilityAdvantagesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfAbilities, false, null, CollectedIDList, true);
            });

            AbilityDisadvantagesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = AbilityDisadvantagesScrollList.GetIDs();
                List<GenericMultiSelect> ListOfAbilities = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Select(_AbilityList => new GenericMultiSelect()
                {
                    ID = _AbilityList.Lookup,
                    Title = _AbilityList.Name,
                    Description = _AbilityList.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Ability Disadvantage Selection", $"Abilities");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Abilities", new UnityAction<List<GenericMultiSelect>>((_Abilities) =>
                {
                    AbilityDisadvantagesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Abilities)
                    {
                        AbilityDisadvantagesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfAbilities, false, null, CollectedIDList, true);
            });

            // Skills use Lookup as the ID, which matches the Lookup join PopulateDisplay uses when
            // loading.
            SkillAdvantagesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = SkillAdvantagesScrollList.GetIDs();
                List<GenericMultiSelect> ListOfSkills = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Select(_SkillList => new GenericMultiSelect()
                {
                    ID = _SkillList.Lookup,
                    Title = _SkillList.Name,
                    Description = _SkillList.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Skill Advantage Selection", $"Skills");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Skills", new UnityAction<List<GenericMultiSelect>>((_Skills) =>
                {
                    SkillAdvantagesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Skills)
                    {
                        SkillAdvantagesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfSkills, false, null, CollectedIDList, true);
            });

            SkillDisadvantagesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = SkillDisadvantagesScrollList.GetIDs();
                List<GenericMultiSelect> ListOfSkills = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Select(_SkillList => new GenericMultiSelect()
                {
                    ID = _SkillList.Lookup,
                    Title = _SkillList.Name,
                    Description = _SkillList.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Skill Disadvantage Selection", $"Skills");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Skills", new UnityAction<List<GenericMultiSelect>>((_Skills) =>
                {
                    SkillDisadvantagesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Skills)
                    {
                        SkillDisadvantagesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfSkills, false, null, CollectedIDList, true);
            });

            // Resistances, immunities and vulnerabilities all draw on DamageTypes and store Lookup
            // values. Each list is edited independently, so one damage type can appear in several
            // of them.
            ResistancesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = ResistancesScrollList.GetIDs();
                List<GenericMultiSelect> ListOfDamageTypes = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes.Select(_DamageTypes => new GenericMultiSelect()
                {
                    ID = _DamageTypes.Lookup,
                    Title = _DamageTypes.Name,
                    Description = _DamageTypes.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Damage Resistance Selection", $"Damage Types");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Damage Types", new UnityAction<List<GenericMultiSelect>>((_Skills) =>
                {
                    ResistancesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Skills)
                    {
                        ResistancesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfDamageTypes, false, null, CollectedIDList, true);
            });

            ImmunitiesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = ImmunitiesScrollList.GetIDs();
                List<GenericMultiSelect> ListOfDamageTypes = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes.Select(_DamageTypes => new GenericMultiSelect()
                {
                    ID = _DamageTypes.Lookup,
                    Title = _DamageTypes.Name,
                    Description = _DamageTypes.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Damage Immunity Selection", $"Damage Types");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Damage Types", new UnityAction<List<GenericMultiSelect>>((_Skills) =>
                {
                    ImmunitiesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Skills)
                    {
                        ImmunitiesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfDamageTypes, false, null, CollectedIDList, true);
            });

            VulnerabilitiesScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = VulnerabilitiesScrollList.GetIDs();
                List<GenericMultiSelect> ListOfDamageTypes = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes.Select(_DamageTypes => new GenericMultiSelect()
                {
                    ID = _DamageTypes.Lookup,
                    Title = _DamageTypes.Name,
                    Description = _DamageTypes.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Damage Vulnerability Selection", $"Damage Types");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Damage Types", new UnityAction<List<GenericMultiSelect>>((_Skills) =>
                {
                    VulnerabilitiesScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _Skills)
                    {
                        VulnerabilitiesScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfDamageTypes, false, null, CollectedIDList, true);
            });

            // Passing null selects the add path in AddEditMod.
            ModifiersScrollList.AddButton.onClick.AddListener(() => AddEditMod(null));

            PlugInSlotsEditor.InputFieldButton.onClick.AddListener(() =>
            {
                // The current slot count is concatenated into the prompt at click time, instead of
                // using a {0} placeholder. The dialog accepts 0 through 50.
                ModalPanelDetails<UnityAction<int>> CurrentPanel = new ModalPanelDetails<UnityAction<int>>("", "How many plug-ins can this item have?  Number of Plug-ins: " + PlugInSlotsEditor.GetDBValue());
                CurrentPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", new UnityAction<int>((_ValueToAssign) => { PlugInSlotsEditor.AssignValues(_ValueToAssign.ToString()); }));
                CS_DialogModule.DialogController.GetQuickInt(CurrentPanel, 0, 50, PlugInSlotsEditor.GetDBValueInt());
            });
            CompatiblePlugInsScrollList.AddButton.onClick.AddListener(() =>
            {
                List<string> CollectedIDList = CompatiblePlugInsScrollList.GetIDs();
                // Only equipment whose ItemType is exactly "PI" is offered, ordered by Order. The
                // saved ID is the item's Name.
                List<GenericMultiSelect> ListOfPluginType = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Where(_Plugins => _Plugins.ItemType == "PI").OrderBy(_Plugins => _Plugins.Order).Select(_Plugins => new GenericMultiSelect()
                {
                    ID = _Plugins.Name,
                    Title = _Plugins.Name,
                    Description = _Plugins.Description
                }).ToList();
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ListPanel = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Available Plug-in Selection", $"Plug-in Types");
                ListPanel.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", new UnityAction<List<GenericMultiSelect>>((_) => { }));
                ListPanel.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Plug-ins", new UnityAction<List<GenericMultiSelect>>((_ReturnList) =>
                {
                    CompatiblePlugInsScrollList.Clear();
                    foreach (GenericMultiSelect _Select in _ReturnList)
                    {
                        CompatiblePlugInsScrollList.AddItem(_Select);
                    }
                }));
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(ListPanel, ListOfPluginType, false, null, CollectedIDList, true);
            });

            // Passing null selects the add path in AddEditAction.
            ActionsScrollList.AddButton.onClick.AddListener(() => AddEditAction(null));
        }

        /// <summary>
        /// Copies OriginalData into every control, rebuilds the list views, applies the AOE enable
        /// state and opens the main tab. Dropdowns are set by index through GetIndex on the stored
        /// value, so the option lists built in SetData must already exist.
        /// </summary>
        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;
            // A duplicate gets " (Copy)" appended, so "Longsword" becomes "Longsword (Copy)".
            // Without the suffix, an unchanged duplicate would fail ValidateData, which rejects
            // any existing name in Add and Duplicate modes.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                NameEditor.AssignValues($"{OriginalData.Name} (Copy)");
            else
                NameEditor.AssignValues(OriginalData.Name);
            BaseNameEditor.AssignValues(OriginalData.BaseName);
            UnknownNameEditor.AssignValues(OriginalData.UnknownName);
            // Type must be assigned before sub-type. A type change runs the listener that rebuilds
            // the sub-type options and resets them to index 0, so the sub-type index is looked up
            // in the new list only afterwards.
            ItemTypeEditor.DropDownField.value = ItemTypeEditor.GetIndex(OriginalData.ItemType);
            ItemSubTypeEditor.DropDownField.value = ItemSubTypeEditor.GetIndex(OriginalData.ItemSubType);
            ItemAttrEditor.DropDownField.value = ItemAttrEditor.GetIndex(OriginalData.ItemAttr);
            OrderEditor.AssignValues(OriginalData.Order.ToString());
            // Booleans pass through the dropdown's int values. True becomes 1, which this dropdown
            // lists at index 0, and false becomes 0, at index 1.
            RemoveWhenZeroEditor.DropDownField.value = RemoveWhenZeroEditor.GetIndex(OriginalData.RemoveWhenQtyNone == true ? 1 : 0);
            RarityEditor.DropDownField.value = RarityEditor.GetIndex(OriginalData.Rarity);
            DescriptionEditor.AssignValues(OriginalData.Description);
            GMOnlyNotesEditor.AssignValues(OriginalData.GMOnly);
            // The AOE type is set before the AOE fields, because a no-effect selection makes
            // SetAreaOfEffectType zero them. The direct SetAreaOfEffectType call at the end also
            // applies the enable state when assigning the value raised no change. With type 0,
            // stored AOE values are replaced by 0.
            AreaOfEffectTypeDropDown.DropDownField.value = AreaOfEffectTypeDropDown.GetIndex(OriginalData.AOE.Type);
            AOETargetsEditor.AssignValues(OriginalData.AOE.Targets.ToString());
            AOERangeEditor.AssignValues(OriginalData.AOE.Range.ToString());
            // Each size axis is shown as text and read back as an int when saving.
            AOESizeXEditor.AssignValues(OriginalData.AOE.Size.x.ToString());
            AOESizeYEditor.AssignValues(OriginalData.AOE.Size.y.ToString());
            AOESizeZEditor.AssignValues(OriginalData.AOE.Size.z.ToString());
            AOERayTypeDropDown.DropDownField.value = AOERayTypeDropDown.GetIndex(OriginalData.AOE.Ray);
            AOEEffectTypeDropDown.DropDownField.value = AOEEffectTypeDropDown.GetIndex(OriginalData.AOE.Effect);
            CostEditor.AssignValues(OriginalData.Cost.Cost.ToString());
            PurchaseQtyEditor.AssignValues(OriginalData.Cost.Per.ToString());
            CoinageDropDown.DropDownField.value = CoinageDropDown.GetIndex(OriginalData.Cost.Abbr);
            WeightEditor.AssignValues(OriginalData.Weight_Int.ToString());
            // The enum is cast to int to find its index among the HoldType values.
            HoldTypeDropDown.DropDownField.value = HoldTypeDropDown.GetIndex((int)OriginalData.HoldType);
            HoldWeightEditor.AssignValues(OriginalData.Hold_Int.ToString());
            MinRangeEditor.AssignValues(OriginalData.MinRange.ToString());
            MaxRangeEditor.AssignValues(OriginalData.MaxRange.ToString());
            CanBeEquipedDropDown.DropDownField.value = CanBeEquipedDropDown.GetIndex(OriginalData.CanBeEquiped == true ? 1 : 0);
            NeedsAttunementDropDown.DropDownField.value = NeedsAttunementDropDown.GetIndex(OriginalData.NeedsAttunement == true ? 1 : 0);
            HideFromEquListDropDown.DropDownField.value = HideFromEquListDropDown.GetIndex(OriginalData.HideFromEquList == true ? 1 : 0);
            GlobalChargesMaxEditor.AssignValues(OriginalData.GlobalChargesMax.ToString());
            GlobalChargesResetDropDown.DropDownField.value = GlobalChargesResetDropDown.GetIndex(OriginalData.GlobalChargesReset);
            CursedDropDown.DropDownField.value = CursedDropDown.GetIndex(OriginalData.Cursed == true ? 1 : 0);
            MagicalDropDown.DropDownField.value = MagicalDropDown.GetIndex(OriginalData.Magical == true ? 1 : 0);
            // Stored ability strings are joined against AbilityStatData to recover names and
            // descriptions. Rows appear in stored order and keep the stored string as their ID.
            AbilitiesScrollList.GenerateListView(OriginalData.Ability.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData, _AbilityList => _AbilityList, _AbilityLookup => _AbilityLookup.Lookup, (_AbilityList, _AbilityLookup) => new GenericMultiSelect() { ID = _AbilityList, Title = _AbilityLookup.Name, Description = _AbilityLookup.Description }).ToList());
            AbilitiesTypeDropDown.DropDownField.value = AbilitiesTypeDropDown.GetIndex(OriginalData.AbilityType);
            // Properties are joined on Name, matching the picker, which stores Name as the ID.
            PropertiesScrollList.GenerateListView(OriginalData.Properties.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EquipmentPropertiesData, _PropertyList => _PropertyList, _PropertyLookup => _PropertyLookup.Name, (_PropertyList, _PropertyLookup) => new GenericMultiSelect() { ID = _PropertyList, Title = _PropertyLookup.Name, Description = _PropertyLookup.Description }).ToList());
            // Loaded advantage strings are matched against Lookup, the same key the picker stores
            // as the ID. Join drops any stored string with no matching entry. A string that matches
            // more than one entry shows up once per match.
            AbilityAdvantagesScrollList.GenerateListView(OriginalData.AbilityAdvantages.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData, _AbilityAdvantagesList => _AbilityAdvantagesList, _AbilityAdvantagesLookup => _AbilityAdvantagesLookup.Lookup, (_AbilityAdvantagesList, _AbilityAdvantagesLookup) => new GenericMultiSelect() { ID = _AbilityAdvantagesList, Title = _AbilityAdvantagesLookup.Name, Description = _AbilityAdvantagesLookup.Description }).ToList());
            AbilityDisadvantagesScrollList.GenerateListView(OriginalData.AbilityDisadvantages.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData, _AbilityDisadvantagesList => _AbilityDisadvantagesList, _AbilityDisadvantagesLookup => _AbilityDisadvantagesLookup.Lookup, (_AbilityDisadvantagesList, _AbilityDisadvantagesLookup) => new GenericMultiSelect() { ID = _AbilityDisadvantagesList, Title = _AbilityDisadvantagesLookup.Name, Description = _AbilityDisadvantagesLookup.Description }).ToList());
            SkillAdvantagesScrollList.GenerateListView(OriginalData.SkillAdvantages.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData, _SkillAdvantagesList => _SkillAdvantagesList, _SkillAdvantagesLookup => _SkillAdvantagesLookup.Lookup, (_SkillAdvantagesList, _SkillAdvantagesLookup) => new GenericMultiSelect() { ID = _SkillAdvantagesList, Title = _SkillAdvantagesLookup.Name, Description = _SkillAdvantagesLookup.Description }).ToList());
            SkillDisadvantagesScrollList.GenerateListView(OriginalData.SkillDisadvantages.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData, _SkillDisadvantagesList => _SkillDisadvantagesList, _SkillDisadvantagesLookup => _SkillDisadvantagesLookup.Lookup, (_SkillDisadvantagesList, _SkillDisadvantagesLookup) => new GenericMultiSelect() { ID = _SkillDisadvantagesList, Title = _SkillDisadvantagesLookup.Name, Description = _SkillDisadvantagesLookup.Description }).ToList());
            ResistancesScrollList.GenerateListView(OriginalData.Resistances.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes, _ResistancesList => _ResistancesList, _ResistancesLookup => _ResistancesLookup.Lookup, (_ResistancesList, _ResistancesLookup) => new GenericMultiSelect() { ID = _ResistancesList, Title = _ResistancesLookup.Name, Description = _ResistancesLookup.Description }).ToList());
            ImmunitiesScrollList.GenerateListView(OriginalData.Immunities.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes, _ImmunitiesList => _ImmunitiesList, _ImmunitiesLookup => _ImmunitiesLookup.Lookup, (_ImmunitiesList, _ImmunitiesLookup) => new GenericMultiSelect() { ID = _ImmunitiesList, Title = _ImmunitiesLookup.Name, Description = _ImmunitiesLookup.Description }).ToList());
            VulnerabilitiesScrollList.GenerateListView(OriginalData.Vulnerabilities.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes, _VulnerabilitiesList => _VulnerabilitiesList, _VulnerabilitiesLookup => _VulnerabilitiesLookup.Lookup, (_VulnerabilitiesList, _VulnerabilitiesLookup) => new GenericMultiSelect() { ID = _VulnerabilitiesList, Title = _VulnerabilitiesLookup.Name, Description = _VulnerabilitiesLookup.Description }).ToList());
            // Rows come from GetModifierList. Clicking a row passes that row's item data to
            // AddEditMod, which opens the edit path.
            ModifiersScrollList.GenerateListView(GetModifierList(), new UnityAction<string, CS_ListScrollerItem>((x, y) => AddEditMod(y.ItemData)));
            PlugInSlotsEditor.AssignValues(OriginalData.PluginSlots.ToString());
            // Allowed plug-ins are joined against all equipment by Name, without the "PI" type
            // filter the picker applies. Any stored name that matches an equipment item is shown.
            CompatiblePlugInsScrollList.GenerateListView(OriginalData.AllowedPluginTypes.Join(CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData, _Plugins => _Plugins, _EquipmentLookup => _EquipmentLookup.Name, (_Plugins, _EquipmentLookup) => new GenericMultiSelect() { ID = _Plugins, Title = _EquipmentLookup.Name, Description = _EquipmentLookup.Description }).ToList());
            // Rows come from GetActionList, and clicking one opens AddEditAction's edit path with
            // that row's data.
            ActionsScrollList.GenerateListView(GetActionList(), new UnityAction<string, CS_ListScrollerItem>((x, y) => AddEditAction(y.ItemData)));

            // Setup the display
            SetAreaOfEffectType(AreaOfEffectTypeDropDown.DropDownField.value);

            // Set the Active Tab as Main
            SetActiveTab(MainDetailsTab);
        }

        /// <summary>
        /// Shows only the given tab and hides the other three. Passing an object that is not one of
        /// the four tabs would hide all four but still resize that object's parent.
        /// </summary>
        private void SetActiveTab(GameObject _TabToOpen)
        {
            MainDetailsTab.SetActive(_TabToOpen == MainDetailsTab ? true : false);
            OtherDetailsTab.SetActive(_TabToOpen == OtherDetailsTab ? true : false);
            ItemModsTab.SetActive(_TabToOpen == ItemModsTab ? true : false);
            ActionsTab.SetActive(_TabToOpen == ActionsTab ? true : false);
            // In a Unity ScrollRect, 1 is the top of the vertical range, so every tab switch
            // starts at the top.
            MainScrollRect.verticalNormalizedPosition = 1f;
            // Copies the shown tab's width and height onto its parent's RectTransform, so the
            // scroll content matches the tab. The tab must have a parent with a RectTransform.
            _TabToOpen.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_TabToOpen.GetComponent<RectTransform>().sizeDelta.x, _TabToOpen.GetComponent<RectTransform>().sizeDelta.y);
        }

        // Equipment Modifieres
        private void AddEditMod(GenericMultiSelect _ItemData)
        {
            // A fresh popup is instantiated under this object on every open, for both adding and
            // editing, and the field is pointed at it.
            EquipmentModifierEditor = Instantiate(EquipmentModifierPopup, gameObject.transform).GetComponent<CS_EquipmentModifierEditor>();

            // Row IDs are the string index assigned by GetModifierList or by the add path below. A
            // null item means add.
            if (_ItemData != null && int.TryParse(_ItemData.ID, out int _Index))
            {
                // The popup gets the row's clone as its first argument. As its second, it gets the
                // matching entry of OriginalData.ModStackData when the index is in range,
                // otherwise the clone again. Example: a record with 2 modifiers gives rows 0 and
                // 1, and a row added afterwards gets ID 2. Since 2 is not less than Count 2, the
                // clone is passed twice.
                EquipmentModifierEditor.SetData(_ItemData.Data as CS_StackingModule.DS_StackData, OriginalData.ModStackData.Count > _Index ? OriginalData.ModStackData[_Index] : _ItemData.Data as CS_StackingModule.DS_StackData);
                EquipmentModifierEditor.PopulatePanel("Edit Modifier Details", CS_GlobalCollections.ENUM_EditMode.Edit, new UnityAction<bool, string>((_Success, _Message) =>
                {
                    if (_Success == true)
                    {
                        // On success the title is rebuilt from the same stack object handed to the
                        // popup. It shows the stack name, the int at slot 0 placed at 30 percent,
                        // and the availability detail for the int at slot 2 in smaller text at 75
                        // percent, using TextMeshPro pos and size tags. The same text is stored as
                        // Description.
                        _ItemData.Title = $"{CS_StackingModule.GetStackName(_ItemData.Data as CS_StackingModule.DS_StackData)}:<pos=30%>{(_ItemData.Data as CS_StackingModule.DS_StackData).GetIntFromArray(0)}<pos=75%><size=16>({CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAvailabilityType((_ItemData.Data as CS_StackingModule.DS_StackData).GetIntFromArray(2)).Detail})</size>";
                        _ItemData.Description = _ItemData.Title;
                        ModifiersScrollList.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
                    }
                    // The popup is destroyed whether or not the edit succeeded. Unity's overloaded
                    // null check treats an already destroyed popup as null, so it is not destroyed
                    // twice.
                    if (EquipmentModifierEditor != null)
                        Destroy(EquipmentModifierEditor.gameObject);
                }));
            }
            else if (_ItemData == null)
            {
                // A blank DS_StackData is created and handed to the popup. The row is added to the
                // list only if the popup reports success.
                CS_StackingModule.DS_StackData _NewData = new CS_StackingModule.DS_StackData();
                EquipmentModifierEditor.SetData(_NewData);
                EquipmentModifierEditor.PopulatePanel("Add New Modifier", CS_GlobalCollections.ENUM_EditMode.Add, new UnityAction<bool, string>((_Success, _Message) =>
                {
                    if (_Success == true)
                    {
                        if (_ItemData == null)
                        {
                            _ItemData = new GenericMultiSelect();
                            // The new ID is the current row count, so with 3 rows the new row gets
                            // "3". Value is fixed at 0, and Data is the new stack object, which
                            // SaveData later copies into ModStackData.
                            _ItemData.ID = ModifiersScrollList.ListItemData.Count.ToString();
                            _ItemData.Title = $"{CS_StackingModule.GetStackName(_NewData)}:<pos=30%>{_NewData.GetIntFromArray(0)}<pos=75%><size=16>({CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAvailabilityType(_NewData.GetIntFromArray(2)).Detail})</size>";
                            _ItemData.Description = _ItemData.Title;
                            _ItemData.Value = 0;
                            _ItemData.Data = _NewData;
                        }
                        ModifiersScrollList.AddItem(_ItemData);
                    }
                    if (EquipmentModifierEditor != null)
                        Destroy(EquipmentModifierEditor.gameObject);
                }));
            }
        }

        /// <summary>
        /// Builds one row per entry of OriginalData.ModStackData, using the index as ID and the
        /// same title layout as AddEditMod. Each row holds CloneData() of its entry, so changes
        /// made through a row's data reach OriginalData only when PopulateDataForSaving replaces
        /// ModStackData with the row data.
        /// </summary>
        private List<GenericMultiSelect> GetModifierList()
        {
            List<GenericMultiSelect> ModifierList = new List<GenericMultiSelect>();
            for (int i = 0; i < OriginalData.ModStackData.Count; i++)
                ModifierList.Add(new GenericMultiSelect(i.ToString(), $"{CS_StackingModule.GetStackName(OriginalData.ModStackData[i])}:<pos=30%>{OriginalData.ModStackData[i].GetIntFromArray(0)}<pos=75%><size=16>({CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAvailabilityType(OriginalData.ModStackData[i].GetIntFromArray(2)).Detail})</size>", OriginalData.ModStackData[i].CloneData()));
            return ModifierList;
        }

        // Equipment Actions
        private void AddEditAction(GenericMultiSelect _ItemData)
        {
            // Mirrors AddEditMod for action stacks, creating a fresh popup each time. Only the
            // title layout and the stored list differ.
            EquipmentActionEditor = Instantiate(EquipmentActionPopup, gameObject.transform).GetComponent<CS_EquipmentActionEditor>();

            if (_ItemData != null && int.TryParse(_ItemData.ID, out int _Index))
            {
                // As for modifiers, the original ActionStackData entry is passed when the row
                // index is in range, otherwise the row's clone twice.
                EquipmentActionEditor.SetData(_ItemData.Data as CS_StackingModule.DS_StackData, OriginalData.ActionStackData.Count > _Index ? OriginalData.ActionStackData[_Index] : _ItemData.Data as CS_StackingModule.DS_StackData);
                EquipmentActionEditor.PopulatePanel("Edit Action Details", CS_GlobalCollections.ENUM_EditMode.Edit, new UnityAction<bool, string>((_Success, _Message) =>
                {
                    if (_Success == true)
                    {
                        // Action titles show the first string value, or "Basic Action" when it is
                        // null or empty. They read availability from the int at slot 3 rather than
                        // slot 2.
                        _ItemData.Title = $"{CS_StackingModule.GetStackName(_ItemData.Data as CS_StackingModule.DS_StackData)}:<pos=30%>{(string.IsNullOrEmpty((_ItemData.Data as CS_StackingModule.DS_StackData).StringValues[0]) ? "Basic Action" : (_ItemData.Data as CS_StackingModule.DS_StackData).StringValues[0])}<pos=75%><size=16>({CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAvailabilityType((_ItemData.Data as CS_StackingModule.DS_StackData).GetIntFromArray(3)).Detail})</size>";
                        _ItemData.Description = _ItemData.Title;
                        ActionsScrollList.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
                    }
                    if (EquipmentActionEditor != null)
                        Destroy(EquipmentActionEditor.gameObject);
                }));
            }
            else if (_ItemData == null)
            {
                CS_StackingModule.DS_StackData _NewData = new CS_StackingModule.DS_StackData();
                EquipmentActionEditor.SetData(_NewData);
                EquipmentActionEditor.PopulatePanel("Add New Action", CS_GlobalCollections.ENUM_EditMode.Add, new UnityAction<bool, string>((_Success, _Message) =>
                {
                    if (_Success == true)
                    {
                        if (_ItemData == null)
                        {
                            _ItemData = new GenericMultiSelect();
                            // ID is the current row count, as for modifiers, so it follows the
                            // number of rows at the moment the popup succeeds.
                            _ItemData.ID = ActionsScrollList.ListItemData.Count.ToString();
                            _ItemData.Title = $"{CS_StackingModule.GetStackName(_NewData)}:<pos=30%>{(string.IsNullOrEmpty(_NewData.StringValues[0]) ? "Basic Action" : _NewData.StringValues[0])}<pos=75%><size=16>({CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAvailabilityType(_NewData.GetIntFromArray(3)).Detail})</size>";
                            _ItemData.Description = _ItemData.Title;
                            _ItemData.Value = 0;
                            _ItemData.Data = _NewData;
                        }
                        ActionsScrollList.AddItem(_ItemData);
                    }
                    if (EquipmentActionEditor != null)
                        Destroy(EquipmentActionEditor.gameObject);
                }));
            }
        }

        /// <summary>
        /// Builds one row per entry of OriginalData.ActionStackData, with the index as ID and a
        /// cloned stack as data, matching the title layout of AddEditAction.
        /// </summary>
        private List<GenericMultiSelect> GetActionList()
        {
            List<GenericMultiSelect> ActionList = new List<GenericMultiSelect>();
            // Every stored action needs at least one element in StringValues, because the title
            // reads index 0 directly.
            for (int i = 0; i < OriginalData.ActionStackData.Count; i++)
                ActionList.Add(new GenericMultiSelect(i.ToString(), $"{CS_StackingModule.GetStackName(OriginalData.ActionStackData[i])}:<pos=30%>{(string.IsNullOrEmpty(OriginalData.ActionStackData[i].StringValues[0]) ? "Basic Action" : OriginalData.ActionStackData[i].StringValues[0])}<pos=75%><size=16>({CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAvailabilityType(OriginalData.ActionStackData[i].GetIntFromArray(3)).Detail})</size>", OriginalData.ActionStackData[i].CloneData()));
            return ActionList;
        }

        /// <summary>
        /// Resets every control to a blank record for a new entry. Text fields are cleared, numbers
        /// are set to "0" except purchase quantity, dropdowns go to index 0, and all lists are
        /// emptied.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            // GetSourceDisplay is called without an ID here, and SourceID becomes empty, which
            // PopulateDataForSaving then stores.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay();
            SourceID = "";
            BaseNameEditor.Clear();
            UnknownNameEditor.Clear();
            ItemTypeEditor.DropDownField.value = 0;
            ItemSubTypeEditor.DropDownField.value = 0;
            ItemAttrEditor.DropDownField.value = 0;
            OrderEditor.Clear();
            RemoveWhenZeroEditor.DropDownField.value = 0;
            RarityEditor.DropDownField.value = 0;
            DescriptionEditor.Clear();
            GMOnlyNotesEditor.Clear();
            // Index 0 means no area of effect. SetAreaOfEffectType is also called directly after
            // the lists are cleared, which covers the case where the value was already 0 and
            // assigning it raised no change.
            AreaOfEffectTypeDropDown.DropDownField.value = 0;
            AOETargetsEditor.AssignValues("0");
            AOERangeEditor.AssignValues("0");
            AOESizeXEditor.AssignValues("0");
            AOESizeYEditor.AssignValues("0");
            AOESizeZEditor.AssignValues("0");
            AOERayTypeDropDown.DropDownField.value = 0;
            AOEEffectTypeDropDown.DropDownField.value = 0;
            ActionScriptEditor.Clear();
            CostEditor.AssignValues("0");
            // Purchase quantity defaults to 1, the only numeric field reset to a nonzero value.
            PurchaseQtyEditor.AssignValues("1");
            // Index 0 is the first currency in the exchange table, because this dropdown has no
            // empty entry.
            CoinageDropDown.DropDownField.value = 0;
            WeightEditor.AssignValues("0");
            HoldTypeDropDown.DropDownField.value = 0;
            HoldWeightEditor.AssignValues("0");
            MinRangeEditor.AssignValues("0");
            MaxRangeEditor.AssignValues("0");
            CanBeEquipedDropDown.DropDownField.value = 0;
            NeedsAttunementDropDown.DropDownField.value = 0;
            HideFromEquListDropDown.DropDownField.value = 0;
            GlobalChargesMaxEditor.AssignValues("0");
            GlobalChargesResetDropDown.DropDownField.value = 0;
            CursedDropDown.DropDownField.value = 0;
            MagicalDropDown.DropDownField.value = 0;
            AbilitiesScrollList.Clear();
            AbilitiesTypeDropDown.DropDownField.value = 0;
            PropertiesScrollList.Clear();
            AbilityAdvantagesScrollList.Clear();
            AbilityDisadvantagesScrollList.Clear();
            SkillAdvantagesScrollList.Clear();
            SkillDisadvantagesScrollList.Clear();
            ResistancesScrollList.Clear();
            ImmunitiesScrollList.Clear();
            VulnerabilitiesScrollList.Clear();
            ModifiersScrollList.Clear();
            PlugInSlotsEditor.AssignValues("0");
            CompatiblePlugInsScrollList.Clear();
            ActionsScrollList.Clear();

            // Setup the display
            SetAreaOfEffectType(AreaOfEffectTypeDropDown.DropDownField.value);

            // Set the Active Tab as Main
            SetActiveTab(MainDetailsTab);
        }

        /// <summary>
        /// Has no body, so this editor changes nothing per game set.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
        }

        /// <summary>
        /// Shows an information box and returns false at the first failed rule. The name is the
        /// only field checked.
        /// </summary>
        protected override bool ValidateData()
        {
            // An empty name fails. A name of only spaces passes, because IsNullOrEmpty tests only
            // for null or zero length.
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Equipment", "Equipment Name cannot be blank.");
                return false;
            }
            // Add and Duplicate reject any name for which GetEquipmentItem finds a record.
            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Equipment", "Equipment name already exists.  Either create a new equipment or change the existing one.");
                return false;
            }
            // Edit rejects a found name only when it differs from the record's own name, ignoring
            // case. Keeping the name, or changing only its case (for example "dagger" to
            // "Dagger"), passes; renaming to another item's name fails. With OriginalData null,
            // this check is skipped.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(NameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Equipment", "Equipment name already exists.  Either create a new equipment or change the existing one.");
                return false;
            }

            // Reached only when the name is non-empty and free for the current mode.
            return true;
        }

        /// <summary>
        /// Validates, writes the controls into a record, saves the equipment list, reloads it, and
        /// reports the saved name through Finished.
        /// </summary>
        protected override void SaveData()
        {
            // A failed validation returns before anything is written, so OriginalData and the
            // global list stay untouched.
            if (ValidateData() == false) return;

            // Must be non-null by the time Finished reads its Name. That requires EditMode to be
            // Edit with OriginalData set, or Add, or Duplicate.
            DS_EquipmentItemData _UpdatedData = null;

            // We are editing the data - we need to do the following:
            // Get the JSON table we want to edit
            // Scour the JSON table for the data we need to update
            // Update the data
            // Save the data back into the original record.
            // Save the folder.

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Edit writes into OriginalData itself and adds no new entry to the list before
                // saving.
                _UpdatedData = OriginalData;
                if (_UpdatedData != null)
                {
                    PopulateDataForSaving(_UpdatedData);
                    CS_GlobalData.GlobalDataInstance.EquipmentListData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // PopulateDataForSaving dereferences the AOE, Cost, ModStackData and
                // ActionStackData members, so the DS_EquipmentItemData constructor must create
                // them.
                _UpdatedData = new DS_EquipmentItemData();
                PopulateDataForSaving(_UpdatedData);
                // The record is appended to the global list before saving, so SaveJSON writes it
                // with the rest.
                CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Add(_UpdatedData);
                CS_GlobalData.GlobalDataInstance.EquipmentListData.SaveJSON();
            }

            // The list is reloaded after saving, and Finished then receives the saved Name.
            CS_GlobalData.GlobalDataInstance.EquipmentListData.LoadJSON();
            Finished?.Invoke(true, _UpdatedData.Name);
        }

        /// <summary>
        /// Copies every control into the given record, overwriting each field it sets; used for
        /// both edited and new records. Dropdown fields are read by mapping the selected index
        /// through the value list built in SetData.
        /// </summary>
        protected void PopulateDataForSaving(DS_EquipmentItemData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            // Empty base and unknown names fall back to the main name. For example, Name "Rope"
            // with an empty base saves BaseName "Rope".
            _UpdateData.BaseName = (string.IsNullOrEmpty(BaseNameEditor.GetDBValue()) ? NameEditor.GetDBValue() : BaseNameEditor.GetDBValue());
            _UpdateData.UnknownName = (string.IsNullOrEmpty(UnknownNameEditor.GetDBValue()) ? NameEditor.GetDBValue() : UnknownNameEditor.GetDBValue());
            // Index 0 of type, sub-type, attribute, rarity and reset trigger maps to an empty
            // string, which is what a no-selection choice saves.
            _UpdateData.ItemType = ItemTypeEditor.GetStringValueByIndex(ItemTypeEditor.DropDownField.value);
            _UpdateData.ItemSubType = ItemSubTypeEditor.GetStringValueByIndex(ItemSubTypeEditor.DropDownField.value);
            _UpdateData.ItemAttr = ItemAttrEditor.GetStringValueByIndex(ItemAttrEditor.DropDownField.value);
            _UpdateData.Order = OrderEditor.GetDBValueInt();
            // True only when the selected value is 1. The first option carries value 1 because of
            // the inverted value list built in SetData.
            _UpdateData.RemoveWhenQtyNone = RemoveWhenZeroEditor.GetIntValueByIndex(RemoveWhenZeroEditor.DropDownField.value) == 1 ? true : false;
            _UpdateData.Rarity = RarityEditor.GetStringValueByIndex(RarityEditor.DropDownField.value);
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.GMOnly = GMOnlyNotesEditor.GetDBValue();
            // AOE values are saved as shown. With no area of effect, SetAreaOfEffectType has
            // already forced them to 0.
            _UpdateData.AOE.Type = AreaOfEffectTypeDropDown.GetIntValueByIndex(AreaOfEffectTypeDropDown.DropDownField.value);
            _UpdateData.AOE.Targets = AOETargetsEditor.GetDBValueInt();
            _UpdateData.AOE.Range = AOERangeEditor.GetDBValueInt();
            _UpdateData.AOE.Size.x = AOESizeXEditor.GetDBValueInt();
            _UpdateData.AOE.Size.y = AOESizeYEditor.GetDBValueInt();
            _UpdateData.AOE.Size.z = AOESizeZEditor.GetDBValueInt();
            _UpdateData.AOE.Ray = AOERayTypeDropDown.GetIntValueByIndex(AOERayTypeDropDown.DropDownField.value);
            _UpdateData.AOE.Effect = AOEEffectTypeDropDown.GetIntValueByIndex(AOEEffectTypeDropDown.DropDownField.value);
            _UpdateData.Cost.Cost = CostEditor.GetDBValueInt();
            _UpdateData.Cost.Per = PurchaseQtyEditor.GetDBValueInt();
            _UpdateData.Cost.Abbr = CoinageDropDown.GetStringValueByIndex(CoinageDropDown.DropDownField.value);
            _UpdateData.Weight_Int = WeightEditor.GetDBValueFloat();
            // The selected int is cast straight back to ENUM_LoadWeightType.
            _UpdateData.HoldType = (CS_GlobalCollections.ENUM_LoadWeightType)HoldTypeDropDown.GetIntValueByIndex(HoldTypeDropDown.DropDownField.value);
            _UpdateData.Hold_Int = HoldWeightEditor.GetDBValueFloat();
            _UpdateData.MinRange = MinRangeEditor.GetDBValueInt();
            _UpdateData.MaxRange = MaxRangeEditor.GetDBValueInt();
            _UpdateData.CanBeEquiped = CanBeEquipedDropDown.GetIntValueByIndex(CanBeEquipedDropDown.DropDownField.value) == 1 ? true : false;
            _UpdateData.NeedsAttunement = NeedsAttunementDropDown.GetIntValueByIndex(NeedsAttunementDropDown.DropDownField.value) == 1 ? true : false;
            _UpdateData.HideFromEquList = HideFromEquListDropDown.GetIntValueByIndex(HideFromEquListDropDown.DropDownField.value) == 1 ? true : false;
            _UpdateData.GlobalChargesMax = GlobalChargesMaxEditor.GetDBValueInt();
            _UpdateData.GlobalChargesReset = GlobalChargesResetDropDown.GetStringValueByIndex(GlobalChargesResetDropDown.DropDownField.value);
            _UpdateData.Cursed = CursedDropDown.GetIntValueByIndex(CursedDropDown.DropDownField.value) == 1 ? true : false;
            _UpdateData.Magical = MagicalDropDown.GetIntValueByIndex(MagicalDropDown.DropDownField.value) == 1 ? true : false;
            // Each multi-select list is replaced by its row IDs in display order: lookups for
            // abilities, skills and damage types, and names for properties and plug-ins.
            _UpdateData.Ability = AbilitiesScrollList.GetIDs();
            _UpdateData.AbilityType = AbilitiesTypeDropDown.GetIntValueByIndex(AbilitiesTypeDropDown.DropDownField.value);
            _UpdateData.Properties = PropertiesScrollList.GetIDs();
            _UpdateData.AbilityAdvantages = AbilityAdvantagesScrollList.GetIDs();
            _UpdateData.AbilityDisadvantages = AbilityDisadvantagesScrollList.GetIDs();
            _UpdateData.SkillAdvantages = SkillAdvantagesScrollList.GetIDs();
            _UpdateData.SkillDisadvantages = SkillDisadvantagesScrollList.GetIDs();
            _UpdateData.Resistances = ResistancesScrollList.GetIDs();
            _UpdateData.Immunities = ImmunitiesScrollList.GetIDs();
            _UpdateData.Vulnerabilities = VulnerabilitiesScrollList.GetIDs();
            // ModStackData is cleared and refilled with the rows' own stack objects in row order.
            // The stored order follows the list, and the next GetModifierList numbers rows from
            // this order.
            _UpdateData.ModStackData.Clear();
            foreach (var each in ModifiersScrollList.ListItemData)
                _UpdateData.ModStackData.Add(each.ItemData.Data as CS_StackingModule.DS_StackData);
            _UpdateData.PluginSlots = PlugInSlotsEditor.GetDBValueInt();
            _UpdateData.AllowedPluginTypes = CompatiblePlugInsScrollList.GetIDs();

            // ActionStackData is rebuilt the same way, from the action rows' stack objects in row
            // order.
            _UpdateData.ActionStackData.Clear();
            foreach (var each in ActionsScrollList.ListItemData)
                _UpdateData.ActionStackData.Add(each.ItemData.Data as CS_StackingModule.DS_StackData);
        }

        /// <summary>
        /// Takes a dropdown index, not an AOE ID. Any index above 0 enables the seven AOE controls
        /// and leaves their values alone; 0 disables them and resets the values.
        /// </summary>
        private void SetAreaOfEffectType(int _Index)
        {
            if (_Index > 0)
            {
                AOETargetsEditor.SetEnabled(true);
                AOERangeEditor.SetEnabled(true);
                AOESizeXEditor.SetEnabled(true);
                AOESizeYEditor.SetEnabled(true);
                AOESizeZEditor.SetEnabled(true);
                AOERayTypeDropDown.SetEnabled(true);
                AOEEffectTypeDropDown.SetEnabled(true);
            }
            else
            {
                AOETargetsEditor.SetEnabled(false);
                AOERangeEditor.SetEnabled(false);
                AOESizeXEditor.SetEnabled(false);
                AOESizeYEditor.SetEnabled(false);
                AOESizeZEditor.SetEnabled(false);
                AOERayTypeDropDown.SetEnabled(false);
                AOEEffectTypeDropDown.SetEnabled(false);
                // Zeroing here means a record saved with no area of effect carries no leftover
                // targets, range, size, ray or effect.
                AOETargetsEditor.AssignValues("0");
                AOERangeEditor.AssignValues("0");
                AOESizeXEditor.AssignValues("0");
                AOESizeYEditor.AssignValues("0");
                AOESizeZEditor.AssignValues("0");
                AOERayTypeDropDown.DropDownField.value = 0;
                AOEEffectTypeDropDown.DropDownField.value = 0;
            }
        }
    }
}
