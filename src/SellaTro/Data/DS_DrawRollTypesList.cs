/*
 * Holds draw-roll type data in a Unity asset, finds a type by abbreviation, and then finds a
 * single face of that type by face value or by face name. Loading hands the base helper a callback
 * that sorts the type list by name. Saving stamps the header before passing the object to the save
 * helper. Both face lookups can take a type they already have, or fall back to GetDrawRoll.
 */
using System;
using UnityEngine;
namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New DrawRollTypes File", menuName = "N3/Local Data/DrawRollTypes")]
    public class DS_DrawRollTypesList : BC_JSONLists
    {
        public DS_DrawRollTypesJSON DrawRollTypesJSON = new DS_DrawRollTypesJSON();
        public override void LoadJSON()
        {
            // The callback sorts DrawRollTypeData by Name with string.Compare, which is
            // culture-sensitive and places a null Name before any other name.
            _LoadJSON<DS_DrawRollTypesJSON>(ref DrawRollTypesJSON,
                () =>
                {
                    DrawRollTypesJSON.DrawRollTypeData.Sort((x, y) =>
                    {
                        return string.Compare(x.Name, y.Name);
                    });
                }, false);
        }
        public override void SaveJSON()
        {
            DrawRollTypesJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_DrawRollTypesJSON>(ref DrawRollTypesJSON);
        }
        
        public DS_DrawRollTypesJSON.DS_DrawRollTypeData GetDrawRoll(string _DrawRollAbbr)
        {
            // A missing lookup dictionary returns null here instead of throwing.
            if (DrawRollTypesJSON.LookUpDrawRollType == null)
                return null;
            if (!string.IsNullOrEmpty(_DrawRollAbbr) && DrawRollTypesJSON.LookUpDrawRollType.ContainsKey(_DrawRollAbbr))
                return DrawRollTypesJSON.DrawRollTypeData[DrawRollTypesJSON.LookUpDrawRollType[_DrawRollAbbr]];
            return null;
        }
        public DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData GetDrawRollFace(DS_DrawRollTypesJSON.DS_DrawRollTypeData _DrawRoll, string _DrawRollAbbr, int _FaceNumber)
        {
            // A type that is passed in wins, and the abbreviation is used only when it is null.
            // Callers that already hold the type skip the dictionary lookup.
            if (_DrawRoll == null)
                _DrawRoll = GetDrawRoll(_DrawRollAbbr);
            if (_DrawRoll == null || _DrawRoll.FaceData == null)
                return null;
            // A linear scan returns the first face with a matching FaceValue. For example, with
            // faces valued 1, 2, 2 and _FaceNumber 2, the second entry is returned.
            for (int i = 0; i < _DrawRoll.FaceData.Count; i++)
            {
                if (_DrawRoll.FaceData[i].FaceValue == _FaceNumber)
                    return _DrawRoll.FaceData[i];
            }
            return null;
        }
        public DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData GetDrawRollFace(DS_DrawRollTypesJSON.DS_DrawRollTypeData _DrawRoll, string _DrawRollAbbr, string _FaceName)
        {
            if (_DrawRoll == null)
                _DrawRoll = GetDrawRoll(_DrawRollAbbr);
            if (_DrawRoll == null || _DrawRoll.FaceData == null)
                return null;
            for (int i = 0; i < _DrawRoll.FaceData.Count; i++)
            {
                // The ordinal, case-insensitive match treats "Head" and "HEAD" as equal. The first
                // match in list order is returned.
                if (_DrawRoll.FaceData[i].FaceName.Equals(_FaceName, StringComparison.OrdinalIgnoreCase))
                    return _DrawRoll.FaceData[i];
            }
            return null;
        }
    }
}
