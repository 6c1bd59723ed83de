/*
 * Keeps faction data from JSON, finds factions and their ranks by name, and turns a character's
 * allegiance into Unity rich-text colour markup. GetAllegiance returns a fixed label for each
 * allegiance. GetAllegianceColor wraps the caller's text in the same colour, so both switches
 * follow one colour scheme.
 */
using UnityEngine;
using static SellaTro.CS_GlobalCollections;


namespace SellaTro.Data
{
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Organisations File", menuName = "N3/Local Data/Organisations")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Organisations.json - This is where the factions and their rankings are
    /// </summary>
    public class DS_OrganisationsList : BC_JSONLists
    { 
        public DS_OrganisationsJSON OrganisationsJSON = new DS_OrganisationsJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_OrganisationsJSON>(ref OrganisationsJSON);
        }

        public override void SaveJSON()
        {
            OrganisationsJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_OrganisationsJSON>(ref OrganisationsJSON);
        }

        /// <summary>
        /// Returns the first faction whose Name matches exactly, or null if none does.
        /// </summary>
        public DS_OrganisationsJSON.DS_OrganisationData GetOrganisation(string _LookupName)
        {
            foreach (var Data in OrganisationsJSON.OrganisationData)
            {
                if (Data.Name == _LookupName)
                {
                    return Data;
                }
            }
            return null;
        }

        public string GetAllegiance(DS_CharacterSingleJSON.DS_OrganisationsData _OrganisationsData)
        {
            // None and Neutral both show grey. Any value outside the five listed cases falls
            // through to the white UNKNOWN label.
            switch (_OrganisationsData.Allegiance)
            {
                case ENUM_Allegiance.None:
                    return "<color=grey>YOU ARE NOT KNOWN</color>";
                case ENUM_Allegiance.Friend:
                    return "<color=green>FRIEND</color>";
                case ENUM_Allegiance.Neutral:
                    return "<color=grey>NEUTRAL</color>";
                case ENUM_Allegiance.Enemy:
                    return "<color=red>ENEMY</color>";
                case ENUM_Allegiance.Member:
                    return "<color=#EDAA2B>MEMBER</color>";
                default:
                    return "<color=white>UNKNOWN</color>";
            }
        }


        public string GetAllegianceColor(DS_CharacterSingleJSON.DS_OrganisationsData _OrganisationsData, string _Text)
        {
            // Uses the same colours as GetAllegiance, so a change to one mapping needs the same
            // change here. Unlisted values wrap the text in white.
            switch (_OrganisationsData.Allegiance)
            {
                case ENUM_Allegiance.None:
                    return "<color=grey>" + _Text + "</color>";
                case ENUM_Allegiance.Friend:
                    return "<color=green>" + _Text + "</color>";
                case ENUM_Allegiance.Neutral:
                    return "<color=grey>" + _Text + "</color>";
                case ENUM_Allegiance.Enemy:
                    return "<color=red>" + _Text + "</color>";
                case ENUM_Allegiance.Member:
                    return "<color=#EDAA2B>" + _Text + "</color>";
                default:
                    return "<color=white>" + _Text + "</color>";
            }
        }

        /// <summary>
        /// Checks every faction with the given name, not just the first. If two factions share a
        /// name, a rank missing from the first can still be found in a later one. Returns the first
        /// exact Rank match, or null.
        /// </summary>
        public DS_OrganisationsJSON.DS_OrganisationRankData GetRank(string _LookupName, string _LookupRank)
        {
            foreach (var Data in OrganisationsJSON.OrganisationData)
            {
                if (Data.Name == _LookupName)
                {
                    foreach (var Rank in Data.Ranks)
                    {
                        if (Rank.Rank == _LookupRank)
                        {
                            return Rank;
                        }
                    }
                }
            }
            return null;
        }
    }
}
