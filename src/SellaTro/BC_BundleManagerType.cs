/*
 * Fills one row of a bundle list and binds its buttons through one of two SetItemData overloads.
 * One is for a bundle already installed and offers remove, preview and update; the other is for a
 * pack index entry and offers install and preview. Both stripe the row background by index parity,
 * write type, folder ID and name, record the bundle and base game set IDs, and replace the button
 * listeners. CanRemove and CanInstall are virtual gates checked when a button is clicked, not when
 * the row is filled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class BC_BundleManagerType : MonoBehaviour
    {
        #region Instance Variables

        /// <summary>
        /// Odd rows are drawn lighter than even rows on the same white base: alpha 100/255 here
        /// against 180/255 below.
        /// </summary>
        private Color _OddLine = new Color(1f, 1f, 1f, 100f / 255f);
        private Color _EvenLine = new Color(1f, 1f, 1f, 180f / 255f);

        [SerializeField]
        private Button PreviewButton = null;

        [SerializeField]
        private Button InstallButton = null;

        [SerializeField]
        private Button RemoveButton = null;

        [SerializeField]
        private Button UpdateButton = null;

        [SerializeField]
        private Image BetaImage = null;

        [SerializeField]
        private Image ComingSoonImage = null;

        public Image BackImage;
        [SerializeField]
        protected TextMeshProUGUI Type;

        [SerializeField]
        protected TextMeshProUGUI ID;

        [SerializeField]
        protected TextMeshProUGUI Name;

        protected string BaseGameSetID;
        protected string BundleID;

        #endregion

        #region Class Methods

        public virtual void Init()
        {
        }


        /// <summary>
        /// The default allows every removal. An override returning false makes the remove click do
        /// nothing, because the check runs inside the click handler.
        /// </summary>
        protected virtual bool CanRemove()
        {
            return true;
        }

        protected virtual bool CanInstall()
        {
            return true;
        }

        public virtual void SetItemData(string _Type, Data.DS_PackIndex.DS_PackIndexData _PackIndexData, Data.DS_BundlesJSON.DS_BundleData _ItemData, int _ItemIndex, UnityAction _RemoveAction, UnityAction _PreviewAction, UnityAction _UpdateAction)
        {
            // On an installed-bundle row, install is always hidden and remove always shown. Update
            // appears only when Version exceeds InstalledVersion, e.g. 3 against 2.
            PreviewButton.gameObject.SetActive(_PackIndexData.Preview == "Y");
            InstallButton.gameObject.SetActive(false);
            RemoveButton.gameObject.SetActive(true);
            UpdateButton.gameObject.SetActive(_ItemData.Version > _ItemData.InstalledVersion);
            ComingSoonImage.gameObject.SetActive(false);
            BetaImage.gameObject.SetActive(_PackIndexData.Status == "B" || _PackIndexData.Status == "SB");

            var myButton = RemoveButton;

            // Index parity picks the stripe: index 4 gives the even colour and index 3 the odd
            // one.
            if (_ItemIndex % 2 == 0)
                BackImage.color = _EvenLine;
            else
                BackImage.color = _OddLine;
            if (_ItemData.Version > _ItemData.InstalledVersion)
                Type.text = string.Format("<color=#C30002>{0}<br>(Update Available)</color>", _Type, _ItemData.Version);
            else
                Type.text = string.Format("<color=#3F1900>{0}</color>", _Type);

            ID.text = _ItemData.FolderID;
            Name.text = _ItemData.Name;
            BundleID = _ItemData.BundleID;
            BaseGameSetID = _ItemData.BaseGameSetID;

            // Clearing listeners first means a second SetItemData call on the same row replaces
            // its handlers instead of adding more, so one click runs one action.
            myButton.onClick.RemoveAllListeners();
            myButton.onClick.AddListener(delegate
            {
                if (CanRemove())
                    _RemoveAction?.Invoke();
            });
            PreviewButton.onClick.RemoveAllListeners();
            PreviewButton.onClick.AddListener(delegate { _PreviewAction?.Invoke(); });
            UpdateButton.onClick.RemoveAllListeners();
            UpdateButton.onClick.AddListener(delegate { _UpdateAction?.Invoke(); });
        }

        public virtual void SetItemData(string _Type, Data.DS_PackIndex.DS_PackIndexData _ItemData, int _ItemIndex, UnityAction _InstallAction, UnityAction _PreviewAction)
        {
            PreviewButton.gameObject.SetActive(_ItemData.Preview == "Y");
            // Install is offered for status A, P, U or B, and for SB only when CS_Globals.SubMode
            // is greater than the total-immersion constant. Status S alone shows the coming-soon
            // badge with no install button.
            InstallButton.gameObject.SetActive(_ItemData.Status == "A" || _ItemData.Status == "P" || _ItemData.Status == "U" || _ItemData.Status == "B" || (_ItemData.Status == "SB" && CS_Globals.SubMode > CS_GlobalConst.___SUBMODE_TOTALIMMERSION__));
            RemoveButton.gameObject.SetActive(false);
            UpdateButton.gameObject.SetActive(false);
            ComingSoonImage.gameObject.SetActive(_ItemData.Status == "S" || _ItemData.Status == "SB");
            BetaImage.gameObject.SetActive(_ItemData.Status == "B" || _ItemData.Status == "SB");

            var myButton = InstallButton;

            if (_ItemIndex % 2 == 0)
                BackImage.color = _EvenLine;
            else
                BackImage.color = _OddLine;

            Type.text = string.Format("<color=#3F1900>{0}</color>", _Type);
            ID.text = _ItemData.FolderID;
            Name.text = _ItemData.Name;
            // This overload takes the bundle ID from the pack index entry's ID field rather than
            // from a BundleID field.
            BundleID = _ItemData.ID;
            BaseGameSetID = _ItemData.BaseGameSetID;

            myButton.onClick.RemoveAllListeners();
            myButton.onClick.AddListener(delegate { if (CanInstall()) _InstallAction?.Invoke(); });
            PreviewButton.onClick.RemoveAllListeners();
            PreviewButton.onClick.AddListener(delegate { _PreviewAction?.Invoke(); });
        }

        #endregion
    }
}
