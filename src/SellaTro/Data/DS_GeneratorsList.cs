/*
 * Holds the DM's generator lists from JSON and returns items from them, either by index or at
 * random. GetRandomItems finds a generator by category and type. It answers at once when the
 * generator has zero or one item. Otherwise it creates a RandomItems request, which asks the
 * TRManager singleton for random indexes and passes the matching item strings to the _Finished
 * callback. Every request hears the same shared reply event, so each RandomItems acts only on the
 * reply carrying its own identifier.
 */
using Crosstales.Common.Util;
using Crosstales.TrueRandom;
using System.Collections.Generic;
using UnityEngine;
using static SellaTro.CS_GlobalCollections;

namespace SellaTro.Data
{
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Generators File", menuName = "N3/Local Data/Generators")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Generator.json - This is the random npcs and stuff for the dm to generate
    /// </summary>
    public class DS_GeneratorsList : BC_JSONLists
    {
        public DS_GeneratorsJSON GeneratorsJSON = new DS_GeneratorsJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_GeneratorsJSON>(ref GeneratorsJSON);
        }

        public override void SaveJSON()
        {
            GeneratorsJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_GeneratorsJSON>(ref GeneratorsJSON);
        }


        /// <summary>
        /// Linear scan that returns the first entry whose Category matches exactly, or null if none
        /// does. The generator type is ignored here, unlike in the overload below.
        /// </summary>
        public DS_GeneratorsJSON.DS_GeneratorData GetGeneratorCategory(string _LookupCategory)
        {
            foreach (var Data in GeneratorsJSON.GeneratorData)
            {
                if (Data.Category == _LookupCategory)
                {
                    return Data;
                }
            }
            return null;
        }

        /// <summary>
        /// Both Category and CategoryTypes must match, with CategoryTypes compared to the enum's
        /// integer value. The first such entry is returned, or null if there is none.
        /// </summary>
        public DS_GeneratorsJSON.DS_GeneratorData GetGeneratorCategory(ENUM_GeneratorType _GeneratorType, string _LookupCategory)
        {
            foreach (var _Generator in GeneratorsJSON.GeneratorData)
            {
                if (_Generator.Category == _LookupCategory)
                {
                    if (_Generator.CategoryTypes == (int)_GeneratorType)
                    {
                        return _Generator;
                    }
                }
            }
            return null;
        }

        public string GetGenerationItem(ENUM_GeneratorType _GeneratorType, string _Category, int _Index)
        {
            var Generator = GetGeneratorCategory(_GeneratorType, _Category);
            // A missing generator yields the text "Generator Not Found" rather than null. _Index
            // is not range-checked here.
            return Generator != null ? Generator.Items[_Index] : "Generator Not Found";
        }

        public void GetRandomItems(ENUM_GeneratorType _GeneratorType, string _Category, int _NumberOfItems, UnityEngine.Events.UnityAction<string[]> _Finished)
        {
            var Generator = GetGeneratorCategory(_GeneratorType, _Category);
            if (Generator != null && Generator.Items.Count > 1)
            {
                // The count is clamped to the list size, so asking for 10 items from a 4-item list
                // requests 4 indexes.
                new RandomItems(Generator.Items.Count < _NumberOfItems ? Generator.Items.Count : _NumberOfItems, Generator, _Finished);
            }
            else if (Generator != null && Generator.Items.Count == 1)
            {
                // With exactly one item, the callback runs synchronously with that item, whatever
                // _NumberOfItems is.
                _Finished.Invoke(new string[] { Generator.Items[0] });
            }
            else
            {
                // A missing generator or an empty Items list also reports synchronously, passing
                // null.
                _Finished.Invoke(null);
            }
        }

        class RandomItems
        {
            private DS_GeneratorsJSON.DS_GeneratorData ItemGenerator;
            private UnityEngine.Events.UnityAction<string[]> Finished = null;
            private string Identifier;

            public RandomItems(int _Qty, DS_GeneratorsJSON.DS_GeneratorData _ItemGenerator, UnityEngine.Events.UnityAction<string[]> _Finished)
            {
                // Subscribes before the request is made so the reply cannot arrive unheard. The
                // subscription also keeps this object reachable until its reply arrives.
                Singleton<TRManager>.Instance.OnGenerateIntegerFinished += RandomReceived;
                this.ItemGenerator = _ItemGenerator;
                this.Finished = _Finished;
                // Requests _Qty integers from 0 to Count - 1, which is the valid index range (4
                // items give 0 to 3). The returned id is kept so the reply can be matched.
                this.Identifier = Singleton<TRManager>.Instance.GenerateInteger(0, _ItemGenerator.Items.Count - 1, _Qty, Identifier);
            }

            ~RandomItems()
            {
                Singleton<TRManager>.Instance.OnGenerateIntegerFinished -= RandomReceived;
            }

            private void RandomReceived(List<int> _Indexes, string _IDs)
            {
                // Every pending request receives every reply, so only the one whose id matches
                // acts on it.
                if (_IDs == Identifier)
                {
                    // Unsubscribing before building the result means this request answers at most
                    // once.
                    Singleton<TRManager>.Instance.OnGenerateIntegerFinished -= RandomReceived;
                    var ItemsFetched = new string[_Indexes.Count];
                    for (int Index = 0; Index < _Indexes.Count; Index++)
                    {
                        ItemsFetched[Index] = ItemGenerator.Items[_Indexes[Index]];
                    }
                    Finished.Invoke(ItemsFetched);
                }
            }

        }
    }
}
