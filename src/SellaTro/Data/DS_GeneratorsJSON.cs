using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    //**** Generators Data Store
    [Serializable]
    public class DS_GeneratorsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]
        public class DS_GeneratorData
        {
            public string Category;
            /// <summary>
            /// Holds (int)CS_GlobalCollections.ENUM_GeneratorType.
            /// </summary>
            public int CategoryTypes;
            public string SourceID;
            [TextArea(1, 10)]
            public string Description;
            /// <summary>
            /// The entries a random pick is drawn from. Starts empty so the editor can clear and
            /// refill it on a new generator.
            /// </summary>
            public List<string> Items = new List<string>();
            [TextArea(1, 10)]
            public string ActionScript;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }

        public List<DS_GeneratorData> GeneratorData = new List<DS_GeneratorData>();

        /// <summary>
        /// Empty: generators are found by walking the list by category and type.
        /// </summary>
        public void RebuildLookup()
        {
        }
    }
}
