/*
 * Lists the pack-index bundles that are not yet installed in a recycling scroll list and lets the
 * user preview or install each one. DisplayTable resets the list and calls PopulateScrollSelect,
 * which builds AvailableBundles and sets up the LoopListView2. ChangeFilter later rebuilds the
 * list using a FolderID substring and the coming-soon toggle. For each visible row the list view
 * calls OnGetItemByIndex, which picks a prefab by FolderID prefix and wires install and preview
 * callbacks. Both callbacks start coroutines on this component. An install is confirmed in a
 * dialog, run through the DLC module, and then both this table and the installed table are
 * refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SellaTro.Utilities.FileIO;
using static SellaTro.Data.DS_PackIndex;

using SuperScrollView;
using UnityEngine.UI;
using UnityEngine;


namespace SellaTro
{
    public class CS_BundleManagerAvailableBundleTable : MonoBehaviour
    {
        /// <summary>
        /// Visible only while this component is enabled. When it is on, bundles with Status "S" or
        /// "SB" are listed too. When it is off, they are filtered out.
        /// </summary>
        [SerializeField] private Toggle ShowComingSoonToggle;
        [Header("Scroll List View Setup")]
        [SerializeField] private LoopListView2 ScrollListView = null;

        [SerializeField] CS_BundleManagerController BundleManagerController = null;
        /// <summary>
        /// Refreshed after each install so the bundle just installed can show up there.
        /// </summary>
        [SerializeField] CS_BundleManagerInstalledBundleTable InstalledBundleTable = null;
        /// <summary>
        /// Receives the JPG and MP3 paths once the user accepts a preview.
        /// </summary>
        [SerializeField] private CS_BundlePreview BundlePreview = null;

        /// <summary>
        /// Holds the last filter passed to ChangeFilter, so that RefreshFilter and InstallBundleNow
        /// can reapply it. Empty means no FolderID substring test.
        /// </summary>
        private string CurrentFilter = "";
        /// <summary>
        /// Guards the one-time InitListView call. Later populates only change the item count and
        /// redraw.
        /// </summary>
        private bool ListViewInited = false;

        void OnEnable()
        {
           ShowComingSoonToggle.gameObject.SetActive(true);
        }

        void OnDisable()
        {
           ShowComingSoonToggle.gameObject.SetActive(false);
        }      
        
        private CS_BundleManagerCampaign CurrentlySelectedItem = null;

        /// <summary>
        /// Holds the rows the list view shows, indexed the same way as the view's item indexes. It
        /// is replaced with a new list on every populate or filter change.
        /// </summary>
        internal List<DS_PackIndexData> AvailableBundles = null;

        /// <summary>
        /// Starts with an empty list and scrolls to the top before repopulating. In a ScrollRect, a
        /// verticalNormalizedPosition of 1 is the top.
        /// </summary>
        public void DisplayTable()
        {
            AvailableBundles = new List<DS_PackIndexData>();

            this.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;

            PopulateScrollSelect();
        }

        private void PopulateScrollSelect()
        {
            // This listener is added on every call and nothing here removes it, so listeners from
            // earlier calls remain attached to the toggle.
            ShowComingSoonToggle.onValueChanged.AddListener((_Toggle) => RefreshFilter());

            // Keeps entries with a FolderID whose ID matches no installed BundleID. If BundleData
            // is empty, All returns true and nothing is excluded. Sorting uses the first five
            // characters of FolderID and then Name, so each listed FolderID must have at least
            // five characters. For example, "ugm_tp_x" sorts under "ugm_t" and "ugm_gs_y" under
            // "ugm_g", so packs group by the first letter of their type code.
            if (ShowComingSoonToggle.isOn)
                AvailableBundles = CS_GlobalBundles.GlobalBundlesInstance.DLCModule.PackIndex.PackIndexData
                    .Where(s => !string.IsNullOrEmpty(s.FolderID))
                    .Where(s => CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.All(x => s.ID != x.BundleID))
                    .OrderBy(s => s.FolderID.Substring(0, 5))
                    .ThenBy(s => s.Name)
                    .ToList();
            else
                AvailableBundles = CS_GlobalBundles.GlobalBundlesInstance.DLCModule.PackIndex.PackIndexData
                    .Where(s => !s.Status.Equals("S") && !s.Status.Equals("SB") && !string.IsNullOrEmpty(s.FolderID))
                    .Where(s => CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.All(x => s.ID != x.BundleID))
                    .OrderBy(s => s.FolderID.Substring(0, 5))
                    .ThenBy(s => s.Name)
                    .ToList();

            // The panel is always moved to the first row after populating.
            int index = 0;

            ScrollListView.enabled = true;
            // InitListView may run only once per view. On later calls the existing view is given
            // the new count and its visible rows are rebound.
            if (!ListViewInited)
            {
                ListViewInited = true;
                ScrollListView.InitListView(AvailableBundles.Count, OnGetItemByIndex);
            }
            else
            {
                // Passes true here, while ChangeFilter passes false for the same argument.
                ScrollListView.SetListItemCount(AvailableBundles.Count, true);
                ScrollListView.RefreshAllShownItem();
            }

            // ToList never returns null, so only the count decides this branch. If the list is
            // empty, the current selection is cleared instead of scrolling.
            if (AvailableBundles is not null && AvailableBundles.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(index, 0);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Called by the toggle listener, so flipping the toggle re-runs the current text filter
        /// under the new Status rule.
        /// </summary>
        public void RefreshFilter()
        {
            ChangeFilter(CurrentFilter);
        }

        /// <summary>
        /// Four branches come from toggle on or off times filter empty or not. A non-empty filter
        /// adds an ordinal, case-sensitive FolderID.Contains test. For example, "_tp_" keeps
        /// "ugm_tp_forest" but not "UGM_TP_forest". Sorting and the installed-ID exclusion match
        /// PopulateScrollSelect.
        /// </summary>
        public void ChangeFilter(string _Filter)
        {
            if (ShowComingSoonToggle.isOn)
            {
                if (string.IsNullOrEmpty(_Filter))
                    AvailableBundles = CS_GlobalBundles.GlobalBundlesInstance.DLCModule.PackIndex.PackIndexData
                        .Where(s => !string.IsNullOrEmpty(s.FolderID))
                        .Where(s => CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.All(x => s.ID != x.BundleID))
                        .OrderBy(s => s.FolderID.Substring(0, 5))
                        .ThenBy(s => s.Name)
                        .ToList();
                else
                    AvailableBundles = CS_GlobalBundles.GlobalBundlesInstance.DLCModule.PackIndex.PackIndexData
                        .Where(s => !string.IsNullOrEmpty(s.FolderID))
                        .Where(s => s.FolderID.Contains(_Filter))
                        .Where(s => CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.All(x => s.ID != x.BundleID))
                        .OrderBy(s => s.FolderID.Substring(0, 5))
                        .ThenBy(s => s.Name)
                        .ToList();
            }
            else
            {
                if (string.IsNullOrEmpty(_Filter))
                    AvailableBundles = CS_GlobalBundles.GlobalBundlesInstance.DLCModule.PackIndex.PackIndexData
                        .Where(s => !s.Status.Equals("S") && !s.Status.Equals("SB") && !string.IsNullOrEmpty(s.FolderID))
                        .Where(s => CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.All(x => s.ID != x.BundleID))
                        .OrderBy(s => s.FolderID.Substring(0, 5))
                        .ThenBy(s => s.Name)
                        .ToList();
                else
                    AvailableBundles = CS_GlobalBundles.GlobalBundlesInstance.DLCModule.PackIndex.PackIndexData
                        .Where(s => !s.Status.Equals("S") && !s.Status.Equals("SB") && !string.IsNullOrEmpty(s.FolderID))
                        .Where(s => s.FolderID.Contains(_Filter))
                        .Where(s => CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.All(x => s.ID != x.BundleID))
                        .OrderBy(s => s.FolderID.Substring(0, 5))
                        .ThenBy(s => s.Name)
                        .ToList();
            }

            // Stored only after the rebuild, so RefreshFilter always repeats the last applied
            // filter.
            CurrentFilter = _Filter;

            // Assumes the view was already set up through DisplayTable, since this does not call
            // InitListView.
            ScrollListView.SetListItemCount(AvailableBundles.Count, false);
            ScrollListView.RefreshAllShownItem();
        }

        /// <summary>
        /// The list view calls this for each row it needs to show. Out-of-range indexes return
        /// null. A null entry gets the "ListItemEmpty" prefab. Otherwise the FolderID prefix,
        /// compared case-insensitively, selects one of seven prefab branches. A FolderID that
        /// matches none of them also returns null.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            if (_Index < 0 || _Index >= AvailableBundles.Count)
            {
                return null;
            }

            // The install and preview lambdas capture this row's entry, so they act on it even if
            // AvailableBundles is rebuilt later.
            DS_PackIndexData _PackIndexData = AvailableBundles[_Index];

            if (_PackIndexData == null)
            {
                return _ListView.NewListViewItem("ListItemEmpty");
            }

            LoopListViewItem2 Item = null;

            if (_PackIndexData.FolderID.StartsWith("ugm_gs_", System.StringComparison.OrdinalIgnoreCase))
            {
                Item = _ListView.NewListViewItem("PF_GameSetBundle");
                CS_BundleManagerGameSet GameSetItem = Item.GetComponent<CS_BundleManagerGameSet>();

                // Items are recycled by the list view, so Init runs once per pooled instance while
                // SetItemData rebinds on every call.
                if (!Item.IsInitHandlerCalled)
                {
                    Item.IsInitHandlerCalled = true;
                    GameSetItem.Init();
                }

                // The type label is shown on the row and also passed to the coroutines for their
                // log messages.
                GameSetItem.SetItemData
                (
                    "Game Set Pack",
                    _PackIndexData,
                    _Index,
                    () => { StartCoroutine(InstallBundle(_PackIndexData, "Game Set Pack")); },
                    () => { StartCoroutine(PreviewBundle(_PackIndexData, "Game Set Pack")); }
                );
            }
            else if (_PackIndexData.FolderID.StartsWith("ugm_tp_", System.StringComparison.OrdinalIgnoreCase))
            {
                Item = _ListView.NewListViewItem("PF_ThemeBundle");
                CS_BundleManagerTheme ThemeItem = Item.GetComponent<CS_BundleManagerTheme>();

                if (!Item.IsInitHandlerCalled)
                {
                    Item.IsInitHandlerCalled = true;
                    ThemeItem.Init();
                }

                ThemeItem.SetItemData
                (
                    "Theme Pack",
                    _PackIndexData,
                    _Index,
                    () => { StartCoroutine(InstallBundle(_PackIndexData, "Theme Pack")); },
                    () => { StartCoroutine(PreviewBundle(_PackIndexData, "Theme Pack")); }
                );
            }
            else if (_PackIndexData.FolderID.StartsWith("ugm_mp_", System.StringComparison.OrdinalIgnoreCase))
            {
                Item = _ListView.NewListViewItem("PF_MoodBundle");
                CS_BundleManagerMood MoodItem = Item.GetComponent<CS_BundleManagerMood>();

                if (!Item.IsInitHandlerCalled)
                {
                    Item.IsInitHandlerCalled = true;
                    MoodItem.Init();
                }

                MoodItem.SetItemData
                (
                    "Mood Pack",
                    _PackIndexData,
                    _Index,
                    () => { StartCoroutine(InstallBundle(_PackIndexData, "Mood Pack")); },
                    () => { StartCoroutine(PreviewBundle(_PackIndexData, "Mood Pack")); }
                );
            }
            else if (_PackIndexData.FolderID.StartsWith("ugm_cp_", System.StringComparison.OrdinalIgnoreCase))
            {
                // Campaign, living-table, spectator and toolkit packs all use
                // CS_BundleManagerCampaign, so they all carry its base-game-set CanInstall check.
                Item = _ListView.NewListViewItem("PF_CampaignBundle");
                CS_BundleManagerCampaign CampaignItem = Item.GetComponent<CS_BundleManagerCampaign>();

                if (!Item.IsInitHandlerCalled)
                {
                    Item.IsInitHandlerCalled = true;
                    CampaignItem.Init();
                }

                CampaignItem.SetItemData
                (
                    "Campaign Pack",
                    _PackIndexData,
                    _Index,
                    () => { StartCoroutine(InstallBundle(_PackIndexData, "Campaign Pack")); },
                    () => { StartCoroutine(PreviewBundle(_PackIndexData, "Campaign Pack")); }
                );
            }
            else if (_PackIndexData.FolderID.StartsWith("ugm_lt_", System.StringComparison.OrdinalIgnoreCase))
            {
                // Living-table, spectator and toolkit packs share the PF_ContentBundle prefab and
                // differ only in their label.
                Item = _ListView.NewListViewItem("PF_ContentBundle");
                CS_BundleManagerCampaign ContentItem = Item.GetComponent<CS_BundleManagerCampaign>();

                if (!Item.IsInitHandlerCalled)
                {
                    Item.IsInitHandlerCalled = true;
                    ContentItem.Init();
                }

                ContentItem.SetItemData
                (
                    "Living Table Pack",
                    _PackIndexData,
                    _Index,
                    () => { StartCoroutine(InstallBundle(_PackIndexData, "Living Table Pack")); },
                    () => { StartCoroutine(PreviewBundle(_PackIndexData, "Living Table Pack")); }
                );
            }
            else if (_PackIndexData.FolderID.StartsWith("ugm_sc_", System.StringComparison.OrdinalIgnoreCase))
            {
                Item = _ListView.NewListViewItem("PF_ContentBundle");
                CS_BundleManagerCampaign ContentItem = Item.GetComponent<CS_BundleManagerCampaign>();

                if (!Item.IsInitHandlerCalled)
                {
                    Item.IsInitHandlerCalled = true;
                    ContentItem.Init();
                }

                ContentItem.SetItemData
                (
                    "Spectator Content Pack",
                    _PackIndexData,
                    _Index,
                    () => { StartCoroutine(InstallBundle(_PackIndexData, "Spectator Content Pack")); },
                    () => { StartCoroutine(PreviewBundle(_PackIndexData, "Spectator Content Pack")); }
                );
            }
            else if (_PackIndexData.FolderID.StartsWith("ugm_tk_", System.StringComparison.OrdinalIgnoreCase))
            {
                Item = _ListView.NewListViewItem("PF_ContentBundle");
                CS_BundleManagerCampaign ContentItem = Item.GetComponent<CS_BundleManagerCampaign>();

                if (!Item.IsInitHandlerCalled)
                {
                    Item.IsInitHandlerCalled = true;
                    ContentItem.Init();
                }

                ContentItem.SetItemData
                (
                    "Toolkit Pack",
                    _PackIndexData,
                    _Index,
                    () => { StartCoroutine(InstallBundle(_PackIndexData, "Toolkit Pack")); },
                    () => { StartCoroutine(PreviewBundle(_PackIndexData, "Toolkit Pack")); }
                );
            }

            // Null when no prefix above matched.
            return Item;
        }

        private void PopulateGameSetDisplay()
        {
        }

        void ClearDisplay()
        {
            // Resets the selection when the list ends up empty.
            CurrentlySelectedItem = null;
        }

        /// <summary>
        /// Builds preview URLs from the previews root, the FolderID and ".jpg" or ".mp3". It probes
        /// the MP3 size first and then the JPG size. A negative size means the probe failed. A
        /// missing MP3 only sets its path to null, so the preview opens without audio. A missing
        /// JPG shows an error instead of the dialog.
        /// </summary>
        IEnumerator PreviewBundle(DS_PackIndexData _PackIndexData, string _Type)
        {
            string _BundleJPGFilename = string.Format("{0}{1}{2}", CS_GlobalConst.__BUNDLE_PREVIEWS_ROOT__, _PackIndexData.FolderID, ".jpg");
            string _BundleMP3Filename = string.Format("{0}{1}{2}", CS_GlobalConst.__BUNDLE_PREVIEWS_ROOT__, _PackIndexData.FolderID, ".mp3");

            CS_DebugModule.Debug(string.Format("Preview Details: {0}\nID: {1} - BundleID: {2}\nType: {3}", _PackIndexData.Name, _PackIndexData.FolderID, _PackIndexData.ID, _Type), false, false);
            CS_DebugModule.Debug(string.Format("Preview JPG: {0}", _BundleJPGFilename), false, false);
            CS_DebugModule.Debug(string.Format("Preview MP3: {0}", _BundleMP3Filename), false, false);

            // The JPG probe is nested inside the MP3 callback so it runs after the MP3 result. The
            // preview button captures the variable, so it sees the null assignment.
            StartCoroutine(CS_UtilitiesFileIO.GetURLFileSize(_BundleMP3Filename, (_Size, _Detail) =>
            {
                if (_Size < 0)
                    _BundleMP3Filename = null;

                StartCoroutine(CS_UtilitiesFileIO.GetURLFileSize(_BundleJPGFilename, (_Size2, _Detail2) =>
                {
                    if (_Size2 < 0)
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("There is a problem fetching the bundle preview - try again in a few minutes.", 0);
                    }
                    else
                    {
                        ModalPanelDetails _ModalDetails = new ModalPanelDetails
                        (
                            string.Format("Preview Bundle {0}?", _PackIndexData.FolderID),
                            string.Format("<size=16><color=yellow>(Preview Size: {0})</color></size><br><br>Details: {1}", CS_UtilitiesFileIO.FormatSize(System.Convert.ToInt64(_Size + _Size2)), _PackIndexData.Desc)
                        );
                        _ModalDetails.Button1Details = new EventButtonDetails("Yes Please", () => { BundlePreview.OpenBundlePreview(_BundleJPGFilename, _BundleMP3Filename); });
                        _ModalDetails.Button2Details = new EventButtonDetails("No Thanks", () => { });

                        CS_DialogModule.DialogController.AskQuestionScroller(_ModalDetails, true);
                    }
                }));
            }));

            // Yields once and ends. The probes run in their own coroutines, so the dialogs appear
            // later.
            yield return null;
        }

        /// <summary>
        /// The package URL is the bundle root plus the pack ID, not the FolderID. The size text
        /// comes from the probe's _Detail string rather than from formatting _Size.
        /// </summary>
        IEnumerator InstallBundle(DS_PackIndexData _PackIndexData, string _Type)
        {
            string _BundleFilename = string.Format("{0}{1}", CS_GlobalConst.__BUNDLE_ROOT__, _PackIndexData.ID);

            StartCoroutine(CS_UtilitiesFileIO.GetURLFileSize(_BundleFilename, (_Size, _Detail) =>
            {
                if (_Size < 0)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("There is a problem fetching the bundle package - try again in a few minutes.", 0);
                }
                else
                {
                    ModalPanelDetails _ModalDetails = new ModalPanelDetails
                    (
                        string.Format("Install Bundle {0}?", _PackIndexData.FolderID),
                        string.Format("<size=16><color=yellow>(Bundle Size: {0})</color></size><br><br>Details: {1}", _Detail, _PackIndexData.Desc)
                    );
                    // Only the "Yes Please" button starts the actual install. "No Thanks" just
                    // closes the dialog.
                    _ModalDetails.Button1Details = new EventButtonDetails("Yes Please", () => { StartCoroutine(InstallBundleNow(_PackIndexData, _Type)); });
                    _ModalDetails.Button2Details = new EventButtonDetails("No Thanks", () => { });

                    CS_DialogModule.DialogController.AskQuestionScroller(_ModalDetails, true);
                }
            }));

            yield return null;
        }

        /// <summary>
        /// Yielding on the DLC module's enumerator makes Unity run that coroutine to completion
        /// before the refreshes. ChangeFilter recomputes the list against BundleData again, and
        /// then the installed table is refreshed. The progress box is hidden last, after both
        /// tables are updated.
        /// </summary>
        IEnumerator InstallBundleNow(DS_PackIndexData _PackIndexData, string _Type)
        {
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Installing Bundle", string.Format("Installing {0} - {1}", _PackIndexData.ID, _PackIndexData.FolderID));
            
            CS_DebugModule.Important(string.Format("INSTALLING {0} Bundle: {1} - {2}", _Type, _PackIndexData.FolderID, _PackIndexData.Name));

            yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.CheckAndInstallBundle(_PackIndexData.ID);

            ChangeFilter(CurrentFilter);
            InstalledBundleTable.RefreshFilter();

            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }
    }
}
