/*
 * Fills one row of a connected-players list: the background shade alternates by row index, the
 * text shows the player's name and network ID, and the button hands this row's player data to an
 * action supplied by the caller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SyncDevicesItemType : MonoBehaviour
    {
        // - - - - - DEFINITIONS - - - - -
        public delegate void CompletedDelegate(bool _Successful);

        // - - - - - VARIABLES - - - - -
        public Image                BackImage;

        Color                       _OddLine = new Color(1.0f, 1.0f, 1.0f, 0.39215687f);
        Color                       _EvenLine = new Color(1.0f, 1.0f, 1.0f, 0.7058824f);

        [SerializeField] protected  TextMeshProUGUI     DeviceText;
        [SerializeField] protected  TextMeshProUGUI     DescriptionText;
        [SerializeField] Button     ViewButton = null;
        [SerializeField] Sprite     ReadySprite = null;

        [SerializeField] CS_ConnectedPlayerData      ConnectedPlayerItem = null;

        // - - - - - FUNCTIONS - - - - -
        public virtual void Init()
        {

        }

        public virtual void SetItemData(CS_ConnectedPlayerData _ItemData, int _ItemIndex, System.Action<CS_ConnectedPlayerData> _ClickPlayerAction)
        {
            // Even indices, starting with row 0, get the more opaque white, and odd ones get the
            // fainter white.
            if (_ItemIndex % 2 == 0)
                BackImage.color = _EvenLine;
            else
                BackImage.color = _OddLine;

            ConnectedPlayerItem = _ItemData;

            // For the name "Pad" and network ID 7, this reads "Pad is connected (ID: 7)".
            DeviceText.text = string.Format("{0} is connected (ID: {1})", _ItemData.PlayerBroadcastName, _ItemData.NetworkID);
            DescriptionText.text = "READY FOR SYNCING";
            ViewButton.image.sprite = ReadySprite;
            // Clearing old listeners first stops a reused row from also firing actions for the
            // players it showed before.
            ViewButton.onClick.RemoveAllListeners();
            ViewButton.onClick.AddListener(delegate { _ClickPlayerAction(_ItemData); });
        }
    }
}
