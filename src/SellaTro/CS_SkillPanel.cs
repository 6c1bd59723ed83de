/*
 * Shows one skill row. It lets the player roll a check, roll special variants, and set a temporary
 * buff or penalty. A click opens an integer dialog with the skill description and the current
 * buff, offering Roll Check, Remove Buff and Save Buff. A long press opens a special-roll selector
 * for the same check. SetNewSkillValue recomputes the displayed modifier from the skill value plus
 * the buff and colours it. It then stores or removes the buff in the active character's stack data
 * under SkillStatsData.Lookup and, when playing a character with connected players, sends the
 * change through SendStackChangeByPlayer. SkillStatsData, SkillName and SkillIndex are read by the
 * handlers but never assigned in this class.
 */
using SellaTro.Data;
using SellaTro.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Panel for one skill; every value shown comes from the active character at the moment of the
    /// click.
    /// </summary>
    public class CS_SkillPanel : BC_CharacterSheetPanel
    {
        /// <summary>
        /// Skill label; its text also builds the dialog title and the roll names.
        /// </summary>
        [SerializeField]
        internal TextMeshProUGUI SkillText = null;
        /// <summary>
        /// Displayed modifier, rewritten and coloured by SetNewSkillValue.
        /// </summary>
        [SerializeField]
        internal TextMeshProUGUI SkillModifier = null;
        /// <summary>
        /// Its plain text is compared against "PROFICIENT" and "DISADVANTAGE" to pick the notes in
        /// the dialog.
        /// </summary>
        [SerializeField]
        internal TextMeshProUGUI SkillProficiency = null;

        /// <summary>
        /// Help text appended at the end of the skill details in the dialog.
        /// </summary>
        [SerializeField]
        [TextArea]
        internal string SkillHelp;

        /// <summary>
        /// Its Lookup is the key for this skill's buff in the stack data, used by every read, write
        /// and network message.
        /// </summary>
        internal DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData SkillStatsData = null;
        /// <summary>
        /// Shown in the "based skill" line of the description.
        /// </summary>
        internal string SkillName;
        /// <summary>
        /// Index into the active character's SkillData; the base value and proficiency are read
        /// from it.
        /// </summary>
        internal int SkillIndex;

        /// <summary>
        /// Listeners are only attached when PanelButton is set, so a panel without a button stays
        /// inert.
        /// </summary>
        void Start()
        {
            if ( PanelButton != null )
            {
                //Show the skill details
                PanelButton.onClick.AddListener( () =>
                {
                    //Get base modifier from any buffs
                    int _CurrentBuff = CS_StackingModule.GetStackValue( CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData,
                        CS_StackingModule.ENUM_StackType.Skill, SkillStatsData.Lookup );

                    //Get a Skill Description
                    string SkillDetails = "";
                    // The label text is uppercased and trimmed before comparing, so " proficient "
                    // matches. At most one of this note and the next can apply.
                    string _Proficiency = ( CS_GeneralExtensions.GetPlainText( SkillProficiency ).ToUpper().Trim() == "PROFICIENT" ) ? "\n<b><color=green>You are proficient in this skill</color></b>" : "";
                    // Uses the same normalisation as the proficiency check, giving the red
                    // disadvantage note.
                    string _Disadvantage = ( CS_GeneralExtensions.GetPlainText( SkillProficiency ).ToUpper().Trim() == "DISADVANTAGE" ) ? "\n<b><color=red>You are at a disadvantage with this skill</color></b>" : "";

                    // The modifier text here is the label as displayed, so it already includes any
                    // saved buff.
                    SkillDetails = $"This is a <b><u>{SkillName}</u></b> based skill\n" +
                        $"You get {SkillModifier.text} to all {SkillText.text} skill checks{_Proficiency}{_Disadvantage}\n\n{SkillHelp}";

                    //Ask the user what to do
                    ModalPanelDetails<UnityAction<int>> ModalPanelDetails = new ModalPanelDetails<UnityAction<int>>( $"{SkillText.text.ToUpper()} Skill",
                        $"Add a <color=yellow>{{0}}</color> buff or penalty to your skill stat?\n\n{SkillDetails}" );
                    // Closing ignores the typed value and saves nothing.
                    ModalPanelDetails.CloseDetails = new EventButtonDetails<UnityAction<int>>( "", ( _AdditionalValue ) =>
                    {
                    } );

                    // Uses the buff captured at click time, not the value typed in the dialog. The
                    // roll string is the dice text from RollsMain[3] followed by the signed
                    // modifier from GetAbilitySkillModifier.
                    ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>( "Roll Check", ( _AdditionalValue ) =>
                    {
                        //Roll the check with the current buff
                        CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll( $"{SkillText.text} Check",
                              $"{CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[3].Value}{CS_CoreRulesModule.GetIntWithPlusMinusPrefix( CS_CoreRulesModule.GetAbilitySkillModifier(
                                  CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[SkillIndex].Value + _CurrentBuff,
                                  CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus,
                                  CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[SkillIndex].IsProficient ) )}" );
                    } );

                    // Remove Buff only appears when a non-zero buff is stored.
                    if ( _CurrentBuff != 0 )
                    {
                        // Clearing goes through SetNewSkillValue with zero, which removes the
                        // stack entry and refreshes the label.
                        ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>( "Remove Buff", ( _AdditionalValue ) =>
                        {
                            SetNewSkillValue( 0 );
                        } );
                    }

                    //Set a buff
                    ModalPanelDetails.Button3Details = new EventButtonDetails<UnityAction<int>>( "Save Buff", ( _AdditionalValue ) =>
                    {
                        // The typed value replaces the displayed buff; zero takes the same path as
                        // Remove Buff.
                        SetNewSkillValue( _AdditionalValue );
                    } );

                    // Seeds the dialog with the current buff and passes bounds of -50 and 50.
                    CS_DialogModule.DialogController.GetQuickIntAdv( ModalPanelDetails, _CurrentBuff, -50, 50 );
                } );

                //Roll Special
                PanelButton.onLongPress.AddListener( () =>
                {
                    //Show Alert
                    CS_SpecialRollSelection _SpecialRollDialog = Instantiate( CS_GlobalCache.GlobalCacheInstance.SpecialRollsPrefab, CS_DialogGameModule.DialogController.gameObject.transform ).GetComponent<CS_SpecialRollSelection>();

                    // Holds a single entry, so the _Type index the callback receives can only be
                    // 0.
                    CS_SpecialRollSelection.SpecialRollSetup[] _SpecialRollSetup = new CS_SpecialRollSelection.SpecialRollSetup[1];
                    // Uses the same RollsMain[3] entry as the plain Roll Check.
                    _SpecialRollSetup[0] = new CS_SpecialRollSelection.SpecialRollSetup( $"{SkillText.text} Check",
                        CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[3] );

                    // The first callback rolls and the second cancels; each one destroys the
                    // dialog instance created for this long press.
                    _SpecialRollDialog.SetUpSpecialRollsDialog( $"{SkillText.text} Special Rolls", _SpecialRollSetup,
                        ( _Type, _Dice ) =>
                        {
                            //Roll with the current buff
                            int _ModifierToAdd = CS_StackingModule.GetStackValue( CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData,
                                CS_StackingModule.ENUM_StackType.Skill, SkillStatsData.Lookup );
                            // The buff is re-read from the stack at roll time, then combined with
                            // the skill value and proficiency, just like the click path.
                            _ModifierToAdd = CS_CoreRulesModule.GetAbilitySkillModifier( CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[SkillIndex].Value + _ModifierToAdd,
                                  CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus,
                                  CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[SkillIndex].IsProficient );

                            // The chosen dice text is concatenated with the plus- or
                            // minus-prefixed modifier.
                            CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll( _SpecialRollSetup[_Type].RollName, _Dice + CS_CoreRulesModule.GetIntWithPlusMinusPrefix( _ModifierToAdd ) );

                            // Destroyed after rolling, because each long press instantiates a new
                            // selector.
                            Destroy( _SpecialRollDialog.gameObject );
                        }, () =>
                        {
                            // The cancel path cleans up the same way as the roll path.
                            Destroy( _SpecialRollDialog.gameObject );
                        } );

                } );
            }
        }

        /// <summary>
        /// Set New Skill Value
        /// </summary>
        private void SetNewSkillValue( int _AdditionalValue )
        {
            // Only the display adds the buff to SkillData[SkillIndex].Value; the stored skill
            // value itself is not modified. The buff lives only in the stack. The label is then
            // wrapped in green for a positive buff, red for a negative one, and left uncoloured at
            // zero.
            SkillModifier.text = $"{CS_CoreRulesModule.GetAbilitySkillModifierDisplay( CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[SkillIndex].Value + _AdditionalValue,
           CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus,
           CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[SkillIndex].IsProficient )}";

            //Color
            if ( _AdditionalValue > 0 )
                SkillModifier.text = $"<color=green>{SkillModifier.text}</color>";
            else if ( _AdditionalValue < 0 )
                SkillModifier.text = $"<color=red>{SkillModifier.text}</color>";

            //Save Changes
            if ( _AdditionalValue != 0 )
                CS_StackingModule.AddToStack( CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList,
                    CS_StackingModule.ENUM_StackType.Skill, SkillStatsData.Lookup, _AdditionalValue, false );
            else
                CS_StackingModule.RemoveFromStack( CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList,
                    CS_StackingModule.ENUM_StackType.Skill, SkillStatsData.Lookup );

            //If playing a character, send the values to the clients
            if ( CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character )
                if ( CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0 )
                {
                    // The payload carries the code 9 and the buff in IntArray, and the skill
                    // lookup in StringArray.
                    CS_ConnectedInstructionData _Data = new CS_ConnectedInstructionData()
                    {
                        NetworkID = TNet.TNManager.playerID,
                        CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID,
                        CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID,

                        IntArray = new int[2] { 9, _AdditionalValue },
                        StringArray = new string[2] { SkillStatsData.Lookup, "" },
                        BoolArray = new bool[1],
                    };

                    // Inside this branch the mode is Character, so the CampaignPlayerCharacter
                    // comparison passes false.
                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendStackChangeByPlayer( _Data, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter );
                }
        }
    }
}
