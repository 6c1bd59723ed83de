/*
 * Lists installed bundle records from the global bundle data in a recycled scroll list and wires
 * each row to remove, preview and update flows. `PopulateScrollSelect` and `ChangeFilter` rebuild
 * `InstalledBundles` from the same source, using the update-only toggle and an optional FolderID
 * prefix, sorted by the first five characters of FolderID and then by Name. The list view calls
 * `OnGetItemByIndex` for each row it shows; that method picks a row prefab by FolderID prefix and
 * hands the row callbacks that close over that row's bundle. Remove and update first confirm
 * through dialogs and then run coroutines on the DLC module. Afterwards they re-apply
 * `CurrentFilter` here and refresh the available-bundle table, so both lists follow the changed
 * data. `DisplayTable` is the entry point; it sets the list view up the first time, and later
 * calls only resize it.
 */
using DS_BundlesJSON = SellaTro.Data.DS_BundlesJSON;
using DS_PackIndex = SellaTro.Data.DS_PackIndex;
using SellaTro.Utilities.FileIO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SuperScrollView;
using UnityEngine;
using UnityEngine.UI;


namespace SellaTro
{
    /// <summary>
    /// Used to display the installed bundles in a paginated table - filtering can be done
    /// </summary>
    public class CS_BundleManagerInstalledBundleTable : MonoBehaviour
    {
        #region VARIABLE_DECLARATIONS

        /// <summary>
        /// Its `isOn` state decides, in both query paths, whether only bundles whose
        /// InstalledVersion is below Version are listed.
        /// </summary>
        [SerializeField] private Toggle ShowOnlyUpdatesToggle = null;

        [Header("Scroll List View Setup")]
        [SerializeField] private LoopListView2 ScrollListView = null;

        [SerializeField] private CS_BundleManagerController BundleManagerController = null;
        /// <summary>
        /// Refreshed after every remove or update so that the other table reflects the changed
        /// install state.
        /// </summary>
        [SerializeField] private CS_BundleManagerAvailableBundleTable AvailableBundleTable = null;
        /// <summary>
        /// Receives the preview image and audio paths when the user accepts a preview.
        /// </summary>
        [SerializeField] private CS_BundlePreview BundlePreview = null;

        /// <summary>
        /// FolderID prefix last passed to `ChangeFilter`, where an empty value means no prefix
        /// filter; `RefreshFilter` and the remove and update coroutines apply it again.
        /// </summary>
        private string CurrentFilter = "";
        /// <summary>
        /// Guards `InitListView` so it runs only once; later populates only reset the item count
        /// and redraw the visible rows.
        /// </summary>
        private bool ListViewInited = false;

        // CURRENT SELECTION
        private CS_BundleManagerCampaign CurrentlySelectedItem;

        // Installed bundles shown in the list
        internal List<DS_BundlesJSON.DS_BundleData> InstalledBundles;
        #endregion //VARIABLE_DECLARATIONS


        #region UNITY_CALLS
        /// <summary>
        /// The toggle is shown only while this table is active, so it is hidden again in
        /// `OnDisable`.
        /// </summary>
        private void OnEnable()
        {
            ShowOnlyUpdatesToggle.gameObject.SetActive(true);
        }

        private void OnDisable()
        {
            ShowOnlyUpdatesToggle.gameObject.SetActive(false);
        }
        #endregion //UNITY_CALLS


        #region INITIALISE_DISPLAY
        /// <summary>
        /// Displays the bundles
        /// </summary>
        public void DisplayTable()
        { 
            // Starts each display from a fresh, empty list; `PopulateScrollSelect` then replaces
            // it with the query result.
            InstalledBundles = new List<DS_BundlesJSON.DS_BundleData>();
            // Scroll to top of list
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;

            // The scroll position is set to the top (1 is the top of a vertical ScrollRect) before
            // the rows are rebuilt.
            PopulateScrollSelect();
        }
        #endregion //INITIALISE_DISPLAY


