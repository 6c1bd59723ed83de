using System;
using System.IO;
using UnityEngine;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    #region Centralised Networking / P2P Connection Module
    /// <summary>
    /// This class holds player data for connected player.
    /// </summary>
    public class CS_ConnectedPlayerData : BC_BinaryFileImportExport
    {
        /// <summary>
        /// Fields ending with GMModeActive are not part of the binary format; only Serialize and
        /// Deserialize define what travels.
        /// </summary>
        public int NetworkID = -1;
        public int RemoteGameCompatibilityVersion = -1;
        public string GameVersion = "";
        public string PlayerBroadcastName = "";
        public string PlayerUser = "";
        public string CharacterBaseGameSet = "";
        public string CharacterGameSet = "";
        /// <summary>
        /// Only the GM value is marked as fixed; the others are shown for reference.
        /// </summary>
        public int ClientType = 0;          // O is PLAYER, 1 MUST BE GM, 2 is Spectator, 3 is DeviceSync
        public bool IsReady = false;
        public bool HasDisconnected = false;
        public bool MainCharacter = false;
        public bool CharacterIsActive = false;
        public string CharacterUniqueID = null;
        /// <summary>
        /// NonSerialized marks it for Unity only; the binary Serialize never writes it anyway.
        /// </summary>
        [NonSerialized] public bool GameSetInstalled = true;
        public bool IsHidden = false;
        public Texture2D CharacterImage = null;
        public DS_CharacterSingleJSON.DS_CharacterDetailData CharacterSheet = null;

        // ******************************************************************************************************************************
        // Been saving this useless variable in all the Savegames but doesn't seem to have any purpose!
        internal bool GMModeActive = false;
        public string CharacterFolder = null;

        /// <summary>
        /// Return a unique character id based on net id, gameset id and character id
        /// </summary>
        /// <returns>The player id, gameset id and character id joined together, or empty if there is no character</returns>
        public static string GetUniqueCharacterID(DS_CharacterSingleJSON.DS_CharacterData _CharacterData, string _CurrentGameSetID = null)
        {
            // REALLY BAD IN THAT THIS WILL ONLY BE DONE THE ONE TIME 'CurrentGameSetID' is used to trim excess usage.
            string _GameSetID = string.IsNullOrEmpty(_CurrentGameSetID) ? CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID : _CurrentGameSetID;
            // Example: player 5, gameset "GS1", character "C9" gives "5GS1C9". Parts are joined
            // with no separator, so different splits can collide.
            if (_CharacterData != null) 
                return TNet.TNManager.playerID.ToString() + _GameSetID + _CharacterData.CharacterID;
            else
                return "";
        }

        /// <summary>
        /// Clears down the data in this container
        /// </summary>
         public void ClearDown()
        {
            // GMModeActive is left untouched by ClearDown.
            NetworkID = -1;                     // The ID of this connection
            RemoteGameCompatibilityVersion = -1;// The compatibility version of the code used
            GameVersion = "";
            PlayerBroadcastName = "";           // The name it broadcasted itself
            PlayerUser = "";                    // The editable name of the player
            CharacterBaseGameSet = "";          // The character's base gameset ID
            CharacterGameSet = "";              // The character's gameset ID
            ClientType = 0;                     // They joined as to what client type?
            IsReady = false;
            HasDisconnected = false;
            MainCharacter = false;
            CharacterIsActive = false;
            CharacterUniqueID = null;           // The unique character ID locally and networked
            IsHidden = false;

            CharacterImage = null;              // Character image
            CharacterSheet = null;              // Character sheet

            // ******************************************************************************************************************************
            // Been saving this useless variable in all the Savegames but doesn't seem to have any purpose!
            // We need to store the GM files for the restartable network sessions but this isn't a good place for this.
            CharacterFolder = null;
        }

        /// <summary>
        /// Serialise the module data
        /// </summary>
        /// <param name="_Writer"></param>
        /// <returns></returns>
        protected override bool Serialize(BinaryWriter _Writer)
        {
            // Writes GameVersion from the running build rather than the field, so the receiver
            // learns this device's version.
            CS_DebugModule.Debug("Connected Player module Serialising", false, false);

            // Generically save the version so we can check for user errors if the import/export doesn't work!
            // THIS IS A DIRECT ADDITION string GameVersion but required as no InDepth IMPORT OR EXPORT OF NETWORK V1 WAS DONE.
            DataVersion = 2;
            // Forces version 2 so readers know GameVersion follows RemoteGameCompatibilityVersion.
            _Writer.Write(DataVersion);

            _Writer.Write(NetworkID);
            _Writer.Write(RemoteGameCompatibilityVersion);
            _Writer.Write(CS_Globals.GetVersionNumber());
            _Writer.Write(PlayerBroadcastName);
            _Writer.Write(PlayerUser);
            _Writer.Write(CharacterBaseGameSet);
            _Writer.Write(CharacterGameSet);
            _Writer.Write(ClientType);
            _Writer.Write(IsReady);
            _Writer.Write(MainCharacter);
            _Writer.Write(CharacterIsActive);
            // BinaryWriter cannot write a null string, so null is sent as empty and reads back as
            // empty, not null.
            _Writer.Write(string.IsNullOrEmpty(CharacterUniqueID) ? "" : CharacterUniqueID);
            _Writer.Write(IsHidden);

            WriteImage(_Writer, CharacterImage);

            // The presence flag comes before the sheet so the reader knows whether a compressed
            // string follows.
            _Writer.Write(CharacterSheet != null);
            if (CharacterSheet != null)
            {
                // JSON is compressed before writing to cut the network payload.
                string _JSONString = JsonUtility.ToJson(CharacterSheet, false);
                string _CompString = CS_LoadSaveCompressionModule.CompressString(_JSONString);
                _Writer.Write(_CompString);
            }

            CS_DebugModule.Debug("Connected Player module Serialised", false, false);
            return true;
        }

        /// <summary>
        /// Deserialise the module data
        /// </summary>
        /// <param name="_Reader"></param>
        protected override void Deserialize(BinaryReader _Reader)
        {
            CS_DebugModule.Debug("Connected Player module Deserialising", false, false);
            // Version 1 data has no GameVersion string; the check below keeps older streams
            // readable.
            byte _Version = _Reader.ReadByte();     // Check for version if the older one needs different code - read this variable decided what to do above...
            NetworkID = _Reader.ReadInt32();
            RemoteGameCompatibilityVersion = _Reader.ReadInt32();

            // For version 1, GameVersion keeps whatever value it held before reading.
            if (_Version >= 2)
                GameVersion = _Reader.ReadString();

            PlayerBroadcastName = _Reader.ReadString();
            PlayerUser = _Reader.ReadString();
            CharacterBaseGameSet = _Reader.ReadString();
            CharacterGameSet = _Reader.ReadString();
            ClientType = _Reader.ReadInt32();
            IsReady = _Reader.ReadBoolean();
            MainCharacter = _Reader.ReadBoolean();
            CharacterIsActive = _Reader.ReadBoolean();
            // Reads back as empty where the sender had null.
            CharacterUniqueID = _Reader.ReadString();
            IsHidden = _Reader.ReadBoolean();

            CharacterImage = ReadImage(_Reader);

            bool _Sheet = _Reader.ReadBoolean();
            if (_Sheet)
            {
                string _CompString = _Reader.ReadString();
                string _DeCompString = CS_LoadSaveCompressionModule.DeCompressString(_CompString);
                // JSON-to-object counterpart of the write path; both sides must use the same
                // compression module.
                CharacterSheet = JsonUtility.FromJson<DS_CharacterSingleJSON.DS_CharacterDetailData>(_DeCompString);
            }
            CS_DebugModule.Debug("Connected Player module Deserialised", false, false);
        }
    }
    #endregion

    #region Centralised Networking / P2P Connection Module
    /// <summary>
    /// This class uses a specific trading identity and a numeric value,
    /// evaluation if +/- value is presumed via a TransType enum.
    /// </summary>
    public class CS_ConnectedTradingAuctionData : BC_BinaryFileImportExport
    {
        /// <summary>
        /// Sent as one trading message between devices; Qty decides whether anything is sent at
        /// all.
        /// </summary>
        public int NetworkID = -1;
        public string CharacterID = null;
        public string CharacterUniqueID = null;
        public int TransactionID = -1;
        public string LookupName = null;   // used to look up overal object details
        public string OverrideName = null;  // ovverrides the name so everyone in the network can see the customised name
        public int OriginalQty = 0;
        public int Qty = 0;
        public CS_GlobalCollections.ENUM_StorageType StorageType = CS_GlobalCollections.ENUM_StorageType.Self;
        /// <summary>
        /// Default storage name pairs with StorageType Self.
        /// </summary>
        public string StorageName = "Self";
        public CS_GlobalCollections.ENUM_TradeTransType TransType = CS_GlobalCollections.ENUM_TradeTransType.None;


        /// <summary>
        /// Clears down the data in this container
        /// </summary>
        public void ClearDown()
        {
            NetworkID = -1;
            CharacterID = null;
            CharacterUniqueID = null;
            TransactionID = -1;
            LookupName = null;
            OverrideName = null;
            OriginalQty = 0;
            Qty = 0;
            StorageType = CS_GlobalCollections.ENUM_StorageType.Self;
            StorageName = "Self";
            TransType = CS_GlobalCollections.ENUM_TradeTransType.None;
        }

        /// <summary>
        /// Serialise the module data, but only if really necessary so check for zero valued quantities.
        /// </summary>
        /// <param name="_Writer">The open binary writer to write to</param>
        /// <returns>True/False depending on success / fail type response</returns>
        protected override bool Serialize(BinaryWriter _Writer)
        {
            // A zero quantity writes nothing and returns false, which makes GenerateTradingData
            // return null.
            if (Qty == 0)
                return false;
            else
            {
                // Generically save the version so we can check for user errors if the import/export doesn't work!
                _Writer.Write(DataVersion);

                _Writer.Write(NetworkID);
                // These strings default to null, so null is sent as empty because BinaryWriter
                // rejects null strings.
                _Writer.Write(string.IsNullOrEmpty(CharacterID) ? "" : CharacterID);
                _Writer.Write(string.IsNullOrEmpty(CharacterUniqueID) ? "" : CharacterUniqueID);
                _Writer.Write(TransactionID);
                _Writer.Write(string.IsNullOrEmpty(LookupName) ? "" : LookupName);
                _Writer.Write(string.IsNullOrEmpty(OverrideName) ? "" : OverrideName);
                _Writer.Write(OriginalQty);
                _Writer.Write(Qty);
                // Both enums are narrowed to one byte, so their values must stay within 0 to 255.
                _Writer.Write((byte)TransType);
                _Writer.Write((byte)StorageType);
                _Writer.Write(StorageName);
                return true;
            }
        }

        /// <summary>
        /// Deserialise the module data
        /// </summary>
        /// <param name="_Reader">The open binary reader to read from</param>
        protected override void Deserialize(BinaryReader _Reader)
        {
            // The version byte is read but not used to branch.
            byte _Version = _Reader.ReadByte();     // Check for version if the older one needs different code - read this variable decided what to do above...

            NetworkID = _Reader.ReadInt32();
            CharacterID = _Reader.ReadString();
            CharacterUniqueID = _Reader.ReadString();
            TransactionID = _Reader.ReadInt32();
            LookupName = _Reader.ReadString();
            OverrideName = _Reader.ReadString();
            OriginalQty = _Reader.ReadInt32();
            Qty = _Reader.ReadInt32();
            TransType = (CS_GlobalCollections.ENUM_TradeTransType)_Reader.ReadByte();
            StorageType = (CS_GlobalCollections.ENUM_StorageType)_Reader.ReadByte();
            StorageName = _Reader.ReadString();
        }


        /// <summary>
        /// Same behaviour as the base GetData, kept as a trading-specific entry point.
        /// </summary>
        public void GetTradingData(byte[] _TradingData)
        {
            using (var ms = new MemoryStream(_TradingData))
            {
                using (var _TradingReader = new BinaryReader(ms))
                {
                    Deserialize(_TradingReader);
                    _TradingReader.Close();
                }
            }
        }

        /// <summary>
        /// Returns null on zero quantity, so callers must check before sending.
        /// </summary>
        public byte[] GenerateTradingData()
        {

            using (var ms = new MemoryStream())
            {
                using (var _TradingWriter = new BinaryWriter(ms))
                {
                    if (Serialize(_TradingWriter) == false)
                    {
                        _TradingWriter.Close();
                        return null;
                    }
                    else
                    {
                        // Close is called inside the using, but MemoryStream.ToArray still works
                        // after the stream is closed.
                        ms.Flush();
                        _TradingWriter.Close();
                        return ms.ToArray();
                    }
                }
            }
        }
    }
    #endregion

    #region Centralised Networking / P2P Connection Module
    /// <summary>
    /// This class holds character data for connected player linked to their networkID.
    /// </summary>
    public class CS_ConnectedCharacterData : BC_BinaryFileImportExport
    {
        /// <summary>
        /// Carries the high-resolution image and full sheet separately from the lighter player
        /// record.
        /// </summary>
        public int NetworkID = -1;
        public string CharacterUniqueID = null;
        public Texture2D CharacterImageHighRes = null;
        public DS_CharacterSingleJSON.DS_CharacterDetailData CharacterSheet = null;

        /// <summary>
        /// Clears down the data in this container
        /// </summary>
        public void ClearDown()
        {
            NetworkID = -1;
            CharacterUniqueID = null;

            CharacterImageHighRes = null;       // Character image
            CharacterSheet = null;              // Character sheet
        }

        /// <summary>
        /// Serialise the module data
        /// </summary>
        /// <param name="_Writer"></param>
        /// <returns></returns>
        protected override bool Serialize(BinaryWriter _Writer)
        {
            CS_DebugModule.Debug("Connected Character Sheet Serialising", false, false);

            // Generically save the version so we can check for user errors if the import/export doesn't work!
            _Writer.Write(DataVersion);

            _Writer.Write(NetworkID);
            // Null is sent as empty because BinaryWriter rejects null strings.
            _Writer.Write(CharacterUniqueID == null ? "" : CharacterUniqueID);

            WriteImage(_Writer, CharacterImageHighRes);

            // Presence flag first; the reader only reads a compressed string when it is true.
            _Writer.Write(CharacterSheet != null);
            if (CharacterSheet != null)
            {
                string _JSONString = JsonUtility.ToJson(CharacterSheet, false);
                string _CompString = CS_LoadSaveCompressionModule.CompressString(_JSONString);
                _Writer.Write(_CompString);
            }

            CS_DebugModule.Debug("Connected Character Sheet Serialised", false, false);
            return true;
        }

        /// <summary>
        /// Deserialise the module data
        /// </summary>
        /// <param name="_Reader"></param>
        protected override void Deserialize(BinaryReader _Reader)
        {
            CS_DebugModule.Debug("Connected Character Sheet Deserialising", false, false);
            // Read only to stay aligned with the writer's layout.
            byte _Version = _Reader.ReadByte();
            NetworkID = _Reader.ReadInt32();
            CharacterUniqueID = _Reader.ReadString();

            CharacterImageHighRes = ReadImage(_Reader);

            bool _Sheet = _Reader.ReadBoolean();
            if (_Sheet)
            {
                string _CompString = _Reader.ReadString();
                string _DeCompString = CS_LoadSaveCompressionModule.DeCompressString(_CompString);
                CharacterSheet = JsonUtility.FromJson<DS_CharacterSingleJSON.DS_CharacterDetailData>(_DeCompString);
            }
            CS_DebugModule.Debug("Connected Character Sheet Deserialised", false, false);
        }
    }
    #endregion

    #region Centralised Networking / P2P Connection Module
    /// <summary>
    /// This class holds campaign data that is generically used for the network.
    /// </summary>
    public class CS_ConnectedCampaignData : BC_BinaryFileImportExport
    {
        /// <summary>
        /// These string defaults are empty, not null, so Write succeeds unless a caller assigns
        /// null.
        /// </summary>
        public string BaseGameSetID = "";
        public string GameSetID = "";
        public string GameSetName = "";
        public string CampaignID = "";
        public string CampaignName = "";
        public Texture2D CampaignImage = null;

        /// <summary>
        /// Clears down the data in this container
        /// </summary>
        public void ClearDown()
        {
            BaseGameSetID = "";
            GameSetID = "";
            GameSetName = "";
            CampaignID = "";
            CampaignName = "";

            CampaignImage = null;
        }

        /// <summary>
        /// Serialise the module data
        /// </summary>
        /// <param name="_Writer"></param>
        /// <returns></returns>
        protected override bool Serialize(BinaryWriter _Writer)
        {
            CS_DebugModule.Debug("Connected Campaign module Serialising", false, false);

            // Generically save the version so we can check for user errors if the import/export doesn't work!
            _Writer.Write(DataVersion);

            _Writer.Write(BaseGameSetID);
            _Writer.Write(GameSetID);
            _Writer.Write(GameSetName);
            _Writer.Write(CampaignID);
            _Writer.Write(CampaignName);

            WriteImage(_Writer, CampaignImage);

            CS_DebugModule.Debug("Connected Campaign module Serialised", false, false);
            return true;
        }

        /// <summary>
        /// Deserialise the module data
        /// </summary>
        /// <param name="_Reader"></param>
        protected override void Deserialize(BinaryReader _Reader)
        {
            CS_DebugModule.Debug("Connected Campaign module Deserialising", false, false);
            // The version byte is read so later fields line up; it is not checked.
            byte _Version = _Reader.ReadByte();
            BaseGameSetID = _Reader.ReadString();
            GameSetID = _Reader.ReadString();
            GameSetName = _Reader.ReadString();
            CampaignID = _Reader.ReadString();
            CampaignName = _Reader.ReadString();

            CampaignImage = ReadImage(_Reader);

            CS_DebugModule.Debug("Connected Campaign module Deserialised", false, false);
        }
    }
    #endregion

    #region Centralised Networking / P2P Connection Module
    /// <summary>
    /// This class can be used to support various instructions across the netowrk in this case here serialisation.
    /// </summary>
    public class CS_ConnectedInstructionData : BC_BinaryFileImportExport
    {
        /// <summary>
        /// A general carrier for instructions: meaning depends entirely on how sender and receiver
        /// agree to use the three arrays.
        /// </summary>
        public int NetworkID = -1;
        public string CharacterID = null;
        public string CharacterUniqueID = null;
        public string[] StringArray = null;
        public int[] IntArray = null;
        public bool[] BoolArray = null;
        public Texture2D Texture2DImage = null;

        /// <summary>
        /// Clears down the data in this container
        /// </summary>
        public void ClearDown()
        {
            NetworkID = -1;
            CharacterID = null;
            CharacterUniqueID = null;

            StringArray = null;
            IntArray = null;
            BoolArray = null;
            Texture2DImage = null;
        }

        /// <summary>
        /// Serialise the module data
        /// </summary>
        /// <param name="_Writer"></param>
        /// <returns></returns>
        protected override bool Serialize(BinaryWriter _Writer)
        {
            CS_DebugModule.Debug("Connected Instruction Serialising", false, false);

            // Generically save the version so we can check for user errors if the import/export doesn't work!
            _Writer.Write(DataVersion);

            _Writer.Write(NetworkID);
            // Null or empty both become empty on the wire, so receivers cannot tell them apart.
            _Writer.Write(string.IsNullOrEmpty(CharacterID) ? "" : CharacterID);
            _Writer.Write(string.IsNullOrEmpty(CharacterUniqueID) ? "" : CharacterUniqueID);

            // A null or empty array is written as count 0 and always reads back as an empty array,
            // never null.
            if (StringArray != null && StringArray.Length > 0)
            {
                // Each array is a count followed by its items, in string, int, bool order, which
                // the reader must mirror.
                _Writer.Write(StringArray.Length);
                for (int i = 0; i < StringArray.Length; i++)
                    _Writer.Write(StringArray[i]);
            }
            else
                _Writer.Write(0);

            if (IntArray != null && IntArray.Length > 0)
            {
                _Writer.Write(IntArray.Length);
                for (int i = 0; i < IntArray.Length; i++)
                    _Writer.Write(IntArray[i]);
            }
            else
                _Writer.Write(0);

            if (BoolArray != null && BoolArray.Length > 0)
            {
                _Writer.Write(BoolArray.Length);
                for (int i = 0; i < BoolArray.Length; i++)
                    _Writer.Write(BoolArray[i]);
            }
            else
                _Writer.Write(0);

            WriteImage(_Writer, Texture2DImage);

            CS_DebugModule.Debug("Connected Instruction Serialised", false, false);
            return true;
        }

        /// <summary>
        /// Deserialise the module data
        /// </summary>
        /// <param name="_Reader"></param>
        protected override void Deserialize(BinaryReader _Reader)
        {
            CS_DebugModule.Debug("Connected Instruction Deserialising", false, false);
            byte _Version = _Reader.ReadByte();
            NetworkID = _Reader.ReadInt32();
            CharacterID = _Reader.ReadString();
            CharacterUniqueID = _Reader.ReadString();

            // Minimum size 1 because even an empty string takes one length-prefix byte.
            StringArray = new string[ReadArrayLength(_Reader, 1)];
            for (int i = 0; i < StringArray.Length; i++)
                StringArray[i] = _Reader.ReadString();

            // Four bytes per Int32, so the count is bounded by remaining bytes divided by four.
            IntArray = new int[ReadArrayLength(_Reader, 4)];
            for (int i = 0; i < IntArray.Length; i++)
                IntArray[i] = _Reader.ReadInt32();

            // Each bool is written as one byte.
            BoolArray = new bool[ReadArrayLength(_Reader, 1)];
            for (int i = 0; i < BoolArray.Length; i++)
                BoolArray[i] = _Reader.ReadBoolean();

            Texture2DImage = ReadImage(_Reader);

            CS_DebugModule.Debug("Connected Instruction Deserialised", false, false);
        }

        /// <summary>
        /// Reads an array length and checks that the remaining data can hold that many items
        /// </summary>
        private static int ReadArrayLength(BinaryReader _Reader, int _MinItemSize)
        {
            // Rejects a negative or oversized count before allocation, so a corrupt header cannot
            // request a huge array.
            int _Length = _Reader.ReadInt32();
            Stream _Stream = _Reader.BaseStream;
            // Example: 20 bytes left with item size 4 allows at most 5 ints. Streams that cannot
            // seek skip the upper bound.
            if (_Length < 0 || (_Stream.CanSeek && _Length > (_Stream.Length - _Stream.Position) / _MinItemSize))
                throw new InvalidDataException("Array length is out of range");
            return _Length;
        }
    }
    #endregion
}
