using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SuperScrollView;

namespace SellaTro
{
    /// <summary>
    /// BC_CompendiumEditorController is the screen display controller that statically references the SORT, SEARCH and LISTVIEW required on any General Editor Screen.
    /// If we are using the ALL entitities (Big) this is the panel window assigned with the virtualised scroller.  If we have come into the compendium from a specific
    /// entity editor, we will have a Single panel (like what you see in the players Compendium, perhaps) that has an editor button for said entity and that button
    /// strips out the TOC and has it's controllers inherited from a derived versions of BC_CompendiumDataPanel with specific overrides for the single TOC compendium.
    ///
    /// All of the control for these screens is attached to one Controller that then has a public static method for control of the editor functions and which panel is showing
    /// on the Command Center (outer screen) area below the TOC.  This panel does not show in player edit mode for any game sets.
    /// </summary>
    public class BC_CompendiumEditorController : MonoBehaviour
    {
        #region Variable Declarations
        [Header("Main Buttons & Panels")]
        [SerializeField] internal Button BackToMainMenuButton = null;
        [SerializeField] internal CS_TMPThemeable ScreenTitle = null;
        [SerializeField] internal CS_TMPThemeable ScreenDescription = null;

        [Header("Scroll List View Setup")]
        [SerializeField] internal LoopListView2 ScrollListView = null;
        /// <summary>
        /// There are two row prefabs, one with the boolean and one without, so each panel can pick
        /// the one its rows need.
        /// </summary>
        [SerializeField] internal GameObject ScrollListViewItemPrefabNoBool = null;
        [SerializeField] internal GameObject ScrollListViewItemPrefab = null;
        [SerializeField] internal TMP_InputField SearchInput = null;
        [SerializeField] internal TextMeshProUGUI SearchPlaceholderText = null;

        [Header("Optional Setup")]
        [SerializeField] internal Button ChangeFilterButton = null;
        [SerializeField] internal Button SelectAllInView = null;   // NEW IN VERSION 6.6
        #endregion
    }
}