        #region POPULATE_DISPLAY
        /// <summary>
        /// Fills the bundle listview
        /// </summary>
        private void PopulateScrollSelect()
        {
            // The lambda ignores the new toggle value because `ChangeFilter` reads `isOn` itself,
            // so flipping the toggle re-runs the current filter with the other update mode.
            ShowOnlyUpdatesToggle.onValueChanged.AddListener((_Toggle) => RefreshFilter());

            // Collect the installed bundles, optionally only those with an update
            if (ShowOnlyUpdatesToggle.isOn)
                InstalledBundles = (from s in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData where s.InstalledVersion < s.Version && !(string.Equals(s.BundleID, "freshinstall/ugm_core_fresh_install")) orderby s.FolderID.Substring(0, 5), s.Name select s).ToList();
            else
                InstalledBundles = (from s in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData where !(string.Equals(s.BundleID, "freshinstall/ugm_core_fresh_install")) orderby s.FolderID.Substring(0, 5), s.Name select s).ToList();

            // Always 0, so a non-empty list is moved to its first entry.
            int _GotoIndex = 0;

            // Show the scroller
            ScrollListView.enabled = true;

            // Initialise the list with the number of installed bundles
            if (!ListViewInited)
            {
                // The flag is set before the init call, so any later call takes the resize branch.
                ListViewInited = true;
                // Hands the list view the row count and the callback it uses to build each visible
                // row from `InstalledBundles`.
                ScrollListView.InitListView(InstalledBundles.Count, OnGetItemByIndex);
            }
            else
            {
                // Passes true here, while `ChangeFilter` passes false for the same call.
                ScrollListView.SetListItemCount(InstalledBundles.Count, true);
                // Forces visible rows to be rebuilt through `OnGetItemByIndex` against the newly
                // queried list.
                ScrollListView.RefreshAllShownItem();
            }

            // Position the list if there are bundles to show
            if (InstalledBundles != null && InstalledBundles.Count > 0)
            {
                // Jump to relevant entry
                ScrollListView.MovePanelToItemIndex(_GotoIndex, 0);
            }

            // No bundles found - clear display
            else
            {
                // Clear the current selection
                ClearDisplay();         
            }
        }

        /// <summary>
        /// Re-applies the stored prefix, so the list picks up changes to the toggle or to the
        /// bundle data without the caller knowing the filter.
        /// </summary>
        public void RefreshFilter()
        {
            ChangeFilter(CurrentFilter);
        }

        /// <summary>
        /// Changes the bundle list by recalculating the filter and updating the LoopListView
        /// </summary>
        /// <param name="_Filter"></param>
        public void ChangeFilter(string _Filter)
        {
            // Table listening to this toggle flag
            if (ShowOnlyUpdatesToggle.isOn)
            {
                // With no prefix, the fresh-install bundle is excluded by a case-insensitive ID
                // match. With a prefix, rows are kept whose FolderID starts with it, ignoring
                // case; for example "ugm_mp" keeps "UGM_MP_rain". The sort key is the first five
                // characters of FolderID: "ugm_tp_x" and "ugm_tk_y" both give "ugm_t", so those
                // two groups are interleaved by Name.
                if (string.IsNullOrEmpty(_Filter))
                    InstalledBundles = (from s in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData where s.InstalledVersion < s.Version && !(string.Equals(s.BundleID, "freshinstall/ugm_core_fresh_install", StringComparison.OrdinalIgnoreCase)) orderby s.FolderID.Substring(0, 5), s.Name select s).ToList();
                else
                    InstalledBundles = (from s in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData where s.InstalledVersion < s.Version && s.FolderID != null && s.FolderID.StartsWith(_Filter, StringComparison.OrdinalIgnoreCase) orderby s.FolderID.Substring(0, 5), s.Name select s).ToList();

                }
            else
            {
                // Same two cases as above, without the version test.
                if (string.IsNullOrEmpty(_Filter))
                    InstalledBundles = (from s in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData where !(string.Equals(s.BundleID, "freshinstall/ugm_core_fresh_install", StringComparison.OrdinalIgnoreCase)) orderby s.FolderID.Substring(0, 5), s.Name select s).ToList();
                else
                    InstalledBundles = (from s in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData where s.FolderID != null && s.FolderID.StartsWith(_Filter, StringComparison.OrdinalIgnoreCase) orderby s.FolderID.Substring(0, 5), s.Name select s).ToList();
            }

            // Remember Filter
            CurrentFilter = _Filter;

            // Reset all listview data counters and refreshes all items
            ScrollListView.SetListItemCount(InstalledBundles.Count, false);
            // Rows visible now are rebuilt from the new `InstalledBundles`, so the list must be
            // replaced before this call, as it is above.
            ScrollListView.RefreshAllShownItem();
        }

