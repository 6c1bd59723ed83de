/*
 * Binds a list row that shows a category label beside a display label. Each SetItemData call
 * replaces the button's earlier runtime click listeners with the given action.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_ListItemCategory : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI CategoryLabel = null;
        [SerializeField] private TextMeshProUGUI DisplayLabel = null;
        [SerializeField] public Button ButtonClick = null;

        public void Init(bool _EnableCheckBox = false)
        {

        }

        public void SetItemData(string _CategoryString, string _DisplayString, int _ItemIndex, UnityAction _ClickAction)
        {
            CategoryLabel.text = _CategoryString;
            DisplayLabel.text = _DisplayString;

            // Clearing first matters when the row is reused: without it, one click would invoke
            // every action bound by previous calls.
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() =>
            {
                _ClickAction();
            });
        }
    }
}
