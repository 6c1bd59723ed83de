/*
 * A Unity asset that loads and saves spectator templates as JSON through its base class and finds
 * templates by ID or name with linear scans. AddUpdateTemplate either appends a new template under
 * a freshly computed ID or copies the name, description and content onto the stored template with
 * the same ID. It saves immediately, and each save first stamps the header's amended time.
 */
using System.IO;
using System.Linq;
using UnityEngine;

namespace SellaTro.Data
{
	[CreateAssetMenu (fileName = "New Spectator Template File", menuName = "N3/Local Data/SpectatorTemplates")]
	public class DS_SpectatorTemplatesList : BC_JSONLists
	{
		#region Save / Load JSON
		public DS_SpectatorTemplatesJSON SpectatorTemplateJSON = new DS_SpectatorTemplatesJSON();
		public override void LoadJSON ()
		{
			_LoadJSON<DS_SpectatorTemplatesJSON> (ref SpectatorTemplateJSON);
		}

		public override void SaveJSON ()
		{
			// Amend Header Before Saving
			SpectatorTemplateJSON.DataHeader.SetAmendedAt();

			_SaveJSON<DS_SpectatorTemplatesJSON> (ref SpectatorTemplateJSON);
		}
		#endregion

		#region Search Methods
		public DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData GetTemplate (uint _LookupID)
		{
			foreach (DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData _workingItem in SpectatorTemplateJSON.SpectatorTemplateData)
				if (_workingItem.ID == _LookupID) return _workingItem;

			return null;
		}

		/// <summary>
		/// Case-sensitive exact match; when two templates share a name, the earlier one in the list
		/// is returned.
		/// </summary>
		public DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData GetTemplate (string _LookupName)
		{
			foreach (DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData _workingItem in SpectatorTemplateJSON.SpectatorTemplateData)
				if (_workingItem.Name == _LookupName) return _workingItem;

			return null;
		}

		/// <summary>
		/// Gives one more than the highest content ID, so gaps are not reused; for example, IDs 1,
		/// 4 and 2 give 5, and no content gives 1.
		/// </summary>
		public uint GetNextContentID (DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData _Template)
		{
			return (_Template.ContentData.Count == 0) ? 1 : (_Template.ContentData.Max (x => x.ContentID)) + 1;
		}
		#endregion

		#region Add/Update Functions
		public void AddUpdateTemplate (DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData _SpectatorTemplateData)
		{
			// The template's ID decides between adding and updating; an ID with no stored match is
			// treated as new.
			DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData _workingInstance = GetTemplate (_SpectatorTemplateData.ID);

			if (_workingInstance == null) {
				// New Template
				_SpectatorTemplateData.ID = (SpectatorTemplateJSON.SpectatorTemplateData.Count == 0) ? 1 : (SpectatorTemplateJSON.SpectatorTemplateData.Max (x => x.ID)) + 1;
				SpectatorTemplateJSON.SpectatorTemplateData.Add (_SpectatorTemplateData);
			} else {
				// Update Existing Template
				_workingInstance.Name = _SpectatorTemplateData.Name;
				_workingInstance.Description = _SpectatorTemplateData.Description;
				// The stored template takes the incoming ContentData object itself, so later
				// changes through the caller's reference show up in the stored template.
				_workingInstance.ContentData = _SpectatorTemplateData.ContentData;
			}

			// Both paths save at once, so each add or update writes the whole file.
			SaveJSON ();
		}
		#endregion
	}
}
