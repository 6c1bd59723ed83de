/*
 * Loads, saves and looks up character classes by name, and keeps a fixed special class at the head
 * of the list.
 */
using System;
using System.ComponentModel;
using System.IO;
using SellaTro.Utilities.FileIO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Classes File", menuName = "N3/Local Data/Classes")]
    public class DS_ClassesList : BC_JSONLists
    {

        new public DS_ClassesJSON ClassesJSON = new();

        /// <summary>
        /// The name of the synthetic class that the load callback puts first. GetClass can find it
        /// like any other class.
        /// </summary>
        public const string __SPECIAL__ = "Unclassed/Special";


        public override void LoadJSON()
        {

            this._LoadJSON<DS_ClassesJSON>(ref ClassesJSON, () =>
            {
                // Removing any stored copy first keeps exactly one special entry, even when a
                // saved file already holds one.
                ClassesJSON.ClassData.RemoveAll(x => x.Name == __SPECIAL__);
                ClassesJSON.ClassData.Sort((x, y) => String.Compare(x.Name, y.Name));
                // Inserting at index 0 shifts every other index by one, so the lookup is rebuilt
                // right after.
                ClassesJSON.ClassData.Insert(0, new DS_ClassesJSON.DS_ClassData() { Name = __SPECIAL__, Special = true, Description = "Unclassed or Special" });
                ClassesJSON.RebuildLookup();
            }, _BuildLookupInAfterAction: true);

        }

        public override void SaveJSON()
        {
            ClassesJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_ClassesJSON>(ref ClassesJSON);
        }

        public DS_ClassesJSON.DS_ClassData GetClass(string _ClassName)
        {
            if (!String.IsNullOrEmpty(_ClassName) && ClassesJSON.LookUpClass.ContainsKey(_ClassName))
                return ClassesJSON.ClassData[ClassesJSON.LookUpClass[_ClassName]];
            else
                return null;
        }

    }
}
