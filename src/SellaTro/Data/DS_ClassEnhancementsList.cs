/*
 * Keeps class enhancement data and rebuilds the catch-all entry named All.
 * RebuildClassEnhancements first makes sure an All entry exists in the global class enhancement
 * list. It then refills that entry's level 0 details from every trait and feat in the global
 * enhancement list, and finally calls SaveJSON. Loading sorts entries by name through the callback
 * given to _LoadJSON.
 */
using System;
using System.Linq;
using SellaTro.Utilities.FileIO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Class Enhancements File", menuName = "N3/Local Data/Class Enhancements")]
    public class DS_ClassEnhancementsList : BC_JSONLists
    {
        new public DS_ClassEnhancementsJSON ClassEnhancementsJSON = new();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_ClassEnhancementsJSON>(ref ClassEnhancementsJSON, () =>
            {
                ClassEnhancementsJSON.ClassEnhancementsData.Sort((x, y) => String.Compare(x.Name, y.Name));
            });

        }

        public override void SaveJSON()
        {
            ClassEnhancementsJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_ClassEnhancementsJSON>(ref ClassEnhancementsJSON);
        }

        public void RebuildClassEnhancements()
        {
            // Despite its name, this flag is true when an All entry already exists, and it decides
            // whether one has to be created.
            var _NeedsToLoad = false;

            // Ensure that we have the default "All" class enhancements.
            foreach (var _ClassEnhancement in CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData)
            {
                if (_ClassEnhancement.Name == "All")
                {
                    _NeedsToLoad = true;
                    break;
                }
            }

            if (!_NeedsToLoad)
            {
                // A new All entry gets one level 0 bucket with an empty details list, so the loop
                // below finds a level 0 bucket to fill.
                var _ClassEnhancement = new DS_ClassEnhancementsJSON.DS_ClassEnhancementsData();
                _ClassEnhancement.Name = "All";
                _ClassEnhancement.ClassEnhancements = new();
                var _ClassEnhancementsByLevel = new DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevel();
                _ClassEnhancementsByLevel.Level = 0;
                _ClassEnhancementsByLevel.EnhancementDetails = new();
                _ClassEnhancement.ClassEnhancements.Add(_ClassEnhancementsByLevel);

                CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData.Add(_ClassEnhancement);

            }

            // Now we rebuild the class enhancement for all classes (e.g adds new traits/feats).  

            // Namely, we enumerate all the traits and feats and add them to the class enhancements level 0.

            foreach (var _ClassEnhancement in CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData)
            {
                // Only the first All entry is rebuilt, and inside it only the first level 0
                // bucket. An All entry with no level 0 bucket is left unchanged.
                if (_ClassEnhancement.Name == "All")
                {
                    foreach (var _ClassEnhancementsByLevel in _ClassEnhancement.ClassEnhancements)
                    {
                        if (_ClassEnhancementsByLevel.Level == 0)
                        {
                            // Clearing first makes the rebuild replace the details rather than add
                            // to them, so repeated calls do not duplicate names.
                            _ClassEnhancementsByLevel.EnhancementDetails.Clear();

                            // Example: enhancements Trait Brave, Feat Alert and an entry of
                            // another type named Haste give level 0 details Alert then Brave, each
                            // with HasUses false.
                            foreach (var _TraitOrFeat in CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData
                                    .Where(x => x.EnhancementType == CS_GlobalCollections.ENUM_EnhancementType.Trait
                                             || x.EnhancementType == CS_GlobalCollections.ENUM_EnhancementType.Feat)
                                    .OrderBy(x => x.Name))
                            {
                                var _ClassEnhancementByLevelDetails = new DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevelDetails();
                                _ClassEnhancementByLevelDetails.Name = _TraitOrFeat.Name;
                                _ClassEnhancementByLevelDetails.HasUses = false;
                                _ClassEnhancementsByLevel.EnhancementDetails.Add(_ClassEnhancementByLevelDetails);
                            }
                            break;
                        }
                    }
                    break;
                }
            }
            // SaveJSON writes this instance's ClassEnhancementsJSON, but the edits above go
            // through the global ClassEnhancementListData. They reach disk here only when that
            // global data is this same asset.
            SaveJSON();
        }
    }
}
