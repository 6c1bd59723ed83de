/*
 * Runs a Unity dialog panel that creates or edits one monster link record, which holds a name or a
 * link, a description and an integer value. NewLinkData or EditLinkData must be called first: each
 * stores the target record, the subtype and the save callback, then rebuilds the button listeners
 * and fills the three field editors. The name button either opens a free-text dialog or a pick
 * list built from global data for the chosen subtype, and a pick sets the Link field that decides
 * how the record is saved. SaveData checks that a name or link exists, writes the fields back into
 * the record and reports through the stored callback; Cancel reports false with no item.
 */
using System.Collections.Generic;
using System.Linq;
using static SellaTro.CS_DialogModule;
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// The open methods set the shared state (ItemData, MonsterLink, Link, SaveAction, subtype and
    /// UsePicker) that the button listeners and SaveData read later.
    /// </summary>
    public class CS_MonsterLinkEditor : MonoBehaviour
    {
        #region Variables //////////////////////////////////////////////////////

        #region Main

        [Header("Main")] [SerializeField] private TextMeshProUGUI TitleText = null;

        [SerializeField] private Button SaveButton = null;
        [SerializeField] private Button CancelButton = null;

        #endregion

        #region Fields

        [Header("Fields")] [SerializeField] private CS_EditWithButton NameEditor = null;

        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ValueEditor = null;

        #endregion

        /// <summary>
        /// Wrapper handed back to the save callback; its Data member holds the same DS_MonsterLinks
        /// object that SetData changes.
        /// </summary>
        private GenericMultiSelect ItemData = null;

        private DS_MonstersJSON.DS_MonsterLinks MonsterLink = null;

        /// <summary>
        /// Empty when the name is custom text; otherwise the Name of an item picked from a global
        /// list, which is stored instead of a name on save.
        /// </summary>
        private string Link;
        /// <summary>
        /// Called with true and ItemData after a valid save, or with false and null on cancel.
        /// </summary>
        private UnityAction<bool, GenericMultiSelect> SaveAction = null;
        /// <summary>
        /// Picks which global list GetPickList reads from.
        /// </summary>
        private ENUM_MonsterLinkSubType MonsterLinkSubType;

        public enum ENUM_MonsterLinkSubType
        {
            Immunity,
            Resistance,
            Vulnerabilities,
            CondImmunity,
            Senses,
            Language,
            Trait,
            Action,
            Spell,
            Reaction,
            Environment,
            LairAction,
            LegendaryAction
        }

        /// <summary>
        /// When false, the name button skips the pick-or-custom question and goes straight to
        /// free-text input.
        /// </summary>
        private bool UsePicker = true;

        #endregion ///////////////////////////////////////////////////////////////

        #region Form Controls and Validation //////////////////////////////////////////////////////

        /// <summary>
        /// This replaces the buttons' runtime listeners every time it runs, and each open of the
        /// editor runs it. _Types is not used here.
        /// </summary>
        private void SetUpComponents (string _Type, string _Types)
        {
            NameEditor.InputFieldButton.onClick.RemoveAllListeners ();
            DescriptionEditor.InputFieldButton.onClick.RemoveAllListeners ();
            ValueEditor.InputFieldButton.onClick.RemoveAllListeners ();
            SaveButton.onClick.RemoveAllListeners ();
            CancelButton.onClick.RemoveAllListeners ();

            // The closures capture _Type from this call, so each reopen must rebuild the listeners
            // to show the new type in the prompts.
            NameEditor.InputFieldButton.onClick.AddListener (delegate
            {
                if (UsePicker == true)
                {
                    ModalPanelDetails PickCustomPanel = new ModalPanelDetails ("",
                        $"Select Custom Name or Pick {_Type} From List ?");

                    PickCustomPanel.Button1Details = new EventButtonDetails ("Cancel", delegate { });

                    PickCustomPanel.Button2Details = new EventButtonDetails ("Custom", delegate
                    {
                        ModalPanelDetails CustomPanel = new ModalPanelDetails ($"Custom {_Type} Name",
                            !string.IsNullOrEmpty (Link) ? "" : NameEditor.GetDisplayText ());

                        CustomPanel.Button1Details = new EventButtonDetails ("Cancel", delegate { });

                        CustomPanel.Button2Details = new EventButtonDetails ("Update", delegate { },
                            delegate(string x)
                            {
                                NameEditor.AssignValues (x);

                                // Clearing Link turns the entry back into a custom name, so
                                // SaveData stores the text in Name rather than as a link.
                                Link = "";
                            });

                        DialogController.GetInput (CustomPanel, true, TMP_InputField.ContentType.Standard,
                            TMP_InputField.LineType.SingleLine);
                    });

                    PickCustomPanel.Button3Details = new EventButtonDetails ("Pick", delegate
                    {
                        // The Pick branch always builds this list, even when the subtype has no
                        // source list.
                        List<GenericMultiSelect> PickList = GetPickList ();

                        ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> PickWhatPanel =
                            new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ("Selection", $"Select");

                        PickWhatPanel.Button1Details =
                            new EventButtonDetails<UnityAction<List<GenericMultiSelect>>> ("Cancel", _ => { });

                        PickWhatPanel.Button2Details =
                            new EventButtonDetails<UnityAction<List<GenericMultiSelect>>> ("Choose",
                                delegate(List<GenericMultiSelect> _Selection)
                                {
                                    // An empty selection leaves both the name and the link
                                    // unchanged.
                                    if (_Selection.Count > 0)
                                    {
                                        // The ID and the display name are the same value, because
                                        // every pick list sets ID to the item's Name.
                                        NameEditor.AssignValues (_Selection[0].ID);

                                        // For example, picking a language named "Elvish" sets Link
                                        // to "Elvish". Saving then stores Name "" and Link
                                        // "Elvish", and EditLinkData later shows "Elvish" because
                                        // Name is empty.
                                        Link = _Selection[0].ID;
                                    }
                                });

                        CS_DialogGameModule.DialogController.GenericMultiSelectDialog (PickWhatPanel, PickList, false,
                            NameEditor.GetDBValue ());
                    });

                    DialogController.AskQuestion (PickCustomPanel);
                }
                else
                {
                    ModalPanelDetails CustomPanel = new ModalPanelDetails ($"Custom {_Type} Name",
                        NameEditor.GetDisplayText ());

                    CustomPanel.Button1Details = new EventButtonDetails ("Cancel", delegate { });

                    CustomPanel.Button2Details = new EventButtonDetails ("Update", delegate { },
                        delegate(string x)
                        {
                            NameEditor.AssignValues (x);

                            Link = "";
                        });

                    DialogController.GetInput (CustomPanel, true, TMP_InputField.ContentType.Standard,
                        TMP_InputField.LineType.SingleLine);
                }
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener (delegate
            {
                ModalPanelDetails CustomPanel = new ModalPanelDetails ($"Change {_Type} Description",
                    DescriptionEditor.GetDisplayText ());

                CustomPanel.Button1Details = new EventButtonDetails ("Cancel", delegate { });

                CustomPanel.Button2Details = new EventButtonDetails ("Update", delegate { }, delegate(string x)
                {
                    // The description does not affect the link state; only the name path changes
                    // Link.
                    DescriptionEditor.AssignValues (x);
                });

                DialogController.GetInput (CustomPanel, true, TMP_InputField.ContentType.Standard,
                    TMP_InputField.LineType.MultiLineNewline);
            });

            ValueEditor.InputFieldButton.onClick.AddListener (delegate
            {
                // The doubled braces make the string contain a literal {0} rather than an
                // interpolated value.
                ModalPanelDetails<UnityAction<int>> AlertPanel = new ModalPanelDetails<UnityAction<int>> ("",
                    $"Select the new {_Type} value?  Set to {{0}}.");

                AlertPanel.Button1Details = new EventButtonDetails<UnityAction<int>> ("OK", delegate(int _ValueToAssign)
                {
                    ValueEditor.AssignValues (_ValueToAssign.ToString ());
                });

                // The dialog starts from the editor's current integer, which is 0 for a new link.
                DialogController.GetQuickIntAdv (AlertPanel, ValueEditor.GetDBValueInt ());
            });

            SaveButton.onClick.AddListener (delegate { SaveData (); });
            CancelButton.onClick.AddListener (delegate { Cancel (); });
        }

        /// <summary>
        /// Maps the current subtype's global data into selectable entries, using ID and Title both
        /// set to the item's Name. The Action subtype reads equipment data and the Spell subtype
        /// uses each spell's Details as the description. Every subtype without a case that returns
        /// a list gets null.
        /// </summary>
        private List<GenericMultiSelect> GetPickList ()
        {
            switch (MonsterLinkSubType)
            {
                case ENUM_MonsterLinkSubType.Senses:
                    return (from _SearchList in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON
                            .MonsterSensesData
                        select new GenericMultiSelect { ID = _SearchList.Name, Title = _SearchList.Name, Description = _SearchList.Description }).ToList ();
                case ENUM_MonsterLinkSubType.Language:

                    return (from _SearchList in CS_GlobalData.GlobalDataInstance.LanguagesData.LanguagesJSON
                        .LanguageData
                        select new GenericMultiSelect { ID = _SearchList.Name, Title = _SearchList.Name, Description = _SearchList.Description }).ToList ();

                case ENUM_MonsterLinkSubType.Spell:

                    return (from _SearchList in CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData
                        select new GenericMultiSelect { ID = _SearchList.Name, Title = _SearchList.Name, Description = _SearchList.Details }).ToList ();
                case ENUM_MonsterLinkSubType.Environment:

                    return (from _SearchList in CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON
                        .LocationData
                        select new GenericMultiSelect { ID = _SearchList.Name, Title = _SearchList.Name, Description = _SearchList.Description }).ToList ();

                case ENUM_MonsterLinkSubType.Action:

                    return (from _SearchList in CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON
                        .EquipmentData
                        select new GenericMultiSelect { ID = _SearchList.Name, Title = _SearchList.Name, Description = _SearchList.Description }).ToList ();
                case ENUM_MonsterLinkSubType.LairAction:

                    break;

                case ENUM_MonsterLinkSubType.LegendaryAction:

                    break;
            }

            return null;
        }

        #endregion

        #region Load and Save Data //////////////////////////////////////////////////////

        /// <summary>
        /// Prepares the panel for a new record. The fresh DS_MonsterLinks is placed in
        /// ItemData.Data, so SetData's cast on save finds this same object.
        /// </summary>
        public void NewLinkData (string _Header, string _Type, string _Types, bool _GetValue, bool _UsePicker,
            ENUM_MonsterLinkSubType _MonsterLinkSubType,
            UnityAction<bool, GenericMultiSelect> _SaveAction)
        {
            ItemData = new GenericMultiSelect ();

            MonsterLink = new DS_MonstersJSON.DS_MonsterLinks ();

            ItemData.Data = MonsterLink;

            SaveAction = _SaveAction;

            MonsterLinkSubType = _MonsterLinkSubType;

            UsePicker = _UsePicker;

            // Listeners are rebuilt before the fields are reset, so every closure sees the new
            // type text and state.
            SetUpComponents (_Type, _Types);

            ValueEditor.gameObject.SetActive (_GetValue);

            TitleText.text = _Header;

            NameEditor.AssignValues ("");
            DescriptionEditor.AssignValues ("");
            ValueEditor.AssignValues ("0");
            // Starting with an empty link means the entry counts as custom until a pick is made.
            Link = "";
        }

        /// <summary>
        /// Prepares the panel to edit an existing record. Because MonsterLink is the caller's
        /// object taken from _ItemData.Data, a save changes that object in place, while cancel
        /// leaves it untouched.
        /// </summary>
        public void EditLinkData (GenericMultiSelect _ItemData, string _Header, string _Type, string _Types,
            bool _GetValue, bool _UsePicker, ENUM_MonsterLinkSubType _MonsterLinkSubType,
            UnityAction<bool, GenericMultiSelect> _SaveAction)
        {
            MonsterLink = _ItemData.Data as DS_MonstersJSON.DS_MonsterLinks;

            ItemData = _ItemData;

            SaveAction = _SaveAction;

            MonsterLinkSubType = _MonsterLinkSubType;

            UsePicker = _UsePicker;

            SetUpComponents (_Type, _Types);

            ValueEditor.gameObject.SetActive (_GetValue);

            TitleText.text = _Header;

            // A saved record holds either a Name or a Link, so the editor shows whichever one is
            // set, preferring Name.
            NameEditor.AssignValues (string.IsNullOrEmpty (MonsterLink.Name) ? MonsterLink.Link : MonsterLink.Name);
            DescriptionEditor.AssignValues (MonsterLink.Desc);
            // When the value field is hidden the editor holds "0", and SaveData reads that back as
            // the value it stores.
            ValueEditor.AssignValues (_GetValue ? MonsterLink.Value.ToString () : "0");
            // Restoring Link keeps a linked entry linked unless the user enters a custom name.
            Link = MonsterLink.Link;
        }

        /// <summary>
        /// Writes all four fields into the object held by ItemData, re-reading it from
        /// ItemData.Data rather than trusting the MonsterLink field.
        /// </summary>
        private void SetData (string _Name, string _Desc, int _Value, string _Link)
        {
            MonsterLink = ItemData.Data as DS_MonstersJSON.DS_MonsterLinks;

            MonsterLink.Name = _Name;
            MonsterLink.Desc = _Desc;
            MonsterLink.Value = _Value;
            MonsterLink.Link = _Link;
        }

        #endregion

        #region Event Handlers //////////////////////////////////////////////////////

        private bool ValidateData ()
        {
            // Valid when either a custom name or a picked link is present.
            return !string.IsNullOrEmpty (NameEditor.GetDBValue ()) || !string.IsNullOrEmpty (Link);
        }

        private void Cancel ()
        {
            // Only notifies the callback; no record fields are written, so an edited record keeps
            // its old values.
            SaveAction?.Invoke (false, null);
        }

        private void SaveData ()
        {
            if (ValidateData () == false)
            {
                // The panel stays open and no callback runs, so the user can still pick or type a
                // name.
                DialogController.DisplayInformationBox ("You must select a name.");
            }
            else
            {
                // Name and Link exclusive on save: custom text goes to Name with an empty Link,
                // while a pick stores an empty Name and the linked ID.
                if (string.IsNullOrEmpty (Link))
                    SetData (NameEditor.GetDBValue (), DescriptionEditor.GetDBValue (),
                        ValueEditor.GetDBValueInt (), "");
                else
                    SetData ("", DescriptionEditor.GetDBValue (),
                        ValueEditor.GetDBValueInt (), Link);

                // The callback gets the same ItemData wrapper that was passed in or created, now
                // holding the updated record.
                SaveAction?.Invoke (true, ItemData);
            }
        }

        #endregion
    }
}
