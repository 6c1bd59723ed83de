/*
 * Builds and manages a scrolling list of rows, one per GenericMultiSelect, instantiated under
 * ItemRoot from one of two prefabs depending on UseClickActionButton. ListItemData tracks the live
 * rows in creation order and is what sorting, lookup, ID collection and teardown work from. Rows
 * call back into DeleteItem and ClickItem, which forward to the delete and edit actions stored by
 * the last GenerateListView call. Rows added later with AddItem use those same stored actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
	[ExecuteInEditMode]
	public class CS_ListScroller : MonoBehaviour
	{
		[Header("List View Components")]
		[SerializeField] private string Title;
		[SerializeField] private Boolean HideAddButton = false;
		[SerializeField] private Boolean HideDeleteLineButton = false;
		[SerializeField] private Boolean UseClickActionButton;

		[Header("Cached Components")]
		[SerializeField] private TextMeshProUGUI TitleText = null;
		[SerializeField] private GameObject ListItemPrefab = null;
		[SerializeField] private GameObject ListItemWithButtonPrefab = null;
		[SerializeField] private ScrollRect ListScrollRect = null;

		public Button AddButton = null;
		public GameObject ItemRoot = null;
		public List<CS_ListScrollerItem> ListItemData = new List<CS_ListScrollerItem>();

		private UnityAction<String, CS_ListScrollerItem> EditAction = null;
		private UnityAction<String> DeleteAction = null;

		private void Start()
		{
			if (TitleText != null)
				TitleText.text = Title;

			if (AddButton != null)
				AddButton.gameObject.SetActive(!HideAddButton);
		}

		/// <summary>
		/// Clear runs first, so each call replaces the rows rather than appending. The actions
		/// passed here also serve rows added later through AddItem.
		/// </summary>
		public void GenerateListView(List<GenericMultiSelect> _ListItems, UnityAction<String, CS_ListScrollerItem> _EditAction = null, UnityAction<String> _DeleteAction = null)
		{
			Clear();

			EditAction = _EditAction;
			DeleteAction = _DeleteAction;

			for (Int32 i = 0; i < _ListItems.Count; i++)
			{
				CS_ListScrollerItem ListItem;

				if (UseClickActionButton)
					ListItem = Instantiate(ListItemWithButtonPrefab, ItemRoot.transform).GetComponent<CS_ListScrollerItem>();
				else
					ListItem = Instantiate(ListItemPrefab, ItemRoot.transform).GetComponent<CS_ListScrollerItem>();

                ListItem.ItemDeleteButton.gameObject.SetActive(!HideDeleteLineButton);
                ListItem.AssignItem(_ListItems[i], (_ID, _Item) => DeleteItem(_ID, _Item), (_ID, _Item) => ClickItem(_ID, _Item), false);
				ListItemData.Add(ListItem);
			}

			// Scrolls back to the top after filling.
			ListScrollRect.verticalNormalizedPosition = 1;
		}

		/// <summary>
		/// Each sorted row in turn is moved to first sibling, so the last row in the sorted list
		/// ends on top and the display order is the reverse of the LINQ order. With ascending true,
		/// values 1,3,2 sort to 3,2,1 and display as 1,2,3. Ties fall back to ID. ListItemData
		/// itself keeps its old order.
		/// </summary>
		public void SortByValue(Boolean _AccendingOrder)
		{
			List<CS_ListScrollerItem> ListScrollItems = null;

			if (_AccendingOrder)
				ListScrollItems = ListItemData.OrderByDescending(x => x.ItemData.Value).ThenByDescending(x => x.ItemData.ID).ToList();
			else
				ListScrollItems = ListItemData.OrderBy(x => x.ItemData.Value).ThenBy(x => x.ItemData.ID).ToList();

			for (Int32 i = 0; i < ListScrollItems.Count; i++)
				ListScrollItems[i].gameObject.transform.SetAsFirstSibling();
		}

		private void DeleteItem(String _IDToRemove, CS_ListScrollerItem _ListScrollerItem)
		{
			// Rows are matched by reference, not ID, so with duplicate IDs only the pressed row
			// goes. The delete action runs after the row has left ListItemData.
			for (Int32 i = ListItemData.Count - 1; i >= 0; i--)
			{
				if (ListItemData[i] == _ListScrollerItem)
				{
					Destroy(ListItemData[i].gameObject);
					ListItemData.RemoveAt(i);
					DeleteAction?.Invoke(_IDToRemove);
					break;
				}
			}
		}

		private void ClickItem(String _IDClicked, CS_ListScrollerItem _ListScrollerItem)
		{
			EditAction?.Invoke(_IDClicked, _ListScrollerItem);
		}

		public void AddItem(GenericMultiSelect _ItemToAdd)
		{
			CS_ListScrollerItem ListItem;

			if (UseClickActionButton)
				ListItem = Instantiate(ListItemWithButtonPrefab, ItemRoot.transform).GetComponent<CS_ListScrollerItem>();
			else
				ListItem = Instantiate(ListItemPrefab, ItemRoot.transform).GetComponent<CS_ListScrollerItem>();

            ListItem.AssignItem(_ItemToAdd, (_ID, _Item) => DeleteItem(_ID, _Item), (_ID, _Item) => ClickItem(_ID, _Item), false);
            ListItem.ItemDeleteButton.gameObject.SetActive(!HideDeleteLineButton);
            ListItemData.Add(ListItem);
		}

		public void EditItemDisplayText(String _ID, String _DisplayText, CS_ListScrollerItem _ListScrollerItem = null)
		{
			for (Int32 i = 0; i < ListItemData.Count; i++)
			{
				// With no row given, the first row whose ID matches, ignoring case, is changed.
				// With a row given, only that exact row is changed and the ID is not checked.
				if ((_ListScrollerItem == null && ListItemData[i].ItemData.ID.Equals(_ID, StringComparison.OrdinalIgnoreCase))
					|| (_ListScrollerItem != null && _ListScrollerItem == ListItemData[i]))
				{
					ListItemData[i].ItemDeleteButton.gameObject.SetActive(!HideDeleteLineButton);
					ListItemData[i].ChangeTitleText(_DisplayText);
					break;
				}
			}
		}

		public List<String> GetIDs()
		{
			List<String> ListItemIDs = new List<String>();

			for (Int32 i = 0; i < ListItemData.Count; i++)
				ListItemIDs.Add(ListItemData[i].ItemData.ID);

			return ListItemIDs;
		}

		public void Clear()
		{
			// Unity defers Destroy to the end of the frame, so the rows stay visible until then,
			// but ListItemData is emptied at once.
			for (Int32 i = ListItemData.Count -1; i >= 0; i--)
				Destroy(ListItemData[i].gameObject);

			ListItemData?.Clear();
		}

		public void SetEnabled(Boolean _IsEnabled)
		{
			// Add and delete buttons that are hidden are left untouched.
			if(!HideAddButton) AddButton.interactable = _IsEnabled;

            if (!HideDeleteLineButton)
            {
                for (int i = 0; i < ListItemData.Count; i++)
                    ListItemData[i].ItemDeleteButton.interactable = _IsEnabled;
            }
		}
	}
}
