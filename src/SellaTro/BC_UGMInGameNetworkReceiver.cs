/*
 * Keeps the shared ConnectedPlayersList in step with players joining and leaving a networked
 * session and, in games master mode outside the lobby, tells the user. On join, the list is
 * searched for the player's network id and, in games master mode, for a clashing broadcast name; a
 * clash stops handling with a warning, and the player is not added. Outside the lobby the games
 * master may go back to the lobby, which saves or reloads campaign data and clears the encounter
 * engine first. On leave, active character names for that id are reported and each entry with that
 * id is removed.
 */
using System;
using TNet;

namespace SellaTro
{
    public abstract class BC_UGMInGameNetworkReceiver : BC_UGMLobbyNetworkReceiver
    {
        protected override void OnPlayerJoin(int channelID, Player p)
        {
            // Events that arrive while not connected are ignored and leave the list untouched.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer) return;
            bool Found = false;
            foreach (CS_ConnectedPlayerData l in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (l.NetworkID == p.id)
                    Found = true;
                // The name check ignores case, so "Rogue" and "ROGUE" clash; the early return also
                // skips the lobby prompt and the add below.
                if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && l.PlayerBroadcastName.Equals(p.name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Duplicate Broadcast Name", $"Player <style=GMBold>{p.name}</style> is trying to join and has the same broadcast name as an existing player");
                    return;
                }
            }
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && !CS_GamesMasterLobby.GamesMasterLobbyInstance.IsInLobby)
            {
                ModalPanelDetails md = null;
                // The spectator scene cannot load the lobby, so only an OK button is offered
                // there.
                if (CS_SceneLoader.SceneLoaderInstance.CurrentScene == "SC_SpectatorEngine")
                {
                    md = new ModalPanelDetails("", $"New adventurer: <b>{p.name}</b> wants to join the game. (Note: You cannot load the lobby from the GM Spectator Screen).");
                    md.Button1Details = new EventButtonDetails("OK", () => { });
                }
                else
                {
                    md = new ModalPanelDetails("", $"New adventurer: <b>{p.name}</b> wants to join the game. Do you want to go to the lobby to bring them in?");
                    md.Button1Details = new EventButtonDetails("No Thanks", () => { });
                    md.Button2Details = new EventButtonDetails("Go to Lobby", () => {
                        // Try to save as a campaign encounter
                        if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.EncounterModule.SaveCampaignEncounter();
                        // Unsaved campaign changes get a second question: Cancel stays put, while
                        // the other two answers save or reload the three campaign data sets, clear
                        // the dirty flag and the encounter engine, then return to the lobby.
                        if (BC_CampaignPlayerElement.IsDirty)
                        {
                            // Ask them if they want to save before they go
                            ModalPanelDetails mp2 = new ModalPanelDetails("", "You have some unsaved campaign changes. Do you want to save them?");
                            mp2.Button1Details = new EventButtonDetails("Cancel", () => { });
                            mp2.Button2Details = new EventButtonDetails("Yes Please", () => {
                                CS_GlobalData.GlobalDataInstance.CampaignElementsData.SaveJSON();
                                CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();
                                CS_GlobalData.GlobalDataInstance.CampaignEncountersData.SaveJSON();
                                BC_CampaignPlayerElement.IsDirty = false;
                                if (CS_EncounterEngine.EncounterEngineInstance != null)
                                {
                                    // PauseTimeSplicedTimers(false) is called before the engine
                                    // reference is cleared, as in each branch that leaves an
                                    // encounter.
                                    CS_GlobalTimers.GlobalTimersInstance.PauseTimeSplicedTimers(false);
                                    CS_EncounterEngine.EncounterEngineInstance = null;
                                }
                                CS_CurrentGameState.CurrentGameStateInstance.SaveGameStateAndReturnToLobby();
                            });
                            mp2.Button3Details = new EventButtonDetails("Lose Changes", () => {
                                // Reloading from JSON drops the in-memory campaign edits before
                                // the game state is saved.
                                CS_GlobalData.GlobalDataInstance.CampaignElementsData.LoadJSON();
                                CS_GlobalData.GlobalDataInstance.CampaignLootData.LoadJSON();
                                CS_GlobalData.GlobalDataInstance.CampaignEncountersData.LoadJSON();
                                BC_CampaignPlayerElement.IsDirty = false;
                                if (CS_EncounterEngine.EncounterEngineInstance != null)
                                {
                                    CS_GlobalTimers.GlobalTimersInstance.PauseTimeSplicedTimers(false);
                                    CS_EncounterEngine.EncounterEngineInstance = null;
                                }
                                CS_CurrentGameState.CurrentGameStateInstance.SaveGameStateAndReturnToLobby();
                            });
                            CS_DialogModule.DialogController.AskQuestion(mp2, true);
                        }
                        else if (CS_EncounterEngine.EncounterEngineInstance != null)
                        {
                            CS_EncounterEngine.EncounterEngineInstance.EncounterModule.SaveCampaignEncounter();
                            CS_GlobalTimers.GlobalTimersInstance.PauseTimeSplicedTimers(false);
                            CS_EncounterEngine.EncounterEngineInstance = null;
                            CS_CurrentGameState.CurrentGameStateInstance.SaveGameStateAndReturnToLobby();
                        }
                        else
                            CS_CurrentGameState.CurrentGameStateInstance.SaveGameStateAndReturnToLobby();
                    });
                }
                CS_DialogModule.DialogController.AskQuestion(md, true);
            }
            // A new entry is given only the network id and broadcast name here.
            if (!Found)
            {
                CS_ConnectedPlayerData cd = new CS_ConnectedPlayerData();
                cd.NetworkID = p.id;
                cd.PlayerBroadcastName = p.name;
                CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(cd);
            }
        }

        protected override void OnPlayerLeave(int channelID, Player p)
        {
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer) return;
            CS_ConnectedPlayerData conn = null;

            // If we are the GM and we are not in the lobby
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && !CS_GamesMasterLobby.GamesMasterLobbyInstance.IsInLobby)
            {
                string CharactersDisconnected = "";
                foreach (CS_ConnectedPlayerData l in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                {
                    if (l.NetworkID == p.id)
                    {
                        // Only the first entry with this id is kept for the check below, while
                        // names are gathered from every matching entry with an active character,
                        // joined with commas.
                        if (conn == null)
                            conn = l;
                        if (l.CharacterSheet != null && l.CharacterIsActive)
                        {
                            if (string.IsNullOrEmpty(CharactersDisconnected))
                                CharactersDisconnected += $"{l.CharacterSheet.CharacterName}";
                            else
                                CharactersDisconnected += $", {l.CharacterSheet.CharacterName}";
                        }
                    }
                }
                // The scroller appears when that first entry has a character sheet, and its name
                // list may still be empty if no character was active.
                if (conn != null && conn.CharacterSheet != null)
                    CS_DialogModule.DialogController.DisplayInformationScroller("Player Has Disconnected", $"The following characters have disconnected from the game:<br><color=red><size=24><b>{CharactersDisconnected}</b></size></color><br>Player: ({p.name}) has disconnected from the game.");
                else
                    CS_DialogModule.DialogController.DisplayInformationBox($"Player: <b>{p.name}</b> has disconnected from the game.");
            }

            // Now remove the player from our list
            for (int i = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so RemoveAt does not skip the next item, letting every
                // entry for this id go; removal happens in every mode, even when no message was
                // shown.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID == p.id)
                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.RemoveAt(i);
            }
        }
    }
}
