/*
 * Fills one row of a dice-polling list with an optional image, a name and one cell per roll. Each
 * cell is a button that passes the row's data to the callback at the same index. Rolls stay blank
 * until the character has rolled; after that each shows green when it meets or beats the DC value
 * at the same index and red otherwise.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ListItemDicePolling : MonoBehaviour
    {
        [SerializeField] private Image CharacterImage = null;
        [SerializeField] private TextMeshProUGUI CharacterName = null;
        [SerializeField] private TextMeshProUGUI[] CharacterDC = null;
        [SerializeField] private Button[] DCClick = null;    

        public void Init()
        { }

        /// <summary>
        /// CharacterDC, DCClick, _ClickChangeDCs and _DCValues are all indexed by roll index, so
        /// each must have at least CharacterRoll.Length entries.
        /// </summary>
        public void SetItemData(CS_DicePollingEngine.DicePollingData _DicePollingItemData, int[] _DCValues, UnityAction<CS_DicePollingEngine.DicePollingData>[] _ClickChangeDCs, bool _Selected, int _Index)
        {
            if (CharacterImage != null)
            {
                if (_DicePollingItemData.CharacterImage != null)
                {
                    CharacterImage.sprite = _DicePollingItemData.CharacterImage.ConvertToSprite();
                    CharacterImage.gameObject.SetActive(true);
                }
                else { CharacterImage.gameObject.SetActive(false); }
            }

            CharacterName.text = _DicePollingItemData.CharacterName;

            for (int i = 0; i < _DicePollingItemData.CharacterRoll.Length; i++)
            {
                // A per-iteration copy of i, so each click handler keeps its own index; capturing
                // i directly would leave every handler seeing its final value.
                int ClickIndex = i;

                CharacterDC[i].text = _DicePollingItemData.CharacterRoll[i].ToString();

                DCClick[i].onClick.RemoveAllListeners();
                DCClick[i].onClick.AddListener(() => 
                { 
                    _ClickChangeDCs[ClickIndex].Invoke(_DicePollingItemData); 
                });

                if (!_DicePollingItemData.CharacterHasRolled) { CharacterDC[i].text = ""; }            
            }

            if(_DicePollingItemData.CharacterHasRolled)
            {
                for (int i = 0; i < _DicePollingItemData.CharacterRoll.Length; i++)
                {                
                    // Meeting the DC counts as a success: a roll of 12 against a DC of 12 is
                    // green, and 11 is red.
                    if (_DicePollingItemData.CharacterRoll[i] >= _DCValues[i])
                    { CharacterDC[i].text = "<color=green>" + _DicePollingItemData.CharacterRoll[i].ToString() + "</color>"; }
                    else
                    { CharacterDC[i].text = "<color=red>" + _DicePollingItemData.CharacterRoll[i].ToString() + "</color>"; }
                }
            }
        }
    }
}
