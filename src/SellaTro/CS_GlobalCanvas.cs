using SellaTro.Data;
using SellaTro.Dice;
using UnityEngine;

namespace SellaTro
{
    public class CS_GlobalCanvas : MonoBehaviour
    {
        //********************************** PUBLIC
        public static CS_GlobalCanvas GlobalCanvasInstance;

        public CS_CopyrightModule CopyrightModule = null;
        public CS_OverlayAnimationsModule OverlayAnimationsModule = null;

        //DICE TRAY STUFF, let's put it here
        public CS_DiceTray DiceTray = null;

        //********************************** OVERRIDE
        private void Awake()
        {
            if (GlobalCanvasInstance == null)
            {
                GlobalCanvasInstance = this;
            }
            else if (GlobalCanvasInstance != this)
            {
                Destroy(gameObject);
                // Returning stops a duplicate from marking itself persistent or searching for a
                // dice tray.
                return;
            }

            // The dice tray is then found by scene search, which leaves it null if no active one
            // exists.
            DontDestroyOnLoad(gameObject);

            //DICE TRAY STUFF, let's put it here
            GlobalCanvasInstance.DiceTray = FindObjectOfType<CS_DiceTray>();
        }
    }
}
