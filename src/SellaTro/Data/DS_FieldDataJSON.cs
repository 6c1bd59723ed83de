using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    //**** Field Data Store
    [Serializable]
    public class DS_FieldDataJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]
        public class DS_FieldData
        {
            public string Name;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }

        public List<DS_FieldData> FieldData = new List<DS_FieldData>();

        // Non serialized: field name -> index in FieldData
        [NonSerialized] public Dictionary<string, int> LookUpFieldData = new Dictionary<string, int>();

        /// <summary>
        /// Maps each field Name to its index. A later field with the same Name replaces the
        /// earlier one; unnamed fields are left out.
        /// </summary>
        public void RebuildLookup()
        {
            if (LookUpFieldData == null) LookUpFieldData = new Dictionary<string, int>();
            else LookUpFieldData.Clear();
            for (int i = 0; i < FieldData.Count; i++)
                if (!string.IsNullOrEmpty(FieldData[i].Name)) LookUpFieldData[FieldData[i].Name] = i;
        }
    }
}
