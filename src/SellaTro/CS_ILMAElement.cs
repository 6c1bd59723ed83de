/*
 * Shows an ILMA event entry whose button passes the element's Text to CS_DebugModule.Debug when
 * clicked. An AUTOSTART option does the same once, on first display, but not on updates. The click
 * listener is attached in AfterAssetBundleIsLoaded, not in display setup. SetDesigner moves and
 * resizes the button by designer mode, and editing below the Total Immersion tier shows an upgrade
 * notice instead.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ILMAElement : BC_CampaignPlayerElement
    {
        [HeaderAttribute("ILMA Specific Components")]
        public Button SendILMAEventButton = null;
        [SerializeField] private RectTransform SendILMAEventButtonRT = null;

        /// <summary>
        /// After the asset bundle is loaded.
        /// </summary>
        internal override IEnumerator AfterAssetBundleIsLoaded()
        {
            // The listener is wired only after the asset bundle step completes; the extra yield
            // just ends the coroutine on the next frame.
            SetUpListeners();

            yield return null;
        }
        
        /// <summary>
        /// Sets up all of the listeners.
        /// </summary>
        private void SetUpListeners()
        {
            // Clears the old listener on refresh, so one click does not log the event twice.
            if(IsBeingUpdated) SendILMAEventButton.onClick.RemoveAllListeners();
            
            // With empty Text no listener is attached, and the button does nothing.
            if (!string.IsNullOrEmpty(ElementData.Text))
            {
                SendILMAEventButton.onClick.AddListener(delegate
                {
                    if (!CanElementBeActivated()) return;
                    CS_DebugModule.Debug("ILMA EVENT SENT: " + ElementData.Text);
                });
            }
        }
        
        /// <summary>
        /// Sets up the display.
        /// </summary>
        internal override void SetUpElementDisplay()
        {
            Description.SetText(ElementData.Title + "<br><size=12>(ILMA Event)</size>");

            string Options = "";
            // A null or empty Options becomes one empty entry; without '|' the whole string is one
            // entry.
            string[] OptionsArray = string.IsNullOrEmpty(ElementData.Options) ? new string[] { "" } : ElementData.Options.Contains("|") ? ElementData.Options.Split('|') : new string[] { ElementData.Options };

            // IsBeingUpdated skips this on refreshes, so the event fires only on first setup.
            // AUTOSTART is matched by its key alone.
            if (!IsBeingUpdated && CS_CampaignPlayerFunctions.GetOption(OptionsArray, "AUTOSTART", ref Options))
            {
                CS_DebugModule.Debug("ILMA EVENT SENT: " + ElementData.Text);
            }
        }

        /// <summary>
        /// Size the element with this.
        /// </summary>
        internal override void SizeElement()
        {
            ElementRectTransform.sizeDelta = new Vector2(0, 85);
        }

        /// <summary>
        /// Configures the element in Designer Mode.
        /// </summary>
        internal override void SetDesigner()
        {
            base.SetDesigner();
            
            //Check if in Designer.
            if (CS_CampaignPlayerController.DesignerMode)
            {
                // Designer mode puts the button at x 0 with a width delta of -100. The player
                // layout shifts it 20 to the right with a delta of -60.
                SendILMAEventButtonRT.transform.localPosition = new Vector3(0, -42.5f, 0);
                SendILMAEventButtonRT.anchoredPosition = new Vector2(0, 0);
                SendILMAEventButtonRT.sizeDelta = new Vector2(-100, -20);
            }
            else
            {
                SendILMAEventButtonRT.transform.localPosition = new Vector3(20, -42.5f, 0);
                SendILMAEventButtonRT.anchoredPosition = new Vector2(20, 0);
                SendILMAEventButtonRT.sizeDelta = new Vector2(-60, -20);
            }
        }

        /// <summary>
        /// Manages the Edit Element on Click.
        /// </summary>
        internal override void EditElementClick()
        {
            // Below the Total Immersion sub-mode an information box replaces the editor; SubMode
            // is compared as an ordered number.
            if (CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_TOTALIMMERSION__)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier.");
            }
            else base.EditElementClick();
        }
    }
}
