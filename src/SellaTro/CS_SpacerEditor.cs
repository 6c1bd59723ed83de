/*
 * Edits a spacer element whose only setting is a size number stored as SPACER:n, defaulting to 50.
 */
using System.Text;
using UnityEngine;

using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
    public class CS_SpacerEditor : BC_CampaignEditor
    {
        //Main Properties.
        [SerializeField]
        private CS_IncDecControl IncDecControl = null;

        protected override void LoadExistingElementData()
        {
            ElementData.ElementType = ENUM_ElementType.Spacer;

            //Setup the Option Data.
            string _TempOption = "";
            string[] AllOptions;
            if (string.IsNullOrEmpty(ElementData.Options))
                AllOptions = new string[] { "" };
            else if (ElementData.Options.Contains("|"))
                AllOptions = ElementData.Options.Split('|');
            else
                AllOptions = new string[] { ElementData.Options };

            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "SPACER:", ref _TempOption))
                IncDecControl.AssignValues(int.Parse(_TempOption));
            else
                IncDecControl.AssignValues(50);
        }

        protected override void PopulateNewElementData()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.Append("SPACER:");
            // The display text is what gets stored, and loading reads it back with int.Parse, so
            // it must stay a plain whole number. No pipe follows, giving e.g. "SPACER:50".
            _sb.Append(IncDecControl.GetDisplayText());

            ElementData.Options = _sb.ToString();
        }
    }
}