        /// <summary>
        /// Does the hard work getting the item at index for the loop listview
        /// </summary>
        /// <param name="_ListView"></param>
        /// <param name="_Index"></param>
        /// <returns></returns>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // Validate the index
            if (_Index < 0 || _Index >= InstalledBundles.Count)
                return null;

            // Indexes outside the list return null, and null entries or bundles missing from the
            // pack index get the "ListItemEmpty" placeholder row.
            var _ItemData = InstalledBundles[_Index];

            //Validate entry and item
            if (_ItemData == null)
                return _ListView.NewListViewItem("ListItemEmpty");

            //Item to return
            LoopListViewItem2 _RowControlItem = null;

            // Look up the pack index entry
            var _PackIndexData = CS_GlobalBundles.GlobalBundlesInstance.DLCModule.PackIndex.GetPackIndexEntry(_ItemData.BundleID);

            // Couldnt find pack in index
            if (_PackIndexData == null)
                return _ListView.NewListViewItem("ListItemEmpty");

            // Game Set
            if (_ItemData.FolderID.StartsWith("ugm_gs_", StringComparison.OrdinalIgnoreCase))
            {
                // Prefixes are tested in order, ignoring case. A FolderID that matches none of
                // them leaves `_RowControlItem` null, which is what the method then returns.
                _RowControlItem = _ListView.NewListViewItem("PF_GameSetBundle");


                //script options for each item check
                CS_BundleManagerGameSet _RowScript = _RowControlItem.GetComponent<CS_BundleManagerGameSet>();

                //call the init function
                if (!_RowControlItem.IsInitHandlerCalled)
                {
                    // Rows are pooled and reused by the list view, so this flag makes `Init` run
                    // once per row object while `SetItemData` runs on every reuse.
                    _RowControlItem.IsInitHandlerCalled = true;
                    _RowScript.Init();
                }

                // The three callbacks are remove, preview and update in that order. Preview and
                // update run as coroutines started on this table, and each lambda captures this
                // row's `_ItemData` and `_PackIndexData`.
                _RowScript.SetItemData("Game Set Pack", _PackIndexData, _ItemData, _Index, () => { RemoveBundle(_ItemData, "Game Set Pack"); }, () => { StartCoroutine(PreviewBundle(_ItemData, _PackIndexData, "Game Set Pack")); }, () => { StartCoroutine(UpdateBundle(_ItemData, _PackIndexData, "Game Set Pack")); });
            }

            // Theme
            else if (_ItemData.FolderID.StartsWith("ugm_tp_", StringComparison.OrdinalIgnoreCase))
            {
                // Theme rows use their own prefab and `CS_BundleManagerTheme`, but follow the same
                // init-once and `SetItemData` pattern.
                _RowControlItem = _ListView.NewListViewItem("PF_ThemeBundle");


                //script options for each item check
                CS_BundleManagerTheme _RowScript = _RowControlItem.GetComponent<CS_BundleManagerTheme>();

                //call the init function
                if (!_RowControlItem.IsInitHandlerCalled)
                {
                    _RowControlItem.IsInitHandlerCalled = true;
                    _RowScript.Init();
                }

                _RowScript.SetItemData("Theme Pack", _PackIndexData, _ItemData, _Index, () => { RemoveBundle(_ItemData, "Theme Pack"); }, () => { StartCoroutine(PreviewBundle(_ItemData, _PackIndexData, "Theme Pack")); }, () => { StartCoroutine(UpdateBundle(_ItemData, _PackIndexData, "Theme Pack")); });
            }

