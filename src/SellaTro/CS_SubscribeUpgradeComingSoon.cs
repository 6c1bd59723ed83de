/*
 * Drives a subscription information dialog made of several content panels, only one of which is
 * visible at a time. OpenSubscribeUpgradeComingSoonScreen resets the inherited display settings,
 * hides every panel, and attaches click handlers that either switch panels or open an external
 * subscribe page. It then chooses one of two modes: a "why subscribe" mode that starts on the
 * free-tier panel, or an upgrade mode titled with the current subscription name that shows the
 * upgrade panel. SwitchPanels is the one place that changes the visible panel; it cross-fades
 * PanelCanvasRoot with LeanTween and tracks the result in CurrentlyOpenPanel. SetUpgradeDisplay
 * chooses the upgrade text and the tier buttons to show from CS_Globals.SubMode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro {

    public class CS_SubscribeUpgradeComingSoon : BC_DialogBox {

        /// <summary>
        /// The title is replaced in both modes, so its Inspector text is not what the user sees.
        /// </summary>
        [Header ("Title")]
        [SerializeField] private CS_TMPThemeable MainTitle = null;

        /// <summary>
        /// SwitchPanels animates this group's alpha on every panel change; it fades out before the
        /// swap and back in after it.
        /// </summary>
        [SerializeField] private CanvasGroup PanelCanvasRoot = null;

        [Header ("Buttons")]
        [SerializeField] private Button CloseButton = null;

        /// <summary>
        /// Tab buttons: each opens its matching panel through SwitchPanels, except Upgrade, which
        /// goes through SetUpgradeDisplay.
        /// </summary>
        [Space]
        [SerializeField] private Button FreeForeverButton = null;

        [SerializeField] private Button PlayerButton = null;
        [SerializeField] private Button GamesMasterButton = null;
        [SerializeField] private Button TotalImmersionButton = null;
        [SerializeField] private Button DeveloperButton = null;
        [SerializeField] private Button UpgradeButton = null;
        [SerializeField] private Button ComingSoonButton = null;
        [SerializeField] private Button PromotionAndOffersButton = null;
        [SerializeField] private Button SpectatorContentButton = null;
        [SerializeField] private Button LivingTableButton = null;

        /// <summary>
        /// Buttons inside the tier panels. CheckOut buttons step to the next tier's panel, and
        /// LetsDoThis buttons open the subscribe page.
        /// </summary>
        [Space]
        [SerializeField] private Button Free_CheckOutPlayerSub = null;

        [SerializeField] private Button Free_LetsDoThisPlayerSub = null;
        [SerializeField] private Button Player_CheckOutGMSub = null;
        [SerializeField] private Button Player_LetsDoThisPlayerSub = null;
        [SerializeField] private Button GM_CheckOutTISub = null;
        [SerializeField] private Button GM_LetsDoThisPlayerSub = null;
        [SerializeField] private Button TI_CheckOutDevSub = null;
        [SerializeField] private Button TI_LetsDoThisPlayerSub = null;
        [SerializeField] private Button Dev_LetsDoThisPlayerSub = null;

        [Space]
        [SerializeField] private CS_TMPLinkable UpgradeDetails = null;

        /// <summary>
        /// Wired only in upgrade mode; SetUpgradeDisplay shows only the buttons for tiers above the
        /// current one.
        /// </summary>
        [SerializeField] private Button Upgrade_Player = null;
        [SerializeField] private Button Upgrade_GM = null;
        [SerializeField] private Button Upgrade_TI = null;
        [SerializeField] private Button Upgrade_Dev = null;
        /// <summary>
        /// Shown instead of any upgrade button when SubMode is at or above the developer tier.
        /// </summary>
        [SerializeField] private GameObject Upgrade_UGMLogo = null;

        [Header ("Subscription Panels")]
        [SerializeField] private GameObject FreeForeverPanel = null;

        [SerializeField] private GameObject PlayerPanel = null;
        [SerializeField] private GameObject GamesMasterPanel = null;
        [SerializeField] private GameObject TotalImmersionPanel = null;
        [SerializeField] private GameObject DeveloperPanel = null;
        [SerializeField] private GameObject UpgradePanel = null;
        [SerializeField] private GameObject ComingSoonPanel = null;
        [SerializeField] private GameObject PromotionAndOffersPanel = null;
        [SerializeField] private GameObject SpectatorContentPanel = null;
        [SerializeField] private GameObject LivingTablePanel = null;

        [Header ("iOS Specific")]
        private GameObject CurrentlyOpenPanel = null;

        /// <summary>
        /// A true _ShowWhySubscribe opens the tier comparison on the free panel; false opens the
        /// upgrade view for the current subscription. Open(false) runs after the first panel switch
        /// has started.
        /// </summary>
        public void OpenSubscribeUpgradeComingSoonScreen (bool _ShowWhySubscribe) {

            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;

            DialogAlpha = 0.9f;
            ClickToClose = false;

            CloseButton.onClick.AddListener (Close);

            // All panels start hidden, so only the panel SwitchPanels activates is visible.
            FreeForeverPanel.SetActive (false);
            PlayerPanel.SetActive (false);
            GamesMasterPanel.SetActive (false);
            TotalImmersionPanel.SetActive (false);
            DeveloperPanel.SetActive (false);
            UpgradePanel.SetActive (false);
            ComingSoonPanel.SetActive (false);
            PromotionAndOffersPanel.SetActive (false);
            SpectatorContentPanel.SetActive (false);
            LivingTablePanel.SetActive (false);

            FreeForeverButton.onClick.AddListener (() => {
                SwitchPanels (FreeForeverPanel);
            });

            PlayerButton.onClick.AddListener (() => {
                SwitchPanels (PlayerPanel);
            });

            GamesMasterButton.onClick.AddListener (() => {
                SwitchPanels (GamesMasterPanel);
            });

            TotalImmersionButton.onClick.AddListener (() => {
                SwitchPanels (TotalImmersionPanel);
            });

            DeveloperButton.onClick.AddListener (() => {
                SwitchPanels (DeveloperPanel);
            });

            // The Upgrade tab rebuilds the upgrade text and buttons from the current SubMode each
            // time, and then switches to UpgradePanel.
            UpgradeButton.onClick.AddListener (() => {
                SetUpgradeDisplay ();
            });

            ComingSoonButton.onClick.AddListener (() => {
                SwitchPanels (ComingSoonPanel);
            });
            PromotionAndOffersButton.onClick.AddListener (() => {
                SwitchPanels (PromotionAndOffersPanel);
            });

            SpectatorContentButton.onClick.AddListener (() => {
                SwitchPanels (SpectatorContentPanel);
            });

            LivingTableButton.onClick.AddListener (() => {
                SwitchPanels (LivingTablePanel);
            });

            // CheckOut links walk up the tiers one step at a time: FreeForever to Player, Player
            // to GamesMaster, GamesMaster to TotalImmersion, TotalImmersion to Developer.
            Free_CheckOutPlayerSub.onClick.AddListener (() => {
                SwitchPanels (PlayerPanel);
            });

            // Every LetsDoThis button opens the same external page through Application.OpenURL,
            // which leaves the app.
            Free_LetsDoThisPlayerSub.onClick.AddListener (() => {
                OpenWebPage ("https://www.games-site.example/subscribe/");
            });

            Player_CheckOutGMSub.onClick.AddListener (() => {
                SwitchPanels (GamesMasterPanel);
            });

            Player_LetsDoThisPlayerSub.onClick.AddListener (() => {
                OpenWebPage ("https://www.games-site.example/subscribe/");
            });

            GM_CheckOutTISub.onClick.AddListener (() => {
                SwitchPanels (TotalImmersionPanel);
            });

            GM_LetsDoThisPlayerSub.onClick.AddListener (() => {
                OpenWebPage ("https://www.games-site.example/subscribe/");
            });

            TI_CheckOutDevSub.onClick.AddListener (() => {
                SwitchPanels (DeveloperPanel);
            });

            TI_LetsDoThisPlayerSub.onClick.AddListener (() => {
                OpenWebPage ("https://www.games-site.example/subscribe/");
            });

            Dev_LetsDoThisPlayerSub.onClick.AddListener (() => {
                OpenWebPage ("https://www.games-site.example/subscribe/");
            });

            // Why-subscribe mode hides the Upgrade, ComingSoon and PromotionAndOffers tabs and
            // opens on the free panel.
            if (_ShowWhySubscribe) {
                MainTitle.SetText ("Why Should You Subscribe?");
                UpgradeButton.gameObject.SetActive (false);
                ComingSoonButton.gameObject.SetActive (false);
                PromotionAndOffersButton.gameObject.SetActive (false);
                SwitchPanels (FreeForeverPanel);
            } else {
                // Upgrade mode hides the tier tabs and PromotionAndOffers, leaving Upgrade,
                // ComingSoon, SpectatorContent and LivingTable untouched.
                MainTitle.SetText (CS_UtilitiesModule.GetSubscriptionName (CS_Globals.SubMode) + " Subscription Upgrades & What's Coming Soon");
                FreeForeverButton.gameObject.SetActive (false);
                PlayerButton.gameObject.SetActive (false);
                GamesMasterButton.gameObject.SetActive (false);
                TotalImmersionButton.gameObject.SetActive (false);
                DeveloperButton.gameObject.SetActive (false);
                PromotionAndOffersButton.gameObject.SetActive (false);

                // These in-panel buttons reach the tier panels whose tabs were just hidden.
                Upgrade_Player.onClick.AddListener (() => {
                    SwitchPanels (PlayerPanel);
                });

                Upgrade_GM.onClick.AddListener (() => {
                    SwitchPanels (GamesMasterPanel);
                });

                Upgrade_TI.onClick.AddListener (() => {
                    SwitchPanels (TotalImmersionPanel);
                });

                Upgrade_Dev.onClick.AddListener (() => {
                    SwitchPanels (DeveloperPanel);
                });

                // This also performs the first panel switch, to UpgradePanel.
                SetUpgradeDisplay ();
            }

            Open (false);

        }

        /// <summary>
        /// Re-selecting the visible panel returns at once. CurrentlyOpenPanel is updated before any
        /// fade, so a click during the 0.5 s fade-out is compared against the new panel.
        /// </summary>
        private void SwitchPanels (GameObject _PanelToOpen) {

            if (_PanelToOpen == CurrentlyOpenPanel) return;

            GameObject _PanelToClose = CurrentlyOpenPanel;
            CurrentlyOpenPanel = _PanelToOpen;

            // When a panel is showing, the group fades out over 0.5 s. On completion, the new
            // panel's scroll is reset to the top, the panels are swapped, and the group fades back
            // in over 0.5 s, about 1 s in all.
            if (_PanelToClose != null) {
                LeanTween.alphaCanvas (PanelCanvasRoot, 0.0f, 0.5f).setOnComplete (new System.Action (() => {
                    // Passing true includes inactive children, which is needed because the new
                    // panel is still inactive at this point.
                    _PanelToOpen.GetComponentInChildren<ScrollRect> (true).verticalNormalizedPosition = 1.0f;
                    _PanelToClose.SetActive (false);
                    _PanelToOpen.SetActive (true);
                    // CurrentlyOpenPanel is already set to the new panel when the fade starts.
                    LeanTween.alphaCanvas (PanelCanvasRoot, 1.0f, 0.5f);
                }));
            } else {
                // For the first panel there is nothing to fade out, so alpha drops to 0 at once
                // and rises to 1 over 0.5 s.
                PanelCanvasRoot.alpha = 0.0f;
                _PanelToOpen.SetActive (true);
                LeanTween.alphaCanvas (PanelCanvasRoot, 1.0f, 0.5f);
            }

        }

        private void OpenWebPage (string _URL) {
            Application.OpenURL (_URL);
        }

        /// <summary>
        /// Each tier shows upgrade buttons only for higher tiers; for example, GM shows TI and Dev.
        /// The developer tier and anything numerically above it show the logo and no buttons. Every
        /// other SubMode value reaches the final branch, which shows all four buttons.
        /// </summary>
        private void SetUpgradeDisplay () {

            if (CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_PLAYER__) {

                UpgradeDetails.SetText ("So then, you have the Player Subscription and we hear you want more!  No matter what tier you start on, whether you fancy running a campaign or maybe you want to make your existing campaign more immersive with Music, SFX, and Moods.  Upgrading is as easy as buying a cup of coffee, well easier, you don't have to leave your device to do it.<br><br>Check out the features available when you upgrade your subscription type by clicking on the buttons below and when you are ready, press the button to go straight to the UGM Subscription website.<br><br>");

                // Player tier: GM, TI and Dev are offered.
                Upgrade_Player.gameObject.SetActive (false);
                Upgrade_GM.gameObject.SetActive (true);
                Upgrade_TI.gameObject.SetActive (true);
                Upgrade_Dev.gameObject.SetActive (true);
                Upgrade_UGMLogo.SetActive (false);
            } else if (CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_GM__) {

                UpgradeDetails.SetText ("So then, you have the Games Master Subscription and we hear you want even more!  No matter what tier you start on, maybe you want to make your existing campaign more immersive with Music, SFX, and Moods or want the ultimate tier with Developer Access and be one of the coolest kids in town.  Upgrading is as easy as buying a cup of coffee, well easier, you don't have to leave your device to do it.<br><br>Check out the features available when you upgrade your subscription type by clicking on the buttons below and when you are ready, press the button to go straight to the UGM Subscription website.<br><br>");

                // GM tier: TI and Dev are offered.
                Upgrade_Player.gameObject.SetActive (false);
                Upgrade_GM.gameObject.SetActive (false);
                Upgrade_TI.gameObject.SetActive (true);
                Upgrade_Dev.gameObject.SetActive (true);
                Upgrade_UGMLogo.SetActive (false);
            } else if (CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_TOTALIMMERSION__) {

                UpgradeDetails.SetText ("So then, you have the Total Immersion Subscription and we hear you still want even more!  Join and be a part of the ultimate tier with Developer Access and be one of the coolest kids in town giving you access to the actual UGM Developers.  Help us shape the future of UGM!  Upgrading is as easy as buying a cup of coffee, well easier, you don't have to leave your device to do it.<br><br>Check out the features available when you upgrade your subscription type by clicking on the buttons below and when you are ready, press the button to go straight to the UGM Subscription website.<br><br>");

                // TotalImmersion tier: only Dev is offered.
                Upgrade_Player.gameObject.SetActive (false);
                Upgrade_GM.gameObject.SetActive (false);
                Upgrade_TI.gameObject.SetActive (false);
                Upgrade_Dev.gameObject.SetActive (true);
                Upgrade_UGMLogo.SetActive (false);

            } else if (CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_DEVELOPER__) {

                UpgradeDetails.SetText ("You are awesome and are already part of the ultimate UGM tier.  Help spread the word and get the UGM into as many hands as possible.  Remember to drop in on our Developer discord Rooms and help shape the future of<br><br>");

                // Developer tier: no higher tier, so the logo replaces the buttons.
                Upgrade_Player.gameObject.SetActive (false);
                Upgrade_GM.gameObject.SetActive (false);
                Upgrade_TI.gameObject.SetActive (false);
                Upgrade_Dev.gameObject.SetActive (false);
                Upgrade_UGMLogo.SetActive (true);
            } else if (CS_Globals.SubMode > CS_GlobalConst.___SUBMODE_DEVELOPER__) {

                // Reached for any SubMode numerically greater than the developer constant, so it
                // relies on the tier constants being ordered.
                UpgradeDetails.SetText ("You are SellaTro Team - Go away and get back to work!<br><br>The Management");

                Upgrade_Player.gameObject.SetActive (false);
                Upgrade_GM.gameObject.SetActive (false);
                Upgrade_TI.gameObject.SetActive (false);
                Upgrade_Dev.gameObject.SetActive (false);
                Upgrade_UGMLogo.SetActive (true);
            } else {
                UpgradeDetails.SetText ("Thank you for checking out the \"Free\" version of The Ultimate Games Master.  It is awesome that you are ready for more and want to help support the future development of UGM.  Now, no matter what tier you start on, whether you want to create unlimited characters, or fancy running a campaign, maybe you want to make your existing campaign more immersive with Music, SFX, and Moods.  Upgrading is as easy as buying a cup of coffee, well easier, you don't have to leave your device to do it.<br><br>Check out the features on each subscription type by clicking on the buttons below and when you are ready, press the button to go straight to the UGM Subscription website.<br><br>");

                // Final branch, used for the free tier and any unmatched value: every upgrade
                // button is shown.
                Upgrade_Player.gameObject.SetActive (true);
                Upgrade_GM.gameObject.SetActive (true);
                Upgrade_TI.gameObject.SetActive (true);
                Upgrade_Dev.gameObject.SetActive (true);
                Upgrade_UGMLogo.SetActive (false);
            }
            // Runs after every branch, so both the Upgrade tab and upgrade mode end on
            // UpgradePanel. If that panel is already open, SwitchPanels returns and only the text
            // and buttons change in place.
            SwitchPanels (UpgradePanel);

        }

    } // Class

} //Namespace
