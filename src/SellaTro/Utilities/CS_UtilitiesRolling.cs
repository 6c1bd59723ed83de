#region Using
using System.Collections;
using System.Collections.Generic;
using SellaTro.Dice;
using UnityEngine;
using UnityEngine.Events;
#endregion
namespace SellaTro.Utilities
{
    /// <summary>
    /// Rolls dice phrases on the global dice tray and shows the outcome through the dialog module.
    /// Keeps one live instance in the scene, reachable through UtilitiesRollingInstance; later
    /// copies remove themselves.
    /// </summary>
    public class CS_UtilitiesRolling : MonoBehaviour
    {
        #region Variables

        public static CS_UtilitiesRolling UtilitiesRollingInstance;

        /// <summary>
        /// Physical dice need the tray's dice prefabs and physics; without them every die is
        /// rolled by the random service.
        /// </summary>
        [SerializeField] private CS_DiceTray.ENUM_RollPhysicalType RollPhysicalType = CS_DiceTray.ENUM_RollPhysicalType.NoPhysicalDice;

        private string LastDicePhrase = "";

        #endregion

        #region Methods

        private void Awake()
        {
            if (UtilitiesRollingInstance == null)
                UtilitiesRollingInstance = this;
            else if (UtilitiesRollingInstance != this)
                Destroy(gameObject);
        }

        /// <summary>
        /// Rolls _Dice and hands (total, reason, header, breakdown) to _Callback. The reason is
        /// _RollName when _RetValIsReason is set, otherwise the phrase. _ShowBooleanDialog shows the
        /// outcome in a dialog that must be acknowledged (with a button to change the total when
        /// _AllowModifyRoll is set) and calls back on acknowledgement; otherwise _DisplayResponse
        /// shows it as a footer message and the call back is immediate. _SpecialSuccess marks a
        /// single kept die showing its highest face. An invalid phrase, or no dice tray, is
        /// reported and calls back with a total of 0.
        /// </summary>
        public void DoRoll(string _RollName, string _Dice, bool _SpecialSuccess = false, bool _AllowModifyRoll = false, bool _RetValIsReason = false,
            bool _ShowBooleanDialog = false, bool _DisplayResponse = true, UnityAction<int, string, string, string> _Callback = null)
        {
            StartCoroutine(PerformRoll(_RollName, _Dice, _SpecialSuccess, _AllowModifyRoll, _RetValIsReason ? _RollName : _Dice, _ShowBooleanDialog, _DisplayResponse, _Callback));
        }

        /// <summary>
        /// Offers to roll _Dice here or to take the result of a roll made at the table; a typed
        /// result is handed back as it is. _IsPublic is not used by this module.
        /// </summary>
        public void DoRollWithManualInput(string _RollName, string _Dice, bool _SpecialSuccess, bool _ShowBooleanDialog, bool _DisplayResponse, bool _IsPublic, UnityAction<int, string, string, string> _Callback)
        {
            ModalPanelDetails<UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<int>>(_RollName, $"Roll {_Dice} now, or enter the result rolled at the table.");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Roll", (_Entered) => { DoRoll(_RollName, _Dice, _SpecialSuccess, false, true, _ShowBooleanDialog, _DisplayResponse, _Callback); });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Enter Result", (_Entered) => { _Callback?.Invoke(_Entered, _RollName, $"<style=GMGold>Entered <b>{_Entered}</b></style>", ""); });
            CS_DialogModule.DialogController.GetQuickIntAdv(_ModalPanelDetails, 0);
        }

        /// <summary>
        /// Asks for a dice phrase (starting from the last one used) and rolls it, showing the
        /// outcome in a dialog.
        /// </summary>
        public void OpenDiceRollingDialog(string _Title, bool _SpecialSuccess, bool _AllowModifyRoll, bool _RetValIsReason)
        {
            new CS_DiceParser.PhraseValidator().GetDiceString(LastDicePhrase, "Roll", (_Phrase) =>
            {
                if (_Phrase == null) return;
                LastDicePhrase = _Phrase;
                DoRoll(_Title, _Phrase, _SpecialSuccess, _AllowModifyRoll, _RetValIsReason, true, false);
            });
        }