            // Mood
            else if (_ItemData.FolderID.StartsWith("ugm_mp_", StringComparison.OrdinalIgnoreCase))
            {
                // Mood rows use their own prefab and `CS_BundleManagerMood`, with the same
                // pattern.
                _RowControlItem = _ListView.NewListViewItem("PF_MoodBundle");


                //script options for each item check
                CS_BundleManagerMood _RowScript = _RowControlItem.GetComponent<CS_BundleManagerMood>();

                //call the init function
                if (!_RowControlItem.IsInitHandlerCalled)
                {
                    _RowControlItem.IsInitHandlerCalled = true;
                    _RowScript.Init();
                }

                _RowScript.SetItemData("Mood Pack", _PackIndexData, _ItemData, _Index, () => { RemoveBundle(_ItemData, "Mood Pack"); }, () => { StartCoroutine(PreviewBundle(_ItemData, _PackIndexData, "Mood Pack")); }, () => { StartCoroutine(UpdateBundle(_ItemData, _PackIndexData, "Mood Pack")); });
            }

            // Campaign
            else if (_ItemData.FolderID.StartsWith("ugm_cp_", StringComparison.OrdinalIgnoreCase))
            {
                // Campaign rows use `CS_BundleManagerCampaign`, which the three content-type
                // branches below also use.
                _RowControlItem = _ListView.NewListViewItem("PF_CampaignBundle");


                //script options for each item check
                CS_BundleManagerCampaign _RowScript = _RowControlItem.GetComponent<CS_BundleManagerCampaign>();

                //call the init function
                if (!_RowControlItem.IsInitHandlerCalled)
                {
                    _RowControlItem.IsInitHandlerCalled = true;
                    _RowScript.Init();
                }

                _RowScript.SetItemData("Campaign Pack", _PackIndexData, _ItemData, _Index, () => { RemoveBundle(_ItemData, "Campaign Pack"); }, () => { StartCoroutine(PreviewBundle(_ItemData, _PackIndexData, "Campaign Pack")); }, () => { StartCoroutine(UpdateBundle(_ItemData, _PackIndexData, "Campaign Pack")); });
            }


            // Living Table
            else if (_ItemData.FolderID.StartsWith("ugm_lt_", StringComparison.OrdinalIgnoreCase))
            {
                // This prefix shares the "PF_ContentBundle" prefab and campaign row script with
                // the next two branches; only the label text passed to the row and to the dialogs
                // differs.
                _RowControlItem = _ListView.NewListViewItem("PF_ContentBundle");


                //script options for each item check
                CS_BundleManagerCampaign _RowScript = _RowControlItem.GetComponent<CS_BundleManagerCampaign>();

                //call the init function
                if (!_RowControlItem.IsInitHandlerCalled)
                {
                    _RowControlItem.IsInitHandlerCalled = true;
                    _RowScript.Init();
                }

                _RowScript.SetItemData("Living Table Pack", _PackIndexData, _ItemData, _Index, () => { RemoveBundle(_ItemData, "Living Table Pack"); }, () => { StartCoroutine(PreviewBundle(_ItemData, _PackIndexData, "Living Table Pack")); }, () => { StartCoroutine(UpdateBundle(_ItemData, _PackIndexData, "Living Table Pack")); });
            }

