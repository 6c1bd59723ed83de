/*
 * Edits a separator element by choosing one of the separator sprites in a dropdown and storing the
 * chosen index as SEPARATOR:n.
 */
using System.Text;
using TMPro;
using UnityEngine;

using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
    public class CS_SeparatorEditor : BC_CampaignEditor
    {
        //Main Properties.
        [SerializeField]
        private TMP_Dropdown SeparatorType = null;

        protected override void LoadExistingElementData()
        {
            ElementData.ElementType = ENUM_ElementType.Separator;

            //Setup the Option Data.
            string _TempOption = "";
            string[] AllOptions;
            if (string.IsNullOrEmpty(ElementData.Options))
                AllOptions = new string[] { "" };
            else if (ElementData.Options.Contains("|"))
                AllOptions = ElementData.Options.Split('|');
            else
                AllOptions = new string[] { ElementData.Options };

            // The options are rebuilt from the sprite list on each load, one sprite-only entry per
            // sprite, so a stored index refers to a position in that list.
            SeparatorType.options.Clear();

            foreach (Sprite _SeparatorSprite in CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.SeparatorSprites)
            {
                TMP_Dropdown.OptionData _NewOption = new TMP_Dropdown.OptionData(_SeparatorSprite);
                SeparatorType.options.Add(_NewOption);
            }

            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "SEPARATOR:", ref _TempOption))
                SeparatorType.value = int.Parse(_TempOption);
            else
                SeparatorType.value = 0;
        }

        protected override void PopulateNewElementData()
        {
            StringBuilder _sb = new StringBuilder();

            // No trailing pipe is written, so on reload the Options string takes the single-token
            // path, e.g. "SEPARATOR:2".
            _sb.Append("SEPARATOR:");
            _sb.Append(SeparatorType.value);

            ElementData.Options = _sb.ToString();
        }
    }
}
