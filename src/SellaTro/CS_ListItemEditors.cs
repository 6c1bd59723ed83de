/*
 * Provides a base class and two row types for editable lists. The base binds a main click that
 * passes the row's data back, plus optional change, remove, up and down buttons. Each button's
 * listeners are cleared before rebinding, so refilling a row does not stack up handlers. Derived
 * rows write their own text and then call the eight-argument base overload to bind the buttons.
 * One row type lists draw-roll types by abbreviation and name; the other lists faces by value and
 * name.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// T is the row's data type. Both rows here override the overload without a campaign ID and
    /// supply an empty Init.
    /// </summary>
    public abstract class BC_ListItemEditor<T> : MonoBehaviour
    {
        public abstract void Init();

        /// <summary>
        /// Binds the same buttons as the overload below. ButtonClick is required; any other button
        /// left unassigned in the inspector is skipped.
        /// </summary>
        public virtual void SetItemData(string _CampaignID, T _TypeData, UnityAction<T> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            // Clearing first keeps handlers from piling up when the same row is filled again with
            // new data.
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() =>
            {
                // Captures _TypeData, so the click reports the data this row was last filled with.
                _ClickAction.Invoke(_TypeData);
            });
            
            if (ButtonChange != null)
            {
                ButtonChange.onClick.RemoveAllListeners();
                ButtonChange.onClick.AddListener(() =>
                {
                    _ClickChange.Invoke();
                });
            }

            if (ButtonRemove != null)
            {
                ButtonRemove.onClick.RemoveAllListeners();
                ButtonRemove.onClick.AddListener(() =>
                {
                    _ClickRemove.Invoke();
                });
            }

            if (ButtonUp != null)
            {
                ButtonUp.onClick.RemoveAllListeners();
                ButtonUp.onClick.AddListener(() =>
                {
                    _ClickUp.Invoke();
                });
            }

            if (ButtonDown != null)
            {
                ButtonDown.onClick.RemoveAllListeners();
                ButtonDown.onClick.AddListener(() =>
                {
                    _ClickDown.Invoke();
                });
            }
        }

        /// <summary>
        /// A callback for an unassigned button may be null, because it is never bound. The others
        /// are invoked without a check, so they must be non-null whenever their button exists.
        /// </summary>
        public virtual void SetItemData(T _TypeData, UnityAction<T> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() =>
            {
                _ClickAction.Invoke(_TypeData);
            });

            if (ButtonChange != null)
            {
                ButtonChange.onClick.RemoveAllListeners();
                ButtonChange.onClick.AddListener(() =>
                {
                    _ClickChange.Invoke();
                });
            }

            if (ButtonRemove != null)
            {
                ButtonRemove.onClick.RemoveAllListeners();
                ButtonRemove.onClick.AddListener(() =>
                {
                    _ClickRemove.Invoke();
                });
            }

            if (ButtonUp != null)
            {
                ButtonUp.onClick.RemoveAllListeners();
                ButtonUp.onClick.AddListener(() =>
                {
                    _ClickUp.Invoke();
                });
            }

            if (ButtonDown != null)
            {
                ButtonDown.onClick.RemoveAllListeners();
                ButtonDown.onClick.AddListener(() =>
                {
                    _ClickDown.Invoke();
                });
            }
        }

        /// <summary>
        /// ButtonClick must be assigned; the other four are optional and null-checked before
        /// binding.
        /// </summary>
        [SerializeField] private Button ButtonClick = null;
        [SerializeField] private Button ButtonChange = null;
        [SerializeField] private Button ButtonRemove = null;
        [SerializeField] private Button ButtonUp = null;
        [SerializeField] private Button ButtonDown = null;
    }

    public class CS_ListItemDrawRoll1stEditor : BC_ListItemEditor<DS_DrawRollTypesJSON.DS_DrawRollTypeData>
    {
        [SerializeField] private TextMeshProUGUI Name = null;
        [SerializeField] private TextMeshProUGUI Description = null;

        public override void Init()
        { }

        public override void SetItemData(DS_DrawRollTypesJSON.DS_DrawRollTypeData _DrawRollTypeData, UnityAction<DS_DrawRollTypesJSON.DS_DrawRollTypeData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            // The TextMeshPro pos tag starts the name 75 pixels in, so names line up whatever the
            // abbreviation's width. Abbreviation AB and name Foo give (AB)<pos=75px>Foo.
            Name.text = string.Format("({0})<pos=75px>{1}", _DrawRollTypeData.Abbr, _DrawRollTypeData.Name);
            // Description is optional on the prefab.
            if (Description != null) { Description.text = _DrawRollTypeData.Description; }

            base.SetItemData(_DrawRollTypeData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
        }
    }

    public class CS_ListItemDrawRoll2ndEditor : BC_ListItemEditor<DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData>
    {
        [SerializeField] private Image FaceImage = null;
        [SerializeField] private Image BackImage = null;
        [SerializeField] private TextMeshProUGUI FaceName = null;
        [SerializeField] private TextMeshProUGUI FaceDescription = null;

        public override void Init()
        { }

        public override void SetItemData(DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData _DrawRollTypeFaceData, UnityAction<DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            // Both images are hidden on every face row, whatever the prefab shows.
            if (FaceImage != null) { FaceImage.gameObject.SetActive(false); }
            if (BackImage != null) { BackImage.gameObject.SetActive(false); }

            // A face with value 3 named Foo shows as (3) Foo.
            FaceName.text = string.Format("({0}) {1}", _DrawRollTypeFaceData.FaceValue, _DrawRollTypeFaceData.FaceName);
            if (FaceDescription != null) { FaceDescription.text = _DrawRollTypeFaceData.FaceDescription; }

            base.SetItemData(_DrawRollTypeFaceData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
        }
    }
}
