/*
 * Fills one or two panels with icons for the condition entries in a character's stack data.
 * PrepareConditionDisplay first destroys each panel's existing children. It then instantiates the
 * prefab for each condition whose name resolves to a sprite through ConditionsData and the
 * Conditions array, and fills in the icon's stack references, value and tint. With one panel all
 * icons go there; with two panels they alternate. Afterwards each panel is shown only if it
 * received an icon, and its callback is told how many.
 */
using UnityEngine;

using SellaTro.Data;

namespace SellaTro
{
    public class CS_CharacterDetailsConditions : MonoBehaviour
    {
        [Header("Condition Details")]

        [SerializeField]
        private GameObject ConditionPrefab = null;
        /// <summary>
        /// Indexed by each condition's ImageIndex, so it must cover every index the conditions data
        /// uses.
        /// </summary>
        public Sprite[] Conditions = null;

        public void PrepareConditionDisplay(DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData, GameObject _Panel1, GameObject _Panel2,
            UnityEngine.Events.UnityAction<int> _SetPanel1, UnityEngine.Events.UnityAction<int> _SetPanel2, int _MaxPanel1, int _MaxPanel2)
        {
            /// Clear the current displays
            if (_Panel1 != null)
            {
                foreach (Transform _Child in _Panel1.transform)
                {
                    Destroy(_Child.gameObject);
                }
            }

            if (_Panel2 != null)
            {
                foreach (Transform _Child in _Panel2.transform)
                {
                    Destroy(_Child.gameObject);
                }
            }

            // Unconscious or dead characters get emptied panels. Returning here also leaves the
            // panels' active state unchanged and calls neither callback.
            if (_CharacterDetailData.IsUnconscious || _CharacterDetailData.IsDead) return;

            /// Prepare the display
            int _CountTotal = 0;
            int _CountPanel1 = 0;
            int _CountPanel2 = 0;
            Sprite _Sprite = null;
            // White at about 63% opacity, applied to every icon.
            Color _Color = new Color(1, 1, 1, 0.627451f);
            for (int i = 0; i < _CharacterDetailData.StackData.Count; i++)
            {
                if (_CharacterDetailData.StackData[i].StackID == CS_StackingModule.ENUM_StackType.Condition)
                {
                    // Counted before the sprite check, so a condition with no known sprite still
                    // shifts the two-panel alternation.
                    _CountTotal++;

                    DS_ConditionsJSON.DS_ConditionData _Condition = CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(_CharacterDetailData.StackData[i].GetStringFromArray(0));
                    if (_Condition != null) _Sprite = Conditions[_Condition.ImageIndex];
                    else _Sprite = null;

                    if (null != _Sprite)
                    {
                        CS_CharacterDetailsConditionPanel _ConditionPanel;
                        // With no second panel every icon goes to _Panel1, which must then be set
                        // for any condition to be placed.
                        if (_Panel2 == null)
                        {
                            if (_CountPanel1 >= _MaxPanel1) continue;
                            _ConditionPanel = Instantiate(ConditionPrefab, _Panel1.transform).GetComponent<CS_CharacterDetailsConditionPanel>();
                            _CountPanel1++;
                        }
                        else
                        {
                            // Odd counts go to _Panel1 and even counts to _Panel2, so conditions
                            // one, two and three land in panels 1, 2 and 1. When the chosen panel
                            // is full, the icon is skipped rather than moved to the other panel.
                            if (_CountTotal % 2 == 0)
                            {
                                if (_CountPanel2 >= _MaxPanel2) continue;
                                _ConditionPanel = Instantiate(ConditionPrefab, _Panel2.transform).GetComponent<CS_CharacterDetailsConditionPanel>();
                                _CountPanel2++;
                            }
                            else
                            {
                                if (_CountPanel1 >= _MaxPanel1) continue;
                                _ConditionPanel = Instantiate(ConditionPrefab, _Panel1.transform).GetComponent<CS_CharacterDetailsConditionPanel>();
                                _CountPanel1++;
                            }
                        }

                        // GetComponent returns null if the prefab lacks
                        // CS_CharacterDetailsConditionPanel; the instance is then left unfilled.
                        if (_ConditionPanel != null)
                        {
                            _ConditionPanel.StackData = _CharacterDetailData.StackData[i];
                            _ConditionPanel.StackListData = _CharacterDetailData.StackData;
                            _ConditionPanel.StackValue = CS_StackingModule.GetStackValue(_CharacterDetailData.StackData, CS_StackingModule.ENUM_StackType.Condition, _CharacterDetailData.StackData[i].GetStringFromArray(0), 0);

                            _ConditionPanel.ConditionImage.sprite = _Sprite;
                            _ConditionPanel.ConditionImage.color = _Color;
                            // The entry's first integer is shown only when it is nonzero; a zero
                            // hides the text object.
                            if (_CharacterDetailData.StackData[i].GetIntFromArray(0) != 0)
                            {
                                _ConditionPanel.ValueText.text = _CharacterDetailData.StackData[i].GetIntFromArray(0).ToString();
                                _ConditionPanel.ValueText.gameObject.SetActive(true);
                            }
                            else
                            {
                                _ConditionPanel.ValueText.text = "";
                                _ConditionPanel.ValueText.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }

            /// Show the panels
            if (_Panel1 != null && _CountPanel1 > 0)
            {
                // Each callback receives the number of icons placed on its panel, so 3 icons
                // invokes _SetPanel1 with 3. A panel with no icons is hidden and its callback is
                // not called.
                _Panel1.SetActive(true);
                _SetPanel1?.Invoke(_CountPanel1);
            }
            else if (_Panel1 != null) _Panel1.SetActive(false);

            if (_Panel2 != null && _CountPanel2 > 0)
            {
                _Panel2.SetActive(true);
                _SetPanel2?.Invoke(_CountPanel2);
            }
            else if (_Panel2 != null) _Panel2.SetActive(false);
        }
    }
}
