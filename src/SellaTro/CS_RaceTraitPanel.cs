/*
 * Shows one enhancement (race trait) entry on the character sheet and lets the player buff or
 * spend it. PopulatePanel stores the enhancement data, fills the header and uses line, and looks
 * up the description by name. Start wires the panel click to a modal that shows uses, description
 * and reference; for non-passive entries it adds buttons to set a temporary buff or spend a use.
 * Those buttons call UpdateEnhancement, which rewrites the uses line and stores the buff in the
 * enhancement's stack data: it adds the buff when it is non-zero and removes it at zero.
 * PopulatePanel must run before the first click, because the click handler dereferences
 * EnhancementData.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Panel for a single enhancement row; every handler reads the shared EnhancementData field.
    /// </summary>
    public class CS_RaceTraitPanel : BC_CharacterSheetPanel
    {
        /// <summary>
        /// Title label, which is also reused as the modal title.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI RaceTraitHeader = null;
        /// <summary>
        /// Uses line, written by both PopulatePanel and UpdateEnhancement.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI RaceTraitUses = null;
        /// <summary>
        /// Description holder; its GetOriginalText is appended to the modal body.
        /// </summary>
        [SerializeField]
        private CS_TMPLinkable RaceTraitDetail = null;
        /// <summary>
        /// Optional reference label; the modal only adds a reference line when this text is
        /// non-empty.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI RaceTraitReference = null;

        /// <summary>
        /// Assigned in PopulatePanel; stays null until then, so clicking an unpopulated panel
        /// throws.
        /// </summary>
        private DS_CharacterSingleJSON.DS_EnhancementData EnhancementData = null;

        /// <summary>
        /// Get up the panel
        /// </summary>
        void Start()
        {
            //Show the enhancement details
            PanelButton.onClick.AddListener( () =>
            {              
                // The buff is read once, when the modal opens. Every button lambda below captures
                // this local, so the buttons work from the value as of this click, not from a
                // fresh read.
                int _CurrentUseBuff = CS_StackingModule.GetStackValue( EnhancementData.EnhanceStackData, CS_StackingModule.ENUM_StackType.EnhanceUses );

                //Get the Details
                string EnhanceDetails = "";
                // The four cases are checked in order. Example: UsesLeft 1 and buff -1 sum to 0,
                // so the red "no uses" line shows; UsesLeft 2 and buff 3 show "USES LEFT: 2 BUFFED
                // TO: 5".
                if ( EnhancementData.IsPassive )
                    EnhanceDetails += "<size=26><color=green>PASSIVE ENHANCEMENT</color></size><br>";
                else if ( EnhancementData.UsesLeft + _CurrentUseBuff <= 0 )
                    EnhanceDetails += "<size=26><color=red>YOU HAVE NO USES LEFT</color></size><br>";
                else if ( _CurrentUseBuff == 0 )
                    EnhanceDetails += $"<size=26>USES LEFT: {EnhancementData.UsesLeft}</size><br>";
                else
                    EnhanceDetails += $"<size=26><color=green>USES LEFT: {EnhancementData.UsesLeft} BUFFED TO: {EnhancementData.UsesLeft + _CurrentUseBuff}</color></size><br>";


                // The description comes after the uses line, so the status always heads the modal
                // body.
                EnhanceDetails += RaceTraitDetail.GetOriginalText;

                //Add Reference
                if ( !string.IsNullOrEmpty( RaceTraitReference.text ) )
                    EnhanceDetails += $"<br><br><color=cyan>Reference: {RaceTraitReference.text}</color>";

                //Ask the user what to do
                ModalPanelDetails ModalPanelDetails = new ModalPanelDetails( RaceTraitHeader.text, EnhanceDetails );

                //Close Button
                ModalPanelDetails.CloseDetails = new EventButtonDetails( "", () =>
                {
                } );

                //Do not show the other buttons if passive
                if ( !EnhancementData.IsPassive )
                {
                    //Enhancement
                    ModalPanelDetails.Button1Details = new EventButtonDetails( "Buff Enhancement", () =>
                    {
                        //Get the value to add to stat
                        ModalPanelDetails<UnityAction<int>> _BuffPanelDetails = new ModalPanelDetails<UnityAction<int>>( 
                            "Temporary Enhancement Buff", $"Add a <color=yellow>{{0}}</color> buff or penalty to your enhancement?");
                        // Cancel ignores the chosen integer and changes nothing. The escaped {{0}}
                        // in the message above leaves a literal {0} token in the text.
                        _BuffPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>( "Cancel", ( _AdditionalValue ) =>
                        {

                        } );

                        // Remove Buff is only offered when a non-zero buff is stored, since there
                        // is nothing to clear otherwise.
                        if ( _CurrentUseBuff != 0 )
                        {
                            _BuffPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>( "Remove Buff", ( _AdditionalValue ) =>
                            {
                                // Passing zero makes UpdateEnhancement remove the EnhanceUses
                                // stack entry instead of adding one.
                                UpdateEnhancement( 0 );
                            } );
                        }

                    _BuffPanelDetails.Button3Details = new EventButtonDetails<UnityAction<int>>( "Set Buff Enhancement", ( _EnhancementBuff ) =>
                    {
                        // The integer picked in the dialog becomes the new buff; zero takes the
                        // same removal path as Remove Buff.
                        UpdateEnhancement( _EnhancementBuff );
                    } );

                        // Opens the integer dialog seeded with the current buff and passes bounds
                        // of -50 and 50.
                        CS_DialogModule.DialogController.GetQuickIntAdv( _BuffPanelDetails, _CurrentUseBuff, -50, 50 );

                    } );

                    //Use
                    if ( EnhancementData.UsesLeft + _CurrentUseBuff > 0 )
                    {
                        // Only offered when base uses plus buff is positive, matching the "no uses
                        // left" test above.
                        ModalPanelDetails.Button4Details = new EventButtonDetails( "Use Enhancement", () =>
                        {
                            // A positive buff is spent before base uses. Example: UsesLeft 2 and
                            // buff 1 leave the buff at 0 and UsesLeft at 2. With buff 0 or
                            // negative, UsesLeft drops instead: UsesLeft 3 and buff -1 give
                            // UsesLeft 2.
                            if ( _CurrentUseBuff > 0 )
                                _CurrentUseBuff--;
                            else
                                EnhancementData.UsesLeft--;

                            // Writes the possibly decremented buff back through the stack. When it
                            // reached zero, the stack entry is removed.
                            UpdateEnhancement( _CurrentUseBuff );
                            // Persists the changed UsesLeft, which is otherwise only changed in
                            // memory.
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();

                            // Confirms in the footer, since the modal closes without a visible
                            // change to the row beyond the uses line.
                            CS_DialogModule.DialogController.DisplayFooterMessage( $"<color=green>Enhancement: {EnhancementData.Name} was used successfully.</color>" );
                        } );
                    }
                }

                //Show Message
                CS_DialogModule.DialogController.AskQuestionScroller( ModalPanelDetails, false );
            } );

            //Nothing for now
            PanelButton.onLongPress.AddListener( () =>
            {
            } );
        }

        /// <summary>
        /// Get the data for the panel
        /// </summary>
        /// <param name="_EnhancementData"></param>
        public void PopulatePanel( DS_CharacterSingleJSON.DS_EnhancementData _EnhancementData )
        {
            //New data
            EnhancementData = _EnhancementData;

            //Get base modifier from any buffs
            int _CurrentUseBuff = CS_StackingModule.GetStackValue( EnhancementData.EnhanceStackData, CS_StackingModule.ENUM_StackType.EnhanceUses );

                //Name
                RaceTraitHeader.text = _EnhancementData.Name;

            //Uses
            if ( EnhancementData.IsPassive )
                RaceTraitUses.text = $"<color=green>PASSIVE ENHANCEMENT</color><br>";
            else if ( EnhancementData.UsesLeft + _CurrentUseBuff <= 0 )
                RaceTraitUses.text = $"<color=red>YOU HAVE NO USES LEFT</color><br>";
            else if ( _CurrentUseBuff == 0 )
                RaceTraitUses.text = $"USES LEFT: {EnhancementData.UsesLeft}<br>";
            else
                RaceTraitUses.text = $"<color=green>USES LEFT: {EnhancementData.UsesLeft} BUFFED TO: {EnhancementData.UsesLeft + _CurrentUseBuff}</color><br>";
            // Passive entries hide the uses line entirely, so the passive text written above is
            // not visible on the row. It is still shown in the modal.
            RaceTraitUses.gameObject.SetActive( !_EnhancementData.IsPassive );


            //Details
            RaceTraitDetail.SetText( CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName( _EnhancementData.Name )?.Description ?? "Description Not Found" );
        }

        /// <summary>
        /// Will update the curent
        /// </summary>
        private void UpdateEnhancement( int _EnhancementBuff )
        {
            //Get Details
            if ( EnhancementData.IsPassive )
                RaceTraitUses.text = $"<color=green>PASSIVE ENHANCEMENT</color></size><br>";
            else if ( EnhancementData.UsesLeft + _EnhancementBuff <= 0 )
                RaceTraitUses.text = $"<color=red>YOU HAVE NO USES LEFT</color></size><br>";
            else if ( _EnhancementBuff == 0 )
                RaceTraitUses.text = $"USES LEFT: {EnhancementData.UsesLeft}<br>";
            else
                RaceTraitUses.text = $"<color=green>USES LEFT: {EnhancementData.UsesLeft} BUFFED TO: {EnhancementData.UsesLeft + _EnhancementBuff}</color><br>";

            //Save Changes
            if ( _EnhancementBuff != 0 )
                CS_StackingModule.AddToStack( EnhancementData.EnhanceStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList,
                    CS_StackingModule.ENUM_StackType.EnhanceUses, "", _EnhancementBuff );
            else
                CS_StackingModule.RemoveFromStack( EnhancementData.EnhanceStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList,
                    CS_StackingModule.ENUM_StackType.EnhanceUses, "" );

            //If playing a character, build the values for the clients
            if ( CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character )
                if ( CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0 )
                {
                    CS_ConnectedInstructionData _Data = new CS_ConnectedInstructionData()
                    {
                        NetworkID = TNet.TNManager.playerID,
                        CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID,
                        CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID,

                        IntArray = new int[2] { 7, _EnhancementBuff },
                        StringArray = new string[2] { "", "" },
                        BoolArray = new bool[1],
                    };
                }
        }
    }
}
