/*
 * One list row: it shows a title, holds the GenericMultiSelect it represents, and reports delete
 * and click presses to its owner through callbacks set by AssignItem. Start wires the buttons
 * once, and the callbacks are read only at press time, so AssignItem may run before or after
 * Start. An optional value editor opens an integer dialog ranging from 0 up to Int32.MaxValue and
 * writes the chosen value back as text.
 */
using SellaTro.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_ListScrollerItem : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI ItemText = null;
		public Button ItemDeleteButton = null;
		[SerializeField] private Button ItemClickedButton = null;
		[SerializeField] private CS_EditWithButton ValueEditor = null;

		[NonSerialized] public GenericMultiSelect ItemData = null;
		private UnityAction<String, CS_ListScrollerItem> DeleteAction = null;
		private UnityAction<String, CS_ListScrollerItem> ClickAction = null;


		private void Start()
		{
			if (ItemDeleteButton != null)
			{
				ItemDeleteButton.onClick.AddListener(() =>
				{
					DeleteAction?.Invoke(ItemData.ID, this);
				});
			}

			if (ItemClickedButton != null)
			{
				ItemClickedButton.onClick.AddListener(() =>
				{
					ClickAction?.Invoke(ItemData.ID, this);
				});
			}

			if (ValueEditor != null)
			{
				ValueEditor.InputFieldButton.onClick.AddListener(() =>
				{
					// The dialog opens at the editor's current value.
					ModalPanelDetails<UnityAction<Int32>> PopupDetails = new ModalPanelDetails<UnityAction<Int32>>("", "Select new value?  Set to {0}.");
					PopupDetails.Button1Details = new EventButtonDetails<UnityAction<Int32>>("OK", (_PlayerCount) => { ValueEditor.AssignValues(_PlayerCount.ToString()); });
					CS_DialogModule.DialogController.GetQuickIntAdv(PopupDetails, ValueEditor.GetDBValueInt(), 0, Int32.MaxValue);
				});
			}
		}


		public void AssignItem(GenericMultiSelect _ItemData, UnityAction<String, CS_ListScrollerItem> _DeleteAction, UnityAction<String, CS_ListScrollerItem> _ClickAction, Boolean _ShowValue = false)
		{
			ItemData = _ItemData;
			ItemText.text = ItemData.Title;
			DeleteAction = _DeleteAction;
			ClickAction = _ClickAction;

			if (ValueEditor != null)
			{
				ValueEditor.AssignValues(_ItemData.Value.ToString());
				ValueEditor.gameObject.SetActive(_ShowValue);
			}

			// The click button shows only when both a click action and the button exist.
			if (_ClickAction == null || ItemClickedButton == null)
			{
				if (ItemClickedButton != null)
					ItemClickedButton.gameObject.SetActive(false);
			}
			else
			{
				ItemClickedButton.gameObject.SetActive(true);
			}
		}

		public void ChangeTitleText(String _NewTitle)
		{
			ItemText.text = _NewTitle;
		}
	}
}