            // Spectator Content
            else if (_ItemData.FolderID.StartsWith("ugm_sc_", StringComparison.OrdinalIgnoreCase))
            {
                // Same shared content prefab as the branch above, labelled as spectator content.
                _RowControlItem = _ListView.NewListViewItem("PF_ContentBundle");


                //script options for each item check
                CS_BundleManagerCampaign _RowScript = _RowControlItem.GetComponent<CS_BundleManagerCampaign>();

                //call the init function
                if (!_RowControlItem.IsInitHandlerCalled)
                {
                    _RowControlItem.IsInitHandlerCalled = true;
                    _RowScript.Init();
                }

                _RowScript.SetItemData("Spectator Content Pack", _PackIndexData, _ItemData, _Index, () => { RemoveBundle(_ItemData, "Spectator Content Pack"); }, () => { StartCoroutine(PreviewBundle(_ItemData, _PackIndexData, "Spectator Content Pack")); }, () => { StartCoroutine(UpdateBundle(_ItemData, _PackIndexData, "Spectator Content Pack")); });
            }

            // Toolkit
            else if (_ItemData.FolderID.StartsWith("ugm_tk_", StringComparison.OrdinalIgnoreCase))
            {
                // Same shared content prefab, labelled as a toolkit.
                _RowControlItem = _ListView.NewListViewItem("PF_ContentBundle");


                //script options for each item check
                CS_BundleManagerCampaign _RowScript = _RowControlItem.GetComponent<CS_BundleManagerCampaign>();

                //call the init function
                if (!_RowControlItem.IsInitHandlerCalled)
                {
                    _RowControlItem.IsInitHandlerCalled = true;
                    _RowScript.Init();
                }

                _RowScript.SetItemData("Toolkit Pack", _PackIndexData, _ItemData, _Index, () => { RemoveBundle(_ItemData, "Toolkit Pack"); }, () => { StartCoroutine(PreviewBundle(_ItemData, _PackIndexData, "Toolkit Pack")); }, () => { StartCoroutine(UpdateBundle(_ItemData, _PackIndexData, "Toolkit Pack")); });
            }
            // This is null when no prefix matched.
            return _RowControlItem;

        }

