/*
 * Stores an exported item's name, type, description and image, written to and read from a binary
 * stream in one fixed field order.
 */
using System;
using System.IO;
using UnityEngine;

namespace SellaTro
{
    public class CS_ImportExport
    {
        public enum ENUM_ImportExportType {BundleGroup, GameSet, Chapter, Location, Area, CharacterSync, NPC, Campaign, RandomLoot, RandomEncounter, RandomRollTable, CompendiumEquipment, CompendiumMonster, CompendiumSpell };

        /// <summary>Build it as a class so we can figure it out a little later!</summary>
        public class DS_ImportExport : BC_BinaryFileImportExport
        {
            public string Name = "";
            public ENUM_ImportExportType Type = ENUM_ImportExportType.BundleGroup;
            public string Description = "";
            public Texture2D Image = null;

            protected override bool Serialize(BinaryWriter _Writer)
            {
                _Writer.Write(DataVersion);
                _Writer.Write(Name);
                // The enum is stored as its int value, so reordering ENUM_ImportExportType members
                // would change what existing files decode to.
                _Writer.Write((int)Type);
                _Writer.Write(Description);

                WriteImage(_Writer, Image);

                // all good
                return true;
            }

            protected override void Deserialize(BinaryReader _Reader)
            {
                // The version byte is read to keep the stream aligned but does not change the
                // layout; each field must follow Serialize's order.
                byte _Version = _Reader.ReadByte();

                Name = _Reader.ReadString();
                Type = (ENUM_ImportExportType)_Reader.ReadInt32();
                Description = _Reader.ReadString();

                Image = ReadImage(_Reader);
            }
        }
    }
}
