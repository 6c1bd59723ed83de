/*
 * Declares the inspector-wired references and selection state that generic builder dialogs of item
 * type T share. It builds on BC_DialogBox, which supplies the open, auto-close and fade-out
 * behaviour. This class adds fields only, so subclasses do all list filling, searching and button
 * wiring.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class BC_BuilderDialog<T> : BC_DialogBox
    {
        #region Inspector Properties

        [Header("Scrolling Dialog Fields")]
        [SerializeField]
        protected CS_TMPThemeable DialogHeader = null;

        [SerializeField]
        protected Button CloseButton = null;

        [SerializeField]
        protected Button SelectButton = null;

        [SerializeField]
        protected Button CancelAllButton = null;

        [SerializeField]
        protected Button SaveAllButton = null;

        [SerializeField]
        protected CS_TMPThemeable CloseButtonText = null;

        [SerializeField]
        protected CS_TMPThemeable SelectButtonText = null;

        [SerializeField]
        protected CS_TMPThemeable CancelAllButtonText = null;

        [SerializeField]
        protected CS_TMPThemeable SaveAllButtonText = null;


        [Header("Scroll List View Setup")]
        [SerializeField]
        protected SuperScrollView.LoopListView2 ScrollListView = null;

        [SerializeField]
        protected GameObject ScrollListViewItemPrefab = null;

        [SerializeField]
        protected GameObject ScrollListViewContent = null;

        [SerializeField]
        protected TMP_InputField SearchInput = null;

        [SerializeField]
        protected TextMeshProUGUI PlaceholderText = null;

        [SerializeField]
        protected ScrollRect DetailScroll = null;


        [Header("Optional Setup")]
        [SerializeField]
        protected Button ChangeFilterButton = null;

        [SerializeField]
        protected Button SelectAllInView = null;

        #endregion


        #region Instance Variables

        /// <summary>
        /// Holds default(T) until a subclass assigns a selection, so for reference types it starts
        /// null.
        /// </summary>
        protected T CurrentlySelectedItem;
        /// <summary>
        /// Starts null, so derived code must create the list before adding to it.
        /// </summary>
        protected List<T> TempList = null;
        /// <summary>
        /// Starts at None. Because it is internal, other code in the same assembly can set it as
        /// well as subclasses.
        /// </summary>
        internal CS_GlobalCollections.ENUM_EditMode EditMode = CS_GlobalCollections.ENUM_EditMode.None;

        #endregion
    }
}
