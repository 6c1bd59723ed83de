/*
 * Lists the active character's classes with each class's hit dice and how many are left, and lets
 * the user pick one. OpenSelection sets up to four optional buttons, fills TempList sorted by
 * class name, and selects the first entry. Clicking a row goes through PeformSearch, which sets
 * the selection and ReturnValue, then relabels the select button and enables or disables it by the
 * dice left. Each button handler passes ReturnValue to the caller's callback and closes the
 * dialog.
 */
using System.Linq;
using SellaTro.Data;
using SuperScrollView;
using static SellaTro.Data.DS_CharacterSingleJSON;
using static SellaTro.CS_DialogModule;
using SellaTro.UI;

namespace SellaTro
{
    public class CS_HitDiceDialog : BC_BuilderDialog<DS_ClassesData>
    {
        ModalPanelDetails<UnityEngine.Events.UnityAction<DS_ClassesData>> ThisDialog;
        DS_ClassesData ReturnValue;

        /// <summary>
        /// Opens the Standard Dialog
        /// </summary>
        public void OpenSelection(ModalPanelDetails<UnityEngine.Events.UnityAction<DS_ClassesData>> _DialogDetail, string _Prompt)
        {
            ThisDialog = _DialogDetail;
            //MAIN
            DialogHeader.SetText(ThisDialog.Header);
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            //BUTTONS
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);
            // Buttons start hidden and are shown only when their details are supplied. Old
            // listeners are removed so a reopened dialog calls only the current callbacks.
            if (ThisDialog.Button1Details != null)
            {
                CloseButton.onClick.RemoveAllListeners();
                CloseButton.onClick.AddListener(PressButton1);
                CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);
                CloseButton.gameObject.SetActive(true);
            }
            if (ThisDialog.Button2Details != null)
            {
                SelectButton.onClick.RemoveAllListeners();
                SelectButton.onClick.AddListener(PressButton2);
                SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle);
                SelectButton.gameObject.SetActive(true);
            }
            if (ThisDialog.Button3Details != null)
            {
                CancelAllButton.onClick.RemoveAllListeners();
                CancelAllButton.onClick.AddListener(PressButton3);
                CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle);
                CancelAllButton.gameObject.SetActive(true);
            }
            if (ThisDialog.Button4Details != null)
            {
                SaveAllButton.onClick.RemoveAllListeners();
                SaveAllButton.onClick.AddListener(PressButton4);
                SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);
                SaveAllButton.gameObject.SetActive(true);
            }

            PopulateScrollSelect();
            Open();
            CS_UtilitiesUI.AutoSelectInput(SearchInput);
            // The dialog opens before this check, so a character with no classes sees it close
            // straight away behind an information box. The wording comes from entry 16 of
            // MainCommonAttributes.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16] + " Available", "There are no " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16] + " to select.", 0f);
                Close();
            }
        }

        /// <summary>
        /// Passes the current class to the first button's callback and closes. The other three
        /// handlers do the same for their own buttons.
        /// </summary>
        void PressButton1()
        {
            ThisDialog.Button1Details.Action(ReturnValue);
            Close();
        }

        void PressButton2()
        {
            ThisDialog.Button2Details.Action(ReturnValue);
            Close();
        }

        void PressButton3()
        {
            ThisDialog.Button3Details.Action(ReturnValue);
            Close();
        }

        void PressButton4()
        {
            ThisDialog.Button4Details.Action(ReturnValue);
            Close();
        }

        void PopulateScrollSelect()
        {
            // Sorting by name sets the row order, which makes the first class selected the
            // alphabetically first one.
            TempList = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.OrderBy(_Order => _Order.Name).ToList();
            int MainIndex = 0;
            ScrollListView.enabled = true;
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(MainIndex, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                // With no classes, the select button is hidden again, because its details may have
                // shown it above.
                SelectButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Builds rows for the list view: out-of-range or null entries get no row, and Init runs
        /// once per pooled item. Each row's click selects its class by name.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
            {
                return null;
            }
            DS_ClassesData itemData = TempList[index];
            if (itemData == null)
            {
                return null;
            }
            LoopListViewItem2 item = listView.NewListViewItem("ListItem");
            CS_ListItem itemScript = item.GetComponent<CS_ListItem>();
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }
            UnityEngine.Events.UnityAction _Action = delegate { PeformSearch(itemData.Name); };
            // The pos tags place three columns at 10px, 40% and 60% of the row. For example, class
            // Fighter with HitDice d10 and 2 of 5 left reads Fighter, d10, (2/5 left).
            itemScript.SetItemData($"<align=left><pos=10px>{itemData.Name}<pos=40%>{itemData.HitDice}<pos=60%>({itemData.HitDiceLeft}/{itemData.HitDiceMax} left)", index, _Action);
            return item;
        }

        /// <summary>
        /// Finds the class by exact name and returns its index in TempList. The select button
        /// follows HitDiceLeft: with 0 left it shows the No … Left label and is disabled. With 1 or
        /// more it shows the Use label and can be pressed.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            ReturnValue = CurrentlySelectedItem;
            if (CurrentlySelectedItem.HitDiceLeft > 0)
                SelectButtonText.SetText($"Use \"{CurrentlySelectedItem.Name}\" {CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16]}");
            else
                SelectButtonText.SetText($"No \"{CurrentlySelectedItem.Name}\" {CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16]} Left");
            SelectButton.interactable = CurrentlySelectedItem.HitDiceLeft > 0;

            return TempList.IndexOf(CurrentlySelectedItem);
        }
    }
}
