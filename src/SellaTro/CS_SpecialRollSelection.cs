/*
 * Fills the dialog with roll buttons grouped by setup index, then wires closing. Each setup entry
 * with a name gets one button carrying its RollType value. Each rules special roll with a
 * non-empty Value gets one button in every setup group whose SpecialRolls list names it, ignoring
 * case. Any click calls ReturnAction with the group index and that button's value string, and the
 * close button calls CancelAction.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using SellaTro.UI;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_SpecialRollSelection : MonoBehaviour
    {
        #region Serialized Variables -----------------------------------------------------------------------
        [Header("Special Roll Components")]
        [SerializeField] private TextMeshProUGUI MainTitle = null;
        /// <summary>
        /// Indexed by setup position, so it needs at least as many entries as the setup array
        /// passed in.
        /// </summary>
        [SerializeField] private GameObject[] ButtonParentTransform = null; //There can be three different types of special rolls, each grouped together.
        [SerializeField] private GameObject SpecialRollButtonPrefab = null;
        [SerializeField] private ScrollRect SpecialRollScrollRect = null;
        [SerializeField] private Button CloseButton = null;
        #endregion

        #region Private Variables ------------------------------------------------------------------------------
        private UnityAction<int, string> ReturnAction = null;
        private UnityAction CancelAction = null;
        #endregion

        #region Constructor ------------------------------------------------------------------------------------
        #endregion

        #region Initialization ---------------------------------------------------------------------------------
        #endregion

        #region Functions --------------------------------------------------------------------------------------
        public void SetUpSpecialRollsDialog(string _Header, SpecialRollSetup[] _SpecialRollSetup, UnityAction<int, string> _ReturnAction, UnityAction _CancelAction)
        {
            // Hides the groups past the end of the setup array. With three groups and two setups,
            // only group 2 is hidden; groups in range are not switched back on here.
            for (int i = 0; i < ButtonParentTransform.Length; i++)
                if (i > _SpecialRollSetup.Length - 1)
                    ButtonParentTransform[i].SetActive(false);

            MainTitle.text = _Header;
            ReturnAction = _ReturnAction;
            CancelAction = _CancelAction;

            for (int i = 0; i < _SpecialRollSetup.Length; i++)
            {
                // A C# lambda captures the for variable itself rather than its current value, so
                // each button needs its own copy to report its own index.
                int ReturnIndex = i; //THIS IS VERY IMPORTANT AS USING I WILL ALWAYS RETURN A VALUE OF THE SECOND PANEL.
                // An entry with a null or empty RollName gets no button of its own here, but the
                // loop below can still add special-roll buttons to its group.
                if (string.IsNullOrEmpty(_SpecialRollSetup[ReturnIndex].RollName) == false)
                {
                    CS_Button AddedButton = Instantiate(SpecialRollButtonPrefab, ButtonParentTransform[i].transform).GetComponent<CS_Button>();
                    string NewButtonValue = _SpecialRollSetup[ReturnIndex].RollType.Value;

                    AddedButton.SetText(_SpecialRollSetup[ReturnIndex].RollName);
                    AddedButton.onClick.AddListener(delegate
                    {
                        ReturnAction?.Invoke(ReturnIndex, NewButtonValue);
                    });
                }
            }

            // Special rolls with an empty Value are skipped. The button sends the special roll's
            // Value rather than the setup's RollType value, and its label shows the special roll
            // name above the setup name.
            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Count; i++)
            {
                if (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial[i].Value) == false)
                {
                    for (int j = 0; j < _SpecialRollSetup.Length; j++)
                    {
                        for (int k = 0; k < _SpecialRollSetup[j].RollType.SpecialRolls.Count; k++)
                        {
                            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial[i].Name.Equals(_SpecialRollSetup[j].RollType.SpecialRolls[k], StringComparison.OrdinalIgnoreCase))
                            {
                                int ReturnIndex = j; //THIS IS VERY IMPORTANT AS USING I WILL ALWAYS RETURN A VALUE OF THE SECOND PANEL.
                                CS_Button AddedButton = Instantiate(SpecialRollButtonPrefab, ButtonParentTransform[j].transform).GetComponent<CS_Button>();
                                string NewButtonValue = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial[i].Value;

                                AddedButton.SetText(string.Format("<b>{0}</b><br><size=18>({1})</size>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial[i].Name, _SpecialRollSetup[ReturnIndex].RollName));
                                AddedButton.onClick.AddListener(delegate
                                {
                                    ReturnAction?.Invoke(ReturnIndex, NewButtonValue);
                                });
                                // This only leaves the k loop, so a roll is added at most once per
                                // setup but can still appear under several setups.
                                break;
                            }
                        }
                    }
                }
            }

            CloseButton.onClick.AddListener(delegate { CancelAction?.Invoke(); });

            // A value of 1 scrolls the list to its top.
            SpecialRollScrollRect.verticalNormalizedPosition = 1;
        }
        #endregion

        #region Listeners ---------------------------------------------------------------------------------------
        #endregion

        #region Utility -----------------------------------------------------------------------------------------
        /// <summary>
        /// Pairs a button label with a rules roll setup. RollType must not be null, because the
        /// dialog reads its Value and SpecialRolls.
        /// </summary>
        public class SpecialRollSetup
        {
            public string RollName = null;
            public DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup RollType = null;

            public SpecialRollSetup(string _RollName, DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup _RollType)
            {
                RollName = _RollName;
                RollType = _RollType;
            }
        }
        #endregion
    }
}
