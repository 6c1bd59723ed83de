/*
 * Asks for a price: an amount, how many units that amount buys, and a coin type. The two overloads
 * that take a CS_Cost or a string funnel into the five-argument GetQuickCost. It wires the
 * buttons, fills the coin dropdown, loads the defaults and opens the dialog. A button press builds
 * a CS_Cost from the current field values, hands it to that button's callback, and closes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using SellaTro.Data;

namespace SellaTro {
    public class CS_QuickCostDialogBox : CS_DialogBox {

        [HeaderAttribute("Quick Cost Main")]
        [SerializeField]
        private CS_EditWithButton CostEditor = null;
        [SerializeField]
        private CS_EditWithButton PurchaseQtyEditor = null;
        [SerializeField]
        private CS_DropDownWithButtonNew CoinageDropDown = null;

        /// <summary>
        /// Supplies the callbacks the PressButton handlers invoke.
        /// </summary>
        private ModalPanelDetails<UnityAction<CS_Cost>> ThisDialog;

        public void AskQuestion(ModalPanelDetails _DialogDetail) {
        }

        public void GetQuickCost(ModalPanelDetails<UnityAction<CS_Cost>> _DialogDetail, CS_Cost _DefaultCost) {
            // Unpacks the cost's fields into the five-argument overload, which does all the setup;
            // a null _DefaultCost throws here.
            GetQuickCost(_DialogDetail, _DefaultCost.Abbr, _DefaultCost.Cost, _DefaultCost.Dec, _DefaultCost.Per);
        }

        public void GetQuickCost(ModalPanelDetails<UnityAction<CS_Cost>> _DialogDetail, string _DefaultStringCost) {
            CS_Cost Temp = ParseCostFormat(_DefaultStringCost);
            // When parsing yields null, an information box is shown and Close is called without
            // the dialog ever opening.
            if (Temp == null) {
                CS_DialogModule.DialogController.DisplayInformationBox("Bad Cost Format", "The cost format is not in the correct format.");
                Close();
            }
            else GetQuickCost(_DialogDetail, Temp);
        }

        public void GetQuickCost(ModalPanelDetails<UnityAction<CS_Cost>> _DialogDetail, string _DefaultType, int _DefaultAmount, int _DefaultDecimal, int _DefaultPer) {
            ThisDialog = _DialogDetail;
            DialogDescription.SetText(ThisDialog.Message);
            AutoCloseAfterSeconds = 0.0f;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            //Hide stuff
            iconImage.gameObject.SetActive(true);
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            //Display features and assign actions
            if (ThisDialog.IconImage) {
                iconImage.sprite = ThisDialog.IconImage;
                iconImage.gameObject.SetActive(true);
            }

            // RemoveAllListeners before AddListener keeps a reused dialog from stacking handlers
            // on the four main buttons.
            if (_DialogDetail.Button1Details != null) {
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(PressButton1);
                button1Text.text = ThisDialog.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }

            if (ThisDialog.Button2Details != null) {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(PressButton2);
                button2Text.text = ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }

            if (ThisDialog.Button3Details != null) {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(PressButton3);
                button3Text.text = ThisDialog.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }

            if (ThisDialog.Button4Details != null) {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(PressButton4);
                button4Text.text = ThisDialog.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }

            // The cost field's button opens an integer prompt seeded with the current value, and
            // its OK callback writes the chosen number back into the editor.
            CostEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<int>> IntModalPanel = new ModalPanelDetails<UnityAction<int>>("", "How much will this item cost?  New Cost: {0}");
                IntModalPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", delegate (int _ValueToAssign) {
                    CostEditor.AssignValues(_ValueToAssign.ToString());
                });
                CS_DialogModule.DialogController.GetQuickIntAdv(IntModalPanel, CostEditor.GetDBValueInt());
            });
            PurchaseQtyEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<int>> IntModalPanel = new ModalPanelDetails<UnityAction<int>>("", "How many do you get for this price?  New Purchase Qty: {0}");
                IntModalPanel.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", delegate (int _ValueToAssign) {
                    PurchaseQtyEditor.AssignValues(_ValueToAssign.ToString());
                });
                // Same as the cost prompt, but this call also passes 0 and 500.
                CS_DialogModule.DialogController.GetQuickIntAdv(IntModalPanel, PurchaseQtyEditor.GetDBValueInt(), 0, 500);
            });

            // Coin names are shown from the currency exchange table, with abbreviations passed as
            // the second list; GetReturnFormat reads the string at the selected index, which is
            // how a pick becomes an Abbr.
            CoinageDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CurrencyExchangeTable.Select(_Coinage => _Coinage.Name).ToList(), null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CurrencyExchangeTable.Select(_CoinageTypes => _CoinageTypes.Abbr).ToList());

            CostEditor.AssignValues("0");
            PurchaseQtyEditor.AssignValues("1");
            CoinageDropDown.DropDownField.value = 0;

            // The defaults overwrite the baseline values set just above; the dropdown selects
            // whatever index GetIndex reports for _DefaultType.
            CostEditor.AssignValues(_DefaultAmount.ToString());
            PurchaseQtyEditor.AssignValues(_DefaultPer.ToString());
            CoinageDropDown.DropDownField.value = CoinageDropDown.GetIndex(_DefaultType);

            Open();
        }

        private CS_Cost ParseCostFormat(string _StringCost) {
            if (_StringCost.IndexOf('|') > 0) {

            }
            if (_StringCost.IndexOf('.') > 0) {

            }
            return null;
        }

        private CS_Cost GetReturnFormat() {
            // Built from the editors' current integers and the selected abbreviation, with Dec
            // always 0.
            return new CS_Cost() { Cost = CostEditor.GetDBValueInt(), Abbr = CoinageDropDown.GetStringValueByIndex(CoinageDropDown.DropDownField.value), Dec = 0, Per = PurchaseQtyEditor.GetDBValueInt() };
        }

        private void PressButton1() {
            // Each button handler passes a fresh CS_Cost to its own callback, then closes the
            // dialog.
            ThisDialog.Button1Details.Action.Invoke(GetReturnFormat());
            Close();
        }

        private void PressButton2() {
            ThisDialog.Button2Details.Action.Invoke(GetReturnFormat());
            Close();
        }

        private void PressButton3() {
            ThisDialog.Button3Details.Action.Invoke(GetReturnFormat());
            Close();
        }

        private void PressButton4() {
            ThisDialog.Button4Details.Action.Invoke(GetReturnFormat());
            Close();
        }
    }
}
