/*
 * Binds one row of a UI list to text and callbacks supplied by the caller. Each SetItemData
 * overload writes the label, clears the button's click listeners added by earlier calls, and
 * registers a wrapper that invokes the new action. A reused row therefore does not fire callbacks
 * from its previous data. The toggle overloads also rebind the checkbox and can dim the label.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

using SellaTro;

namespace SellaTro
{
    public class CS_ListItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI DisplayLabel = null;
        [SerializeField] public Button ButtonClick = null;
        [SerializeField] public Toggle ToggleBox = null;


        public void Init(bool _EnableCheckBox = false)
        {

        }

        public void SetItemData(string DisplayString, int itemIndex, UnityAction _ClickAction)
        {
            DisplayLabel.text = DisplayString;
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() =>
            {
                _ClickAction();
            });
        }

        public void SetItemData(string DisplayString, int itemIndex, UnityAction _ClickAction, UnityAction<bool> _ToggleChangeAction, bool _Selected)
        {
            // Forwards with greying out turned off, so the label is drawn in opaque white.
            SetItemData(DisplayString, itemIndex, _ClickAction, _ToggleChangeAction, _Selected, false);
        }
        public void SetItemData(string DisplayString, int itemIndex, UnityAction _ClickAction, UnityAction<bool> _ToggleChangeAction, bool _Selected, bool _GreyOut)
        {
            DisplayLabel.text = DisplayString;
            // A greyed-out row keeps its white hue at reduced alpha. Otherwise the colour is reset
            // to plain white, which undoes any dimming from an earlier call on the same row.
            DisplayLabel.color = _GreyOut ? new Color(1f, 1f, 1f, 0.3137255f) : Color.white;

            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() =>
            {
                _ClickAction();
            });

            ToggleBox.onValueChanged.RemoveAllListeners();
            ToggleBox.onValueChanged.AddListener((x) => 
            {
                _ToggleChangeAction(x);
            });
            // The state is assigned after the new listener is attached. If the value differs from
            // the current one, the toggle raises onValueChanged and calls _ToggleChangeAction
            // immediately.
            ToggleBox.isOn = _Selected;
        }


    }
}
