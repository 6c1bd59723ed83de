/*
 * Shows a quantity-change dialog for one class's hit dice, where a toggle picks between editing
 * the dice remaining and the permanent maximum. The four-argument DisplayDialog stores the stat
 * panel, the callback and the class data before delegating. ClassesData must be set first, because
 * SetStartingValues and RefreshDetails read it. Switching the toggle undoes the value, re-seeds
 * the start from the chosen mode and redraws. The save step writes the value, refreshes the label
 * and portrait, sends the change for player sheets, saves locally except on campaign player sheets
 * and then calls Finished.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace SellaTro
{
  public class CS_HDChange : BC_SimpleQtyChange
  {
    #region "Variables"
    [Header("Hit Dice Change Specific")]
    [SerializeField] Toggle ChangeMaxHitDice = null;
    CS_MainStatPanel MainStatPanel;
    UnityEngine.Events.UnityAction Finished;
    Data.DS_CharacterSingleJSON.DS_ClassesData ClassesData = null;
    #endregion
    #region "Dialog Start"
    protected override void Start()
    {
      // The rules-reference attribute name at index 16 supplies the term used in the toggle label,
      // the header and the description.
      ChangeMaxHitDice.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("Change {0} Max?", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16]);
      // Added once in Start rather than on each display, so the listener does not stack.
      ChangeMaxHitDice.onValueChanged.AddListener(delegate (bool x) { ChangeHitDiceMaxOnChange(x); });
      base.Start();
      RefreshDetails();
    }
    #endregion
    #region "Overrides"
    protected override void RefreshDetails()
    {
      // Max mode clamps only below; with a max of 5, an entry of 7 stays 7 and shows as green 2.
      // Remaining mode clamps to [0, HitDiceMax], so 7 becomes 5.
      if (ChangeMaxHitDice.isOn)
      {
        NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue);
        DialogHeader.text = string.Format("{0} MAX {1} CHANGE", ClassesData.Name, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16]);
        DescriptionFormat = ("You are changing the permenant Maximum " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16] + " from:\n<color=yellow>{0}</color> to <color=yellow>{1}</color> (<color={2}>{3}</color>)");
        // The "from" figure is read from ClassesData, while the difference is measured against
        // OriginalValue.
        DialogDescription.SetText(string.Format(DescriptionFormat, ClassesData.HitDiceMax, NewValue, (NewValue - OriginalValue) < 0 ? "red" : "green", (NewValue - OriginalValue)));
      }
      else
      {
        NewValue = Mathf.Clamp(NewValue, 0, ClassesData.HitDiceMax);
        DialogHeader.text = string.Format("{0} {1} CHANGE", ClassesData.Name, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16]);
        DescriptionFormat = ("You are changing the " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16] + " from:\n<color=yellow>{0}</color> to <color=yellow>{1}</color> (<color={2}>{3}</color>)");
        DialogDescription.SetText(string.Format(DescriptionFormat, ClassesData.HitDiceLeft, NewValue, (NewValue - OriginalValue) < 0 ? "red" : "green", (NewValue - OriginalValue)));
      }
    }

    public override void DisplayDialog(TextMeshProUGUI _Label)
    {
      // The base display runs first, then the value is undone and the text is redrawn with the
      // class data already stored.
      base.DisplayDialog(_Label);
      UndoValue();
      RefreshDetails();
    }

    public void DisplayDialog(TextMeshProUGUI _Label, CS_MainStatPanel _MainStatPanel, UnityEngine.Events.UnityAction _Finished, Data.DS_CharacterSingleJSON.DS_ClassesData _ClassesData)
    {
      MainStatPanel = _MainStatPanel;
      Finished = _Finished;
      ClassesData = _ClassesData;
      DisplayDialog(_Label);
    }

    protected override void DoSpecificSaves()
    {
      Data.DS_CharacterSingleJSON.DS_HitStatData HitStat = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats;
      if (ChangeMaxHitDice.isOn)
      {
        NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue);
        ClassesData.HitDiceMax = NewValue;
        // Lowering the max pulls the remaining count down with it. For example, with a max of 6
        // and 5 left, a new max of 4 leaves 4 left.
        if (ClassesData.HitDiceMax < ClassesData.HitDiceLeft)
          ClassesData.HitDiceLeft = ClassesData.HitDiceMax;
      }
      else
      {
        NewValue = Mathf.Clamp(NewValue, 0, ClassesData.HitDiceMax);
        ClassesData.HitDiceLeft = NewValue;
      }
      // REFRESH THE LABEL LINKED IF ONE
      LabelToChange.text = CS_CharacterSheetModule.GetHDDisplayFormat(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, true);
      // REFRESH PORTRAIT
      if (MainStatPanel.CharacterSheetPortrait != null)
        MainStatPanel.CharacterSheetPortrait.SetPortraitStatus();
      // Plain and campaign player character sheets send the change; the second argument flags
      // the campaign case.
      if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character || CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
        if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
        {
          CS_ConnectedInstructionData ToSend = new CS_ConnectedInstructionData();
          ToSend.NetworkID = TNet.TNManager.playerID;
          ToSend.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
          ToSend.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
          ToSend.StringArray = new string[] { ClassesData.Name };
          ToSend.IntArray = new int[] { ClassesData.HitDiceLeft, ClassesData.HitDiceMax };
          CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendHitDiceChangeByPlayer(ToSend, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
        }
      // Campaign player sheets skip the local save; the other modes save after any send.
      if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
      // Finished may be null, so it is invoked conditionally.
      Finished?.Invoke();
    }
    void ChangeHitDiceMaxOnChange(bool _NewCheck)
    {
      // A change while the toggle is not interactable leaves the value and the text untouched.
      if (!ChangeMaxHitDice.interactable)
        return;
      // Turning off zero-defaulting makes editing start from the stored count; for example,
      // switching to max mode with a max of 6 starts at 6.
      DefaultNewValueToZero = false;
      UndoValue();
      SetStartingValues();
      RefreshDetails();
    }
    protected override void SetStartingValues()
    {
      // The toggle picks which stored count becomes OriginalValue, and NewValue starts there
      // unless zero-defaulting is set.
      if (ChangeMaxHitDice.isOn)
        OriginalValue = ClassesData.HitDiceMax;
      else
        OriginalValue = ClassesData.HitDiceLeft;
      NewValue = (DefaultNewValueToZero ? 0 : OriginalValue);
    }
    #endregion
  }
}