        /// <summary>
        /// Checks the current selection
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            //Refresh the data
            if (CurrentlySelectedItem != null)
            {
            }
        }
        
        /// <summary>
        /// Clears the current selection
        /// </summary>
        private void ClearDisplay()
        {                      
            // Only resets the stored selection; the rows themselves are left to the list view.
            CurrentlySelectedItem = null;

        }
        #endregion //POPULATE_DISPLAY


        #region BUNDLE_PREVIEW_FUNCTIONS
        /// <summary>
        /// Preview the bundle content
        /// </summary>
        /// <param name="_BundleData"></param>
        /// <param name="_PackIndexData"></param>
        /// <param name="_Type"></param>
        /// <returns></returns>
        private IEnumerator PreviewBundle(DS_BundlesJSON.DS_BundleData _BundleData, DS_PackIndex.DS_PackIndexData _PackIndexData, string _Type)
        {

            //Check for bundle preview image
            var _BundleJPGFilename = $"{CS_GlobalConst.__BUNDLE_PREVIEWS_ROOT__}{_BundleData.FolderID}{".jpg"}";
            // Both preview paths are the previews root plus FolderID plus an extension; for
            // example, FolderID "ugm_tp_x" gives root + "ugm_tp_x.jpg" and root + "ugm_tp_x.mp3".
            var _BundleMP3Filename = $"{CS_GlobalConst.__BUNDLE_PREVIEWS_ROOT__}{_BundleData.FolderID}{".mp3"}";

            // Logs the bundle identity and both resolved preview paths before any network check.
            CS_DebugModule.Debug($"Preview Details: {_BundleData.Name}\nID: {_BundleData.FolderID} - BundleID: {_BundleData.BundleID}\nType: {_Type}", false, false);
            CS_DebugModule.Debug($"Preview JPG: {_BundleJPGFilename}", false, false);
            CS_DebugModule.Debug($"Preview MP3: {_BundleMP3Filename}", false, false);

            // The MP3 size is checked first. A negative size drops the audio path, so a preview
            // can still open with the image only. The image check is nested inside, so it runs
            // only after the audio result arrives.
            StartCoroutine(CS_UtilitiesFileIO.GetURLFileSize(_BundleMP3Filename, (_Size, _Detail) =>
                {
                    //Clear file if there is no size
                    if (_Size < 0)
                        _BundleMP3Filename = null;

                    StartCoroutine(CS_UtilitiesFileIO.GetURLFileSize(_BundleJPGFilename, (_Size2, _Detail2) =>
                    {
                        //There is a problem getting the file
                        if (_Size2 < 0)
                        {
                            // A missing preview image stops the flow with an information box,
                            // whatever the audio result was.
                            CS_DialogModule.DialogController.DisplayInformationBox("There is a problem fetching the bundle preview - try again in a few minutes.");
                        }
                        else
                        {
                            //Ask if user wants to preview the bundle
                            ModalPanelDetails _ModalPanelDetails =
                                new ModalPanelDetails($"Preview Bundle {_BundleData.FolderID}?",
                                $"<size=16><color=yellow>(Preview Size: {CS_UtilitiesFileIO.FormatSize(Convert.ToInt64(_Size + _Size2))})</color></size><br>" +
                                $"<align=left><size=16>Details:</size><br>{_BundleData.Description}</align>")
                                {
                                    Button1Details = new EventButtonDetails("Yes Please", () => { BundlePreview.OpenBundlePreview(_BundleJPGFilename, _BundleMP3Filename); }),
                                    Button2Details = new EventButtonDetails("No Thanks", () => { })
                                };

                            // The shown size is the sum of both sizes, for example 300000 + 50000
                            // = 350000 bytes passed to `FormatSize`. "Yes Please" opens the
                            // preview with both paths, where the audio path may be null.
                            CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
                        }
                    }));
                }));


            // The size checks run in their own coroutines, so this one yields a single frame and
            // ends, usually before the dialog appears.
            yield return null;
        }
        #endregion //BUNDLE_PREVIEW_FUNCTIONS
        

        #region INSTALL_UPDATE_REMOVE_BUNDLE_FUNCTIONS

        /// <summary>
        /// Removes a bundle from the device
        /// </summary>
        /// <param name="_BundleData"></param>
        /// <param name="_Type"></param>
        private void RemoveBundle(DS_BundlesJSON.DS_BundleData _BundleData, string _Type)
        {
            // Logged as soon as removal is requested, before either confirmation.
            CS_DebugModule.Important($"REMOVING {_Type} Bundle: {_BundleData.FolderID} - {_BundleData.Name}");

            // Removal needs two confirmations. The first dialog's "Yes Please" opens a second,
            // stronger warning, and only that one starts `RemoveBundleNow`. Either "No Thanks"
            // does nothing.
            ModalPanelDetails _ModalPanelDetails =
                new ModalPanelDetails($"Remove Bundle {_BundleData.FolderID}?",
                $"Are you sure you want to remove Bundle {_BundleData.Name}?" +
                $"<br><br>Details: {_BundleData.Description}")
                {
                    Button1Details = new EventButtonDetails("Yes Please", () =>
                    {
                        ModalPanelDetails _ModalPanelDetails =
                        new ModalPanelDetails($"Remove Bundle {_BundleData.FolderID}?",
                                $"Removing Bundle {_BundleData.Name} will remove all associated data. Are you sure?" +
                                $"<br><br>Details: {_BundleData.Description}")
                        {
                            Button1Details = new EventButtonDetails("Yes Please", () => { StartCoroutine(RemoveBundleNow(_BundleData, _Type)); }),
                            Button2Details = new EventButtonDetails("No Thanks", () => { })

                        };
                        CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
                    }),
                    Button2Details = new EventButtonDetails("No Thanks", () => { })

                };
            // Only shows the first dialog; nothing is removed until both answers are yes.
            CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
        }

        /// <summary>
        /// Coroutine which remove the bundle
        /// </summary>
        /// <param name="_BundleData"></param>
        /// <returns></returns>
        private IEnumerator RemoveBundleNow(DS_BundlesJSON.DS_BundleData _BundleData, string _Type)
        {
            // Loading Panel
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Removing Bundle", $"Removing {_BundleData.BundleID} - {_BundleData.FolderID}");

            // Remove the bundle
            yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.RemoveBundle(_BundleData.BundleID, _BundleData.FolderID);

            // Changes the filter now available for download - and also updates scrollView
            ChangeFilter(CurrentFilter);
            // Runs only after the DLC removal coroutine has finished, so both tables re-query the
            // changed data while the progress box is still shown.
            AvailableBundleTable.RefreshFilter();

            // Hide progressbar
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }


        /// <summary>
        /// Coroutine to fetch the bundle size and ask the user to confirm the update
        /// </summary>
        /// <returns></returns>
        private IEnumerator UpdateBundle(DS_BundlesJSON.DS_BundleData _BundleData, DS_PackIndex.DS_PackIndexData _PackIndexData, string _Type)
        {
            // The package path is the bundle root plus the BundleID, which is the same ID later
            // passed to the install call.
            var _BundleFilename = $"{CS_GlobalConst.__BUNDLE_ROOT__}{_BundleData.BundleID}";

            // A negative size is treated as a failed fetch. Otherwise `_Detail` is shown as the
            // size text in the dialog.
            StartCoroutine(CS_UtilitiesFileIO.GetURLFileSize(_BundleFilename, (_Size, _Detail) =>
            {
                //There is a problem getting the file
                if (_Size < 0)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("There is a problem fetching the bundle package - try again in a few minutes.");
                }
                else
                {
                    //Ask if user wants to update the bundle
                    ModalPanelDetails _ModalPanelDetails =
                        new ModalPanelDetails($"Update Bundle {_BundleData.FolderID}?",
                        $"<size=16><color=yellow>(Bundle Size: {_Detail})</color></size><br>" +
                        $"<align=left><size=16>Details:</size><br>{_BundleData.Description}</align>")
                        {
                            Button1Details = new EventButtonDetails("Yes Please", () => { StartCoroutine(UpdateBundleNow(_BundleData, _Type)); }),
                            Button2Details = new EventButtonDetails("No Thanks", () => { })
                        };

                    // "Yes Please" starts `UpdateBundleNow`, and "No Thanks" leaves the bundle
                    // unchanged.
                    CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
                }
            }));

            // As with the preview, the size fetch runs separately, so this coroutine ends after
            // one frame.
            yield return null;
        }




        /// <summary>
        /// IEnumarator to deal with actual bundle update and refresh
        /// </summary>
        /// <param name="_BundleData"></param>
        /// <param name="_Type"></param>
        /// <returns></returns>
        private IEnumerator UpdateBundleNow(DS_BundlesJSON.DS_BundleData _BundleData, string _Type)
        {
            // Loading Panel
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Bundle", $"Updating {_BundleData.BundleID} - {_BundleData.FolderID}");

            // The progress box is already up before the install call starts, and it stays up until
            // both tables have refreshed.
            CS_DebugModule.Important($"UPDATING {_Type} Bundle: {_BundleData.FolderID} - {_BundleData.Name}");

            // Update the bundle, merging into the installed files
            yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.CheckAndInstallBundle(_BundleData.BundleID, true);

            // Changes the filter now available for download - and also updates scrollView
            ChangeFilter(CurrentFilter);
            // Re-querying here lets a bundle that no longer needs an update drop out of the
            // update-only view.
            AvailableBundleTable.RefreshFilter();

            // Hide progressbar
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }
        #endregion // INSTALL_UPDATE_REMOVE_BUNDLE_FUNCTIONS

    }
}
