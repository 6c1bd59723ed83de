/*
 * Holds a RectTransform, an address string defaulting to loopback, and a button with its
 * TextMeshPro label.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace SellaTro
{
    public class CS_ServerPoint : MonoBehaviour
    {
        public RectTransform MainRectTransform;

        public string IPAddress = "127.0.0.1";

        public Button IPButton = null;

        public TextMeshProUGUI IPButtonLabel = null;

    }
}
