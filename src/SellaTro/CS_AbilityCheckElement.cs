/*
 * Shows an ability or skill check element with up to four DC entries, read from the element's
 * '|'-separated options, each resolved to a skill or ability name. SetUpElementDisplay fills the
 * shared DC and name arrays and writes a compact summary into Description. A button click, if the
 * element can be activated, renders the same arrays as a larger listing in an information scroller
 * dialog. If a click comes before SetUpElementDisplay has run, every DC is still 0, so the dialog
 * shows only the element text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text;

namespace SellaTro {
    public class CS_AbilityCheckElement : BC_CampaignPlayerElement {
        [Header("Mood Element Specific Components")]

        public Button AbilitySkillCheckButton;

        [SerializeField] private RectTransform AbilitySkillCheckButtonRect = default;

        /// <summary>
        /// Parallel arrays for slots 0 to 3: the DC value and the resolved name. A DC of 0 marks a
        /// slot as unused, and BuildDescription skips it.
        /// </summary>
        private int[] DCCheckValue = new int[4];
        private string[] AbilityOrSkill = new string[4];

        internal override IEnumerator AfterAssetBundleIsLoaded() {
            SetUpListeners();
            yield return null;
        }

        private void SetUpListeners() {
            // On a refresh, earlier listeners are removed so one click doesn't open the dialog
            // more than once.
            if(IsBeingUpdated) { AbilitySkillCheckButton.onClick.RemoveAllListeners(); }

            // With an empty title no listener is added, so the button does nothing.
            if(!string.IsNullOrEmpty(ElementData.Title)) {
                AbilitySkillCheckButton.onClick.AddListener(delegate {
                    if(!CanElementBeActivated()) { return; }

                    BuildDescription(true);
                });
            }
        }

        internal override  void SizeElement() {
            //Size the display box
            ElementRectTransform.sizeDelta = new Vector2(0, Description.preferredHeight + 35);
        }

        internal override void SetUpElementDisplay() {
            string _Value = "";
            // For example, "DCVALUE0:15|SKILL0:x" gives two entries. An empty Options value gives
            // one empty entry, so GetOption still receives an array.
            string[] _Options = (string.IsNullOrEmpty(ElementData.Options) ? new string[] { "" } : (ElementData.Options.Contains("|") ? ElementData.Options.Split('|') : new string[] { ElementData.Options }));
            for(int i = 0; i < 4; i++) {
                if(CS_CampaignPlayerFunctions.GetOption(_Options, string.Format("DCVALUE{0}:", i), ref _Value)) {
                    // TryParse writes 0 when parsing fails, so a non-numeric DC turns the slot
                    // off, the same as a missing DC.
                    int.TryParse(_Value, out DCCheckValue[i]);
                } else {
                    DCCheckValue[i] = 0;
                }
                if(DCCheckValue[i] != 0) {
                    // SKILLn is checked before ABILITYn for the same slot. A lookup that returns
                    // null, or a result whose Name is null, falls back to "Unknown".
                    if(CS_CampaignPlayerFunctions.GetOption(_Options, string.Format("SKILL{0}:", i), ref _Value) && !string.IsNullOrEmpty(_Value)) {
                        AbilityOrSkill[i] = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_Value)?.Name ?? "Unknown";
                    } else if(CS_CampaignPlayerFunctions.GetOption(_Options, string.Format("ABILITY{0}:", i), ref _Value) && !string.IsNullOrEmpty(_Value)) {
                        AbilityOrSkill[i] = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_Value)?.Name ?? "Unknown";
                    } else {
                        AbilityOrSkill[i] = "Unknown";
                    }
                } else {
                    // Unused slots are cleared so a name from an earlier update doesn't carry
                    // over.
                    AbilityOrSkill[i] = "";
                }
            }

            BuildDescription(false);
        }

        /// <summary>
        /// When true, the text starts with ElementData.Text, each DC line is bold at size 18, and
        /// the result goes to a dialog. When false, it starts with the title, and lines such as
        /// "(name DC:15)" at size 12 go into Description.
        /// </summary>
        private void BuildDescription(bool _SetButtonOnClick) {
            StringBuilder _Builder = new StringBuilder();
            if(_SetButtonOnClick) {
                _Builder.Append(ElementData.Text);
            } else {
                _Builder.Append(ElementData.Title);
            }
            for(int i = 0; i < 4; i++) {
                if(DCCheckValue[i] != 0) {
                    if(_SetButtonOnClick) {
                        _Builder.AppendFormat("<br><style=GMBold><size=18><b>{0}</b> DC:{1}</size></style>", AbilityOrSkill[i], DCCheckValue[i]);
                    } else {
                        _Builder.AppendFormat("<br><style=GMBold><size=12>({0} DC:{1})</size></style>", AbilityOrSkill[i], DCCheckValue[i]);
                    }
                }
            }

            if(_SetButtonOnClick) {
                CS_DialogModule.DialogController.DisplayInformationScroller(ElementData.Title, _Builder.ToString());
            } else {
                Description.SetText(_Builder.ToString());
            }
        }

        internal override void SetDesigner() {
	        base.SetDesigner();

	        if(CS_CampaignPlayerController.DesignerMode) {
                // In designer mode the button sits at x 0 with a width sizeDelta of -100.
                // Otherwise it moves 20 units right with -60.
                AbilitySkillCheckButtonRect.transform.localPosition = new Vector3(0f, -42.5f, 0f);
                AbilitySkillCheckButtonRect.anchoredPosition = new Vector2(0f, 0f);
                AbilitySkillCheckButtonRect.sizeDelta = new Vector2(-100f, -20f);
            } else {
                AbilitySkillCheckButtonRect.transform.localPosition = new Vector3(20f, -42.5f, 0f);
                AbilitySkillCheckButtonRect.anchoredPosition = new Vector2(20f, 0f);
                AbilitySkillCheckButtonRect.sizeDelta = new Vector2(-60f, -20f);
            }
	    }
    }
}
