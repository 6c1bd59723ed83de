using SellaTro.Data;
using System.Linq;
using SellaTro.UI;

namespace SellaTro
{
    /// <summary>
    /// Base for rules settings editors that edit a copy of a rules entry and keep the opened data
    /// in OriginalData.
    /// </summary>
    public abstract class BC_GameSetSettingsEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// The original data when this editor pane was first opened.
        /// </summary>
        protected DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData OriginalData = null;
        
        #region Miscellaneous
        /// <summary>
        /// Called from external to initialize the data. It does one important think, it 
        /// breaks the reference.
        /// </summary>
        /// <param name="_TableData"></param>
        public abstract void SetData(DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _TableData);

        /// <summary>
        /// Populate the data on screen. This will need to be overridden based on the 
        /// name of the panel.
        /// </summary>
        protected abstract override void PopulateDisplay();

        /// <summary>
        /// Populate the data in the object. This will need to be overridden based on the 
        /// name of the panel.
        /// </summary>
        protected abstract void PopulateDataForSaving();

        /// <summary>
        /// If a data control has a dialog that comes up instead of data being entered 
        /// on the screen, this method is needed to manage that.
        /// </summary>
        protected abstract void DrillDownSave();
        #endregion
    }
}
