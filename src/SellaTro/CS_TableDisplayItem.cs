/*
 * Draws one row of a table display. Init shows the first N cell texts. SetItemData picks the row
 * background by kind and parity, fills each cell's text and size from the line data, and sizes the
 * whole line to the given width and the line height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_TableDisplayItem : MonoBehaviour
    {
        // ————— PUBLIC VARIABLES —————

        public CS_TMPLinkable[] CellValues = new CS_TMPLinkable[20];
        public RectTransform[] CellRectTransforms = new RectTransform[20];
        public RectTransform LineRectTransform = null;
        public Image BackImage;



        // ————— PRIVATE VARIABLES —————

        private Color _HeaderLine = new Color32(80, 30, 30, 0); // 80, 30, 30
        private Color _SubHeaderLine = new Color32(80, 30, 30, 255); // 80, 30, 30
        private Color _OddLine = new Color32(255, 255, 255, 100);
        private Color _EvenLine = new Color32(255, 255, 255, 180);



        // ————— INSPECTOR VARIABLES —————



        // ————— PUBLIC METHODS —————


        public void Init(int _NumberOfColumns)
        {
            // CellValues and CellRectTransforms hold 20 slots each, so a column count above 20
            // throws an index error here and in SetItemData.
            for (int i = 0; i < _NumberOfColumns; i++)
                CellValues[i].gameObject.SetActive(true);
        }

        /// <summary>
        /// The line data's CellValues and CellWidths must hold at least _NumberOfColumns entries
        /// each, since both are indexed for every column.
        /// </summary>
        public void SetItemData(CS_TableDisplay.DS_TableLines _ItemData, int _ItemIndex, int _NumberOfColumns, float Width)
        {
            // Header rows use a colour with alpha 0, so their background is fully transparent.
            // Sub-headers are opaque. Other rows alternate by index: row 4 gets the even colour at
            // alpha 180, and row 3 gets the odd colour at alpha 100.
            if (_ItemData.IsHeader)
                BackImage.color = _HeaderLine;
            else if(_ItemData.IsSubHeader)
                BackImage.color = _SubHeaderLine;
            else if (_ItemIndex % 2 == 0)
                BackImage.color = _EvenLine;
            else
                BackImage.color = _OddLine;

            for (int i = 0; i < _NumberOfColumns; i++)
            {
                CellValues[i].SetText(_ItemData.CellValues[i]);
                CellRectTransforms[i].sizeDelta = new Vector2(_ItemData.CellWidths[i], _ItemData.LineHeight);
            }

            // Word wrapping in the first cell is turned off only for sub-header rows and is turned
            // back on for every other row.
            CellValues[0].enableWordWrapping = !_ItemData.IsSubHeader;
            LineRectTransform.sizeDelta = new Vector2(Width, _ItemData.LineHeight);
        }
    }
}
