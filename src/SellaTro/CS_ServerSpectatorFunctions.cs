/*
 * Relays spectator display events over TNet. Most public sender methods run on the sending side:
 * they serialise an instruction message once with GenerateData where there is one, then call
 * tno.Send by method name to every connected player whose ClientType is SpectatorDevice. The
 * matching underscored handler runs on the receiving device, rebuilds the message with GetData and
 * forwards it to the SpectatorLayout or the lobby. A single instance is kept in a static field set
 * in Awake. Every method on both sides checks IsListening first, so turning it off both mutes
 * outgoing messages and ignores incoming ones.
 */
using UnityEngine;

using TNet;

using SellaTro.Data;

using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    [RequireComponent(typeof(TNObject))]
    public class CS_ServerSpectatorFunctions : TNBehaviour
    {
        /// <summary>
        /// Gate checked at the top of every sender and receiver in this class; false makes each of
        /// them return at once, before any logging.
        /// </summary>
        public bool IsListening = true;

        /// <summary>
        /// Layout that the receiving handlers drive; each handler that uses it checks for null, so
        /// a device without a layout still logs messages but shows nothing.
        /// </summary>
        public CS_SpectatorLayout SpectatorLayout = null;

        /// <summary>
        /// Shared instance set by the first Awake; later copies destroy themselves.
        /// </summary>
        public static CS_ServerSpectatorFunctions ServerSpectatorFunctionsInstance;





        /// <summary>
        /// Calls the base Awake first so the TNBehaviour setup still runs, then keeps only the
        /// first instance: any later copy destroys its whole GameObject, not just this component,
        /// so nothing else should share that object.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (ServerSpectatorFunctionsInstance == null)
                ServerSpectatorFunctionsInstance = this;
            else if (ServerSpectatorFunctionsInstance != this)
                Destroy(gameObject);
        }





        /// <summary>
        /// Receiving end of SendRefreshSpectator; both byte arrays go unchanged to ReloadTheLayout,
        /// and their format is not inspected here.
        /// </summary>
        [RFC]
        private void _TNSendRefreshSpectator(byte[] _PlayerListData, byte[] _CampaignData)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Send Refresh Spectator");

            if (SpectatorLayout != null)
                SpectatorLayout.ReloadTheLayout(_PlayerListData, _CampaignData);
        }



        /// <summary>
        /// Sends the same two arrays separately to each spectator device found in
        /// ConnectedPlayersList; with no spectators connected it only logs. The RFC name string
        /// must match the handler's method name, because TNet looks the handler up by that name.
        /// </summary>
        public void SendRefreshSpectator(byte[] _PlayerListData, byte[] _CampaignData)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Refresh Spectator Sent");

            foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                if (_NetworkPlayer.ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNSendRefreshSpectator", _NetworkPlayer.NetworkID, _PlayerListData, _CampaignData);
        }





        /// <summary>
        /// Receiving end of EncounterSpectatorEngineOpen; decodes the bytes back into a
        /// CS_ConnectedInstructionData with GetData.
        /// </summary>
        [RFC]
        private void _TNEncounterSpectatorEngineOpen(byte[] _InstructionData)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Open Encounter Spectator Engine Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);
        }



        /// <summary>
        /// Serialises the message once before the loop, so every spectator receives the same byte
        /// array; the message must not be null, since GenerateData is called on it directly.
        /// </summary>
        public void EncounterSpectatorEngineOpen(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Open Encounter Spectator Engine Sent (GM)");

            byte[] _Data = _ConnectedInstructionMessage.GenerateData();

            // The list is reached through the shared GlobalNetworkingInstance on every pass, so
            // that instance must exist before any sender here runs.
            for (int _CheckSpectators = 0; _CheckSpectators < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; _CheckSpectators++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNEncounterSpectatorEngineOpen", CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].NetworkID, _Data);
        }





        /// <summary>
        /// Receiving counterpart of EncounterSpectatorEngineClose; it takes no data and only logs.
        /// </summary>
        private void _TNEncounterSpectatorEngineClose()
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Close Encounter Spectator Engine Received (GM)");
        }



        /// <summary>
        /// Sends a parameterless close call to every spectator device, named to match
        /// _TNEncounterSpectatorEngineClose.
        /// </summary>
        public void EncounterSpectatorEngineClose()
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Close Encounter Spectator Engine Sent (GM)");

            for (int _CheckSpectators = 0; _CheckSpectators < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; _CheckSpectators++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNEncounterSpectatorEngineClose", CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].NetworkID);
        }





        /// <summary>
        /// Receiving end of a turn change: decodes the instruction and asks the layout to maximise
        /// the character named by CharacterUniqueID. Decoding is skipped entirely when there is no
        /// layout.
        /// </summary>
        [RFC]
        private void _TNSendEncounterTurnChangeByGM(byte[] _InstructionData)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Send Encounter Turn Change Received (GM)");

            if (SpectatorLayout != null)
            {
                CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
                _ConnectedInstructionMessage.GetData(_InstructionData);

                SpectatorLayout.MaximiseCharacter(_ConnectedInstructionMessage.CharacterUniqueID);
            }
        }



        /// <summary>
        /// Receiving end of the null-message branch of SendEncounterTurnChangeByGM; closes the
        /// layout's info panel if a layout exists.
        /// </summary>
        [RFC]
        private void _TNSendEncounterCloseInfoByGM()
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Send Close Info Panel Received (GM)");

            if (SpectatorLayout != null)
            {
                SpectatorLayout.CloseInfoPanel();
            }
        }


        /// <summary>
        /// One entry point for two messages. With no argument (the default null), every spectator
        /// gets the close-info-panel call with no data. Otherwise the message is serialised once
        /// and sent as a turn change. Example: passing a message for character X makes each
        /// spectator maximise X, while passing nothing closes their info panels.
        /// </summary>
        public void SendEncounterTurnChangeByGM(CS_ConnectedInstructionData _ConnectedInstructionMessage = null)
        {
            if (!IsListening)
                return;


            if(_ConnectedInstructionMessage == null)
            {
                CS_DebugModule.NetworkInfo("Send Close Info Panel Sent (GM)");

                foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                    if (_NetworkPlayer.ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                        tno.Send("_TNSendEncounterCloseInfoByGM", _NetworkPlayer.NetworkID);
            }
            else
            {
                CS_DebugModule.NetworkInfo("Send Encounter Turn Change Sent (GM)");

                byte[] _Data = _ConnectedInstructionMessage.GenerateData();

                foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                    if (_NetworkPlayer.ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                        tno.Send("_TNSendEncounterTurnChangeByGM", _NetworkPlayer.NetworkID, _Data);
            }
        }





        /// <summary>
        /// Receiving end of ExperienceSpectatorEngineOpen; decodes the bytes with GetData,
        /// following the same pattern as the encounter open handler.
        /// </summary>
        [RFC]
        private void _TNExperienceSpectatorEngineOpen(byte[] _InstructionData)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Open Experience Spectator Engine Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);
        }



        /// <summary>
        /// Same broadcast as EncounterSpectatorEngineOpen but aimed at
        /// _TNExperienceSpectatorEngineOpen; the message is serialised once and must not be null.
        /// </summary>
        public void ExperienceSpectatorEngineOpen(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Open Experience Spectator Engine Sent (GM)");

            byte[] _Data = _ConnectedInstructionMessage.GenerateData();

            for (int _CheckSpectators = 0; _CheckSpectators < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; _CheckSpectators++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNExperienceSpectatorEngineOpen", CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].NetworkID, _Data);
        }





        /// <summary>
        /// Receiving counterpart of ExperienceSpectatorEngineClose; takes no data and only logs.
        /// </summary>
        private void _TNExperienceSpectatorEngineClose()
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Close Experience Spectator Engine Received (GM)");
        }



        /// <summary>
        /// Sends the parameterless experience close call to each spectator device.
        /// </summary>
        public void ExperienceSpectatorEngineClose()
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Close Experience Spectator Engine Sent (GM)");

            for (int _CheckSpectators = 0; _CheckSpectators < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; _CheckSpectators++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNExperienceSpectatorEngineClose", CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].NetworkID);
        }



        /// <summary>
        /// Receiving counterpart of ExperienceSpectatorEngineMove; the direction arrives as
        /// _MoveNext and the method logs.
        /// </summary>
        private void _TNExperienceSpectatorEngineMove(bool _MoveNext)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Move Current Experience Spectator Engine Received (GM)");
        }



        /// <summary>
        /// Forwards the _MoveNext flag unchanged to each spectator device; the boolean is the only
        /// payload.
        /// </summary>
        public void ExperienceSpectatorEngineMove(bool _MoveNext)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Move Current Experience Spectator Engine Sent (GM)");

            for (int _CheckSpectators = 0; _CheckSpectators < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; _CheckSpectators++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNExperienceSpectatorEngineMove", CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].NetworkID, _MoveNext);
        }





        /// <summary>
        /// Receiving end of LootSpectatorEngineOpen; decodes the bytes back into an instruction
        /// message with GetData.
        /// </summary>
        [RFC]
        private void _TNLootSpectatorEngineOpen(byte[] _InstructionData)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Open Loot Spectator Engine Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);
        }



        /// <summary>
        /// Loot variant of the open broadcast: it serialises once and sends to each spectator
        /// device. A null message throws before anything is sent.
        /// </summary>
        public void LootSpectatorEngineOpen(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Open Loot Spectator Engine Sent (GM)");

            byte[] _Data = _ConnectedInstructionMessage.GenerateData();

            for (int _CheckSpectators = 0; _CheckSpectators < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; _CheckSpectators++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNLootSpectatorEngineOpen", CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].NetworkID, _Data);
        }





        /// <summary>
        /// Receiving counterpart of LootSpectatorEngineClose; no payload, logs only.
        /// </summary>
        private void _TNLootSpectatorEngineClose()
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Close Loot Spectator Engine Received (GM)");
        }



        /// <summary>
        /// Sends the parameterless loot close call to each spectator device.
        /// </summary>
        public void LootSpectatorEngineClose()
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Close Loot Spectator Engine Sent (GM)");

            for (int _CheckSpectators = 0; _CheckSpectators < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; _CheckSpectators++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNLootSpectatorEngineClose", CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].NetworkID);
        }



        /// <summary>
        /// Receiving counterpart of LootSpectatorEngineMove; takes the direction flag and logs.
        /// </summary>
        private void _TNLootSpectatorEngineMove(bool _MoveNext)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Move Current Loot Spectator Engine Received (GM)");
        }



        /// <summary>
        /// Forwards the _MoveNext flag unchanged to each spectator device for the loot view.
        /// </summary>
        public void LootSpectatorEngineMove(bool _MoveNext)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Move Current Loot Spectator Engine Sent (GM)");

            for (int _CheckSpectators = 0; _CheckSpectators < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; _CheckSpectators++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                    tno.Send("_TNLootSpectatorEngineMove", CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[_CheckSpectators].NetworkID, _MoveNext);
        }





        /// <summary>
        /// Public receiving handler for animation events. The display type travels as an int and is
        /// cast back to ENUM_HitDisplayType here, so sender and receiver must agree on that enum's
        /// values. The message defaults to empty when omitted, and decoding happens only when a
        /// layout exists.
        /// </summary>
        [RFC]
        public void TNSendSpectatorAnimationEvent(byte[] _InstructionData, int _DisplayType, int _DisplayValue, string _DisplayMessage = "")
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Spectator Animation Event Received (Any)");

            if (SpectatorLayout != null)
            {
                CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
                _ConnectedInstructionMessage.GetData(_InstructionData);

                SpectatorLayout.PlayAnimationForCharacter(_ConnectedInstructionMessage.CharacterUniqueID, (CS_GlobalCollections.ENUM_HitDisplayType)_DisplayType, _DisplayValue, _DisplayMessage);
            }
        }



        /// <summary>
        /// Unlike the other broadcasts, this one goes first to the host through Target.Host and
        /// then to every entry in ConnectedPlayersList, whatever its ClientType. Example: with the
        /// host plus a list of three players, there are four sends, one to the host and one per
        /// listed player. If the host also appears in the list, it gets one send from each path.
        /// </summary>
        public void SendSpectatorAnimationEvent(CS_ConnectedInstructionData _ConnectedInstructionMessage, int _DisplayType, int _DisplayValue, string _DisplayMessage)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Spectator Animation Event Sent (Any)");

            byte[] _Data = _ConnectedInstructionMessage.GenerateData();

            tno.Send("TNSendSpectatorAnimationEvent", Target.Host, _Data, _DisplayType, _DisplayValue, _DisplayMessage);

            foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                tno.Send("TNSendSpectatorAnimationEvent", _NetworkPlayer.NetworkID, _Data, _DisplayType, _DisplayValue, _DisplayMessage);
        }





        /// <summary>
        /// Receiving handler for GM mode. It stores the flag in the static
        /// CS_SpectatorLobby.GMModeActive before either SetGMMode call, since those calls take no
        /// argument. The lobby instance and the layout are both optional and are skipped when null.
        /// </summary>
        [RFC]
        public void TNSendSpectatorGMModeEvent(bool _TurnGMModeOn)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Spectator GM Mode Event Received");

            CS_SpectatorLobby.GMModeActive = _TurnGMModeOn;

            if (CS_SpectatorLobby.SpectatorLobbyInstance != null)
                CS_SpectatorLobby.SpectatorLobbyInstance.SetGMMode();

            if (SpectatorLayout != null)
                SpectatorLayout.SetGMMode();
        }



        /// <summary>
        /// Targets a single player instead of broadcasting. If that player is not a spectator
        /// device, nothing is sent, though the "Sent" log line is still written; a null player
        /// throws.
        /// </summary>
        public void SendSpectatorGMModeEvent(CS_ConnectedPlayerData _Player, bool _TurnGMModeOn)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Spectator GM Mode Event Sent");

            if (_Player.ClientType == CS_GlobalCollections.ENUM_ClientType.SpectatorDevice)
                tno.Send("TNSendSpectatorGMModeEvent", _Player.NetworkID, _TurnGMModeOn);
        }
    }
}
