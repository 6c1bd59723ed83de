/*
 * Stores spectator templates under a shared data header. Each template has a numeric ID, a
 * description and a list of content entries that give a panel type, text, order and a child flag.
 * RebuildLookup builds no index, so templates are found by scanning SpectatorTemplateData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SellaTro.Spectator;

/*************
 * Nonagon Prototype
 * Spectator Template Data Store
 * Ver 0.001   2023-11-06    Creation of File / Classes
 *************/

namespace SellaTro.Data
{
    //**** Spectator TemplateData Data Store
    [Serializable]
    public class DS_SpectatorTemplatesJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]
        public class DS_SpectatorTemplateData
        {
            public string Name;
            public uint ID;
            [TextArea(2, 10)]
            public string Description;

            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public List<DS_SpectatorTemplateContentData> ContentData = new List<DS_SpectatorTemplateContentData>();
        }
        [Serializable]
        public class DS_SpectatorTemplateContentData
        {
            public uint ContentID;
            public string Name;
            [TextArea(2, 10)]
            public string Description;
            public BC_SpectatorPanel.ENUM_SpectatorPanelType PanelType;
            [TextArea(2, 10)]
            public string Content;
            /// <summary>
            /// Order and IsChild are only stored; nothing here sorts ContentData or nests entries,
            /// so the code that reads them must apply them.
            /// </summary>
            public int Order;
            public bool IsChild;
        }

        public List<DS_SpectatorTemplateData> SpectatorTemplateData;

        public void RebuildLookup()
        {
        }
    }
}