        private IEnumerator PerformRoll(string _RollName, string _Dice, bool _SpecialSuccess, bool _AllowModifyRoll, string _Reason, bool _ShowBooleanDialog, bool _DisplayResponse, UnityAction<int, string, string, string> _Callback)
        {
            List<CS_DiceParser.PhraseValidator> _Parsed = new CS_DiceParser().RollNew(_Dice);
            CS_DiceTray _DiceTray = CS_GlobalCanvas.GlobalCanvasInstance != null ? CS_GlobalCanvas.GlobalCanvasInstance.DiceTray : null;
            if (_Parsed.Count == 0 || _DiceTray == null)
            {
                string _Problem = _DiceTray == null ? "Dice Box not assigned" : $"\"{_Dice}\" is not a dice phrase.";
                CS_DebugModule.Warning($"{_RollName}: {_Problem}");
                CS_DialogModule.DialogController.DisplayInformationBox(_RollName, _Problem);
                _Callback?.Invoke(0, _Reason, _Problem, "");
                yield break;
            }

            // The tray drops a request made while it is rolling, so this one waits its turn.
            while (_DiceTray.RollIngInProgress) yield return null;

            string _Breakdown = "";
            CS_DiceParser.DiceResults[] _Results = null;
            bool _SuppressTotal = false;
            yield return _DiceTray.PerformDiceRoll(RollPhysicalType, _Dice, (_Label, _Display, _DiceResults, _Suppress) =>
            {
                _Breakdown = _Display;
                _Results = _DiceResults;
                _SuppressTotal = _Suppress;
            });

            _DiceTray.GetDisplayResultsHeader(_Results, !_SuppressTotal, out string _Header, out int _Total);

            // Kept dice of the first dice term: e.g. "2d20kh1" keeps one, so a 20 on it counts.
            int _First = _Parsed.FindIndex(x => x.Dice > 0);
            int _Kept = _Parsed[_First].Qty;
            if (_Parsed[_First].KeepHighest > 0) _Kept = Mathf.Min(_Kept, _Parsed[_First].KeepHighest);
            if (_Parsed[_First].KeepLowest > 0) _Kept = Mathf.Min(_Kept, _Parsed[_First].KeepLowest);
            _Kept -= _Parsed[_First].RemoveHighest + _Parsed[_First].RemoveLowest;
            if (_SpecialSuccess && _Kept == 1 && _Results[_First].Results == _Parsed[_First].Dice) _Header += "<br><style=GMGold><b>SPECIAL SUCCESS!</b></style>";

            UnityAction<int> _Finish = (_FinalTotal) => { _Callback?.Invoke(_FinalTotal, _Reason, _Header, _Breakdown); };
            if (_ShowBooleanDialog)
            {
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails(_RollName, $"{_Header}<br>{_Breakdown}");
                _ModalPanelDetails.Button1Details = new EventButtonDetails("OK", () => { _Finish(_Total); }, true);
                if (_AllowModifyRoll)
                {
                    _ModalPanelDetails.Button2Details = new EventButtonDetails("Modify", () =>
                    {
                        ModalPanelDetails<UnityAction<int>> _ModifyDetails = new ModalPanelDetails<UnityAction<int>>(_RollName, $"Change the total of {_Total} to:");
                        _ModifyDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Keep Roll", (_) => { _Finish(_Total); });
                        _ModifyDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change", (_NewTotal) => { _Finish(_NewTotal); });
                        CS_DialogModule.DialogController.GetQuickIntAdv(_ModifyDetails, _Total);
                    });
                }
                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
            }
            else
            {
                if (_DisplayResponse) CS_DialogModule.DialogController.DisplayFooterMessage($"{_RollName}<br>{_Header}");
                _Finish(_Total);
            }
        }

        #endregion
    }
}
