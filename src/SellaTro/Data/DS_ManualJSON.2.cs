/*
 * Serializable manual data: a data header, per-screen help display flags, and a list of books
 * reusing the compendium book entry type.
 */
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_ManualJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public DS_HelpDisplay HelpDisplay = new DS_HelpDisplay();

        [Serializable]
        public class DS_HelpDisplay
        {
            /// <summary>
            /// Every help flag defaults to true, so help shows on each screen unless set to false.
            /// </summary>
            public bool DisplayMainScreenHelp = true;
            public bool DisplayDeviceSyncScreenHelp = true;
            public bool DisplayGMScreenHelp = true;
            public bool DisplayPlayerScreenHelp = true;
            public bool DisplaySpectatorScreenHelp = true;
        }

        public List<DS_CompendiumJSON.DS_CompendiumBooksData> ManualBooksData;


        public void RebuildLookup()
        {

        }
    }
}
