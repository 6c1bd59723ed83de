/*
 * Edits a campaign element that jumps to a chapter, and optionally to a location and an area
 * inside it, stored as pipe-separated option tokens. Loading parses the SEND_P flag and the
 * JUMPC:/JUMPL:/JUMPA: tokens into three ID fields and uses them to preselect three cascading
 * dropdowns. Locations are offered only once a chapter is chosen, and areas only once a location
 * is also chosen. Saving rebuilds the option string from the current dropdown selections, not from
 * the ID fields. Index 0 in each dropdown is a "None" entry paired with ID 0, meaning no target at
 * that level.
 */
using System.Linq;
using SellaTro.Data;
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_JumpToEditor : BC_CampaignEditor
    {
        [SerializeField] private TMP_InputField ButtonNameInput = null;
        [SerializeField] private CS_DropDownWithButtonNew JumpToChapterDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew JumpToLocationDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew JumpToAreaDropDown = null;
        [SerializeField] private Toggle SendToILMAToggle = null;

        /// <summary>
        /// IDs parsed from the saved options, where 0 means no target. They are read only while
        /// SetUpDisplay picks the initial dropdown entries.
        /// </summary>
        private uint CurrentJumpToChapter;
        private uint CurrentJumpToLocation;
        private uint CurrentJumpToArea = 0;

        protected override void LoadExistingElementData()
        {
            StartCoroutine(_LoadExistingElementDataIEnumerator());
        }

        private IEnumerator _LoadExistingElementDataIEnumerator()
        {
            ElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.JumpTo;
            string _TempOption = "";

            string[] AllOptions;
            // An empty option string becomes a one-element array so that GetOption always receives
            // entries to scan. For example, "SEND_P|JUMPC:3|" splits into "SEND_P", "JUMPC:3" and
            // a trailing empty entry.
            if (string.IsNullOrEmpty(ElementData.Options)) AllOptions = new string[]{""};
            else if (ElementData.Options.Contains("|")) AllOptions = ElementData.Options.Split('|');
            else AllOptions = new string[] { ElementData.Options };

            ButtonNameInput.text = ElementData.Text;
            // The flag is found by a substring check on the whole raw string, not by token.
            SendToILMAToggle.isOn = !string.IsNullOrEmpty(ElementData.Options) && ElementData.Options.Contains("SEND_P");
            // If the text after the prefix is not a valid uint, TryParse leaves the ID at 0, so a
            // malformed token is treated as no chapter.
            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "JUMPC:", ref _TempOption)) uint.TryParse(_TempOption, out CurrentJumpToChapter);
            else CurrentJumpToChapter = 0;

            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "JUMPL:", ref _TempOption)) uint.TryParse(_TempOption, out CurrentJumpToLocation);
            else CurrentJumpToLocation = 0;

            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "JUMPA:", ref _TempOption)) uint.TryParse(_TempOption, out CurrentJumpToArea);
            else CurrentJumpToArea = 0;
            
            // Waits one frame before building the dropdowns.
            yield return null;

            SetUpDisplay();
            // The listeners are attached only after SetUpDisplay, so the value changes made there
            // do not fire them. SetUpDisplay calls the generate methods itself instead.
            JumpToChapterDropDown.DropDownField.onValueChanged.AddListener((int _) => GenerateAvailableLocations());
            JumpToLocationDropDown.DropDownField.onValueChanged.AddListener((int _) => GenerateAvailableAreas());

            // A new element preselects the chapter and location the game state currently holds,
            // when they are non-zero. The area is left at None. The location list this depends on
            // is filled by the chapter listener attached just above.
            if (NewElement)
            {
                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID != 0)
                {
                    JumpToChapterDropDown.DropDownField.value = JumpToChapterDropDown.GetIndex(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID);
                    if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID != 0) JumpToLocationDropDown.DropDownField.value = JumpToLocationDropDown.GetIndex(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID);
                }
            }
        }

        private void SetUpDisplay()
        {
            // The lower dropdowns start disabled. The generate methods enable them only when they
            // hold real entries beyond "None".
            JumpToLocationDropDown.SetEnabled(false, false);
            JumpToAreaDropDown.SetEnabled(false, false);

            GenerateAvailableChapters();
            
            // With no chapter, the location and area IDs are also cleared, so stray JUMPL/JUMPA
            // tokens without JUMPC are dropped.
            if (CurrentJumpToChapter == 0)
            {
                CurrentJumpToChapter = 0;
                CurrentJumpToLocation = 0;
                CurrentJumpToArea = 0;
                JumpToChapterDropDown.DropDownField.value = 0;
                JumpToLocationDropDown.DropDownField.value = 0;
                JumpToAreaDropDown.DropDownField.value = 0;
            }
            else
            {
                // The chapter index must be set before GenerateAvailableLocations runs, because
                // that method filters by the selected index rather than by CurrentJumpToChapter.
                JumpToChapterDropDown.DropDownField.value = JumpToChapterDropDown.GetIndex(CurrentJumpToChapter);

                GenerateAvailableLocations();
                
                // With no location, any saved area is ignored, because areas are listed per
                // chapter and location pair.
                if (CurrentJumpToLocation == 0)
                {
                    CurrentJumpToLocation = 0;
                    CurrentJumpToArea = 0;
                    JumpToLocationDropDown.DropDownField.value = 0;
                    JumpToAreaDropDown.DropDownField.value = 0;
                }
                else
                {
                    JumpToLocationDropDown.DropDownField.value = JumpToLocationDropDown.GetIndex(CurrentJumpToLocation);

                    GenerateAvailableAreas();
                    
                    if (CurrentJumpToArea == 0)
                    {
                        CurrentJumpToArea = 0;
                        JumpToAreaDropDown.DropDownField.value = 0;
                    }
                    else JumpToAreaDropDown.DropDownField.value = JumpToAreaDropDown.GetIndex(CurrentJumpToArea);
                }
            }
        }

        protected override void PopulateNewElementData()
        {
            ElementData.Text = ButtonNameInput.text;
            ElementData.Options = SendToILMAToggle.isOn ? "SEND_P" : "";

            var _Options = new StringBuilder();

            // Each token is followed by "|", including the last one. For example, with the toggle
            // on, chapter 3, location 7 and area None, the result is "SEND_P|JUMPC:3|JUMPL:7|".
            // With the toggle off and nothing selected, it is an empty string.
            _Options.Append(SendToILMAToggle.isOn ? "SEND_P" : "");
            if (_Options.Length > 0) _Options.Append("|");

            // An index above 0 means a real entry. The stored ID is looked up from the index,
            // since indices follow DisplayOrder and are not IDs.
            if (JumpToChapterDropDown.DropDownField.value > 0)
            {
                _Options.Append("JUMPC:");
                _Options.Append(JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value));
                _Options.Append("|");
            }

            if (JumpToLocationDropDown.DropDownField.value > 0)
            {
                _Options.Append("JUMPL:");
                _Options.Append(JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value));
                _Options.Append("|");
            }
            
            if (JumpToAreaDropDown.DropDownField.value > 0)
            {
                _Options.Append("JUMPA:");
                _Options.Append(JumpToAreaDropDown.GetUIntValueByIndex(JumpToAreaDropDown.DropDownField.value));
                _Options.Append("|");
            }

            ElementData.Options = _Options.ToString();
        }

        /// <summary>
        /// The labels and the IDs are built from the same DisplayOrder sort with a matching
        /// prepended entry, so position i in both lists refers to the same chapter. For example, if
        /// chapters have DisplayOrder 2 and 1, index 1 is the DisplayOrder-1 chapter and index 0 is
        /// "None" with ID 0.
        /// </summary>
        private void GenerateAvailableChapters()
        {
            uint DefaultChapterID = 0;
            
            JumpToChapterDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.OrderBy(_Chapters => _Chapters.DisplayOrder).Select(_Chapters => $"{_Chapters.Name} ({_Chapters.MapLabel})").Prepend("None").ToList(), null, CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.OrderBy(_Chapters => _Chapters.DisplayOrder).Select(_Chapters => _Chapters.ChapterID).Prepend(DefaultChapterID).ToArray());
        }

        /// <summary>
        /// Runs on every chapter change. It rebuilds the location list, or resets and disables it
        /// when "None" is selected.
        /// </summary>
        private void GenerateAvailableLocations()
        {
            if (JumpToChapterDropDown.DropDownField.value > 0)
            {
                uint DefaultLocationID = 0;
                
                // Only locations whose ChapterID equals the selected chapter's ID are kept. Labels
                // and IDs are built with the same filter and sort, so their indices line up.
                JumpToLocationDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.Where(_Locations => _Locations.ChapterID == JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value).OrderBy(_Locations => _Locations.DisplayOrder).Select(_Locations => $"{_Locations.Name} ({_Locations.MapLabel})").Prepend("None").ToList(), null, CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.Where(_Locations => _Locations.ChapterID == JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value).OrderBy(_Locations => _Locations.DisplayOrder).Select(_Locations => _Locations.LocationID).Prepend(DefaultLocationID).ToArray());
                // The dropdown is enabled only when something besides "None" exists, so a chapter
                // with no locations leaves it disabled.
                JumpToLocationDropDown.SetEnabled(JumpToLocationDropDown.DropDownField.options.Count > 1, false);
            }
            else
            {
                // Resetting to index 0 also changes the location value that GenerateAvailableAreas
                // checks, so the area list follows into the disabled state.
                JumpToLocationDropDown.DropDownField.value = 0;
                JumpToLocationDropDown.SetEnabled(false, false);
            }
        }

        private void GenerateAvailableAreas()
        {
            // Areas need both a chapter and a location selected, because each area is matched on
            // both IDs.
            if (JumpToChapterDropDown.DropDownField.value > 0 && JumpToLocationDropDown.DropDownField.value > 0)
            {
                uint DefaultAreaID = 0;

                JumpToAreaDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.Where(_Areas => _Areas.ChapterID == JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value && _Areas.LocationID == JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value).OrderBy(_Areas => _Areas.DisplayOrder).Select(_Areas => $"{_Areas.Name} ({_Areas.MapLabel})").Prepend("None").ToList(), null, CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.Where(_Areas => _Areas.ChapterID == JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value && _Areas.LocationID == JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value).OrderBy(_Areas => _Areas.DisplayOrder).Select(_Areas => _Areas.AreaID).Prepend(DefaultAreaID).ToArray());
                JumpToAreaDropDown.SetEnabled(JumpToAreaDropDown.DropDownField.options.Count > 1, false);
            }
            else
            {
                // Clearing the area index here means PopulateNewElementData writes no JUMPA token
                // when either parent selection is "None".
                JumpToAreaDropDown.DropDownField.value = 0;
                JumpToAreaDropDown.SetEnabled(false, false);
            }
        }
    }
}
