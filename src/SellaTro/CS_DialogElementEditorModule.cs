/*
 * Opens the editor dialog for one kind of campaign element at a time. Each public Display method
 * clones one prefab assigned in the Inspector and parents the clone under the GameObject of the
 * instance held in the static DialogElementEditorController field. It then fetches the editor
 * component that prefab must carry and passes OpenElementEditor the campaign player element, the
 * item dropped on, the drop-above flag and the element data, all unchanged. Awake fills that
 * static field with the first instance to wake and destroys the GameObject of any later one. Awake
 * must therefore run on some instance before any Display method is called, and because every
 * method reads prefabs and parent from the static instance rather than from this, calling it on
 * any instance gives the same dialog.
 */
using UnityEngine;
using SellaTro.Data;

namespace SellaTro
{
	/// <summary>
	/// Only one instance serves as the access point: Awake stores the first instance to wake in
	/// DialogElementEditorController and calls Destroy on the whole GameObject of any other. For
	/// example, if instances A and B both wake, A is stored and B's GameObject is destroyed. Unity
	/// carries out Destroy at the end of the frame, and a Display call made on B before then still
	/// uses A's prefabs and A's transform, because every method reads the static field instead of
	/// this.
	/// </summary>
	public class CS_DialogElementEditorModule : MonoBehaviour
	{
		///////////////////////////////////////////////////////////////
		#region Variables

		public static CS_DialogElementEditorModule DialogElementEditorController;

		/// <summary>
		/// Each field below holds one dialog prefab assigned in the Inspector and is read by
		/// exactly one Display method. A field left null makes that method throw at Instantiate,
		/// since Unity refuses a null original, and no dialog appears.
		/// </summary>
		[Header ("Element Editor Dialogs")]
		[SerializeField] private GameObject AbilityCheckEditor = null;
		[SerializeField] private GameObject ILMAEventEditor = null;
		[SerializeField] private GameObject StoryTextEditor = null;
		[SerializeField] private GameObject GMNoteEditor = null;
		[SerializeField] private GameObject ClueEditor = null;
		[SerializeField] private GameObject ImageEditor = null;
		[SerializeField] private GameObject MapEditor = null;
		[SerializeField] private GameObject OverviewEditor = null;
		[SerializeField] private GameObject WrapUpPointEditor = null;
		[SerializeField] private GameObject MoodEditor = null;
		[SerializeField] private GameObject SFXEditor = null;
		[SerializeField] private GameObject MusicEditor = null;
		/// <summary>
		/// This prefab is read as CS_NPCMonsterContainerEditor, not as a component named after the
		/// field, so that script must sit on the prefab's root object.
		/// </summary>
		[SerializeField] private GameObject NPCEditor = null;
		[SerializeField] private GameObject SyrinscapeEditor = null;
		[SerializeField] private GameObject SceneAnimationEditor = null;
		[SerializeField] private GameObject SpacerEditor = null;
		[SerializeField] private GameObject SpotifyEditor = null;
		[SerializeField] private GameObject SeparatorEditor = null;
		[SerializeField] private GameObject PreparedMessageEditor = null;
		[SerializeField] private GameObject PreparedQuestionEditor = null;
		[SerializeField] private GameObject POIEditor = null;
		[SerializeField] private GameObject EncounterEditor = null;
		[SerializeField] private GameObject LootEditor = null;
		[SerializeField] private GameObject RestURLEditor = null;
		[SerializeField] private GameObject JumpToEditor = null;
		[SerializeField] private GameObject TimerEditor = null;
		[SerializeField] private GameObject ExperienceEditor = null;
		[SerializeField] private GameObject PuzzleEditor = null;
		[SerializeField] private GameObject QuestEditor = null;
		[SerializeField] private GameObject TrapEditor = null;

		#endregion Variables
		///////////////////////////////////////////////////////////////
		#region Startup

		private void Awake ()
		{
			// make the maincode access point
			if ( DialogElementEditorController == null )
				DialogElementEditorController = this;
			else if ( DialogElementEditorController != this )
				Destroy ( gameObject );
		} // Awake()

		#endregion Startup
		///////////////////////////////////////////////////////////////
		#region Element Editors

		public void DisplayAbilityCheckEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			// Instantiate clones the prefab under the stored controller's transform; with this
			// overload the prefab's own local position, rotation and scale are kept as local
			// values relative to that parent. If Awake has not yet run on any instance, the static
			// field is null and this line throws NullReferenceException.
			GameObject dialog = Instantiate ( DialogElementEditorController.AbilityCheckEditor, DialogElementEditorController.gameObject.transform );
			// GetComponent searches only the clone's root GameObject, so CS_AbilityCheckEditor
			// must be on the prefab's root. If it is absent, editor is null and the next line
			// throws NullReferenceException, by which time the clone is already in the hierarchy.
			CS_AbilityCheckEditor editor = dialog.GetComponent <CS_AbilityCheckEditor> ();
			// All four arguments pass on unchanged and in the same order. The method returns void,
			// so the caller gets no reference to the new dialog, and this class never destroys it.
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayAbilityCheckEditor()

		/// <summary>
		/// Same three steps as the ability check method, using the ILMAEventEditor prefab, whose
		/// root must carry CS_ILMAEventEditor.
		/// </summary>
		public void DisplayILMAEventEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.ILMAEventEditor, DialogElementEditorController.gameObject.transform );
			CS_ILMAEventEditor editor = dialog.GetComponent <CS_ILMAEventEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayILMAEventEditor()

		/// <summary>
		/// Clones StoryTextEditor and expects CS_StoryTextEditor on its root. Nothing checks for a
		/// dialog that is already open, so two calls give two separate clones.
		/// </summary>
		public void DisplayStoryTextEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.StoryTextEditor, DialogElementEditorController.gameObject.transform );
			CS_StoryTextEditor editor = dialog.GetComponent <CS_StoryTextEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayStoryTextEditor()

		/// <summary>
		/// Uses GMNoteEditor with CS_GMNoteEditor. Nothing here inspects the element data, so a
		/// null _ElementData reaches OpenElementEditor as it is.
		/// </summary>
		public void DisplayGMNoteEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.GMNoteEditor, DialogElementEditorController.gameObject.transform );
			CS_GMNoteEditor editor = dialog.GetComponent <CS_GMNoteEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayGMNoteEditor()

		/// <summary>
		/// Clue dialogs take the same path: ClueEditor prefab, CS_ClueEditor on the clone's root.
		/// </summary>
		public void DisplayClueEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.ClueEditor, DialogElementEditorController.gameObject.transform );
			CS_ClueEditor editor = dialog.GetComponent <CS_ClueEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayClueEditor()

		/// <summary>
		/// ImageEditor prefab and CS_ImageEditor; the dialog is parented to the registered
		/// controller even when this is called on a duplicate instance.
		/// </summary>
		public void DisplayImageEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.ImageEditor, DialogElementEditorController.gameObject.transform );
			CS_ImageEditor editor = dialog.GetComponent <CS_ImageEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayImageEditor()

		/// <summary>
		/// MapEditor prefab with CS_MapEditor. The drop target and the drop-above flag are
		/// forwarded without being read here.
		/// </summary>
		public void DisplayMapEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.MapEditor, DialogElementEditorController.gameObject.transform );
			CS_MapEditor editor = dialog.GetComponent <CS_MapEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayMapEditor()

		/// <summary>
		/// OverviewEditor prefab, which must carry CS_OverviewEditor at its root.
		/// </summary>
		public void DisplayOverviewEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.OverviewEditor, DialogElementEditorController.gameObject.transform );
			CS_OverviewEditor editor = dialog.GetComponent <CS_OverviewEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayOverviewEditor()

		/// <summary>
		/// WrapUpPointEditor prefab with CS_WrapUpPointEditor; a missing component surfaces only as
		/// a NullReferenceException on the OpenElementEditor call.
		/// </summary>
		public void DisplayWrapUpPointEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.WrapUpPointEditor, DialogElementEditorController.gameObject.transform );
			CS_WrapUpPointEditor editor = dialog.GetComponent <CS_WrapUpPointEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayWrapUpPointEditor()

		/// <summary>
		/// MoodEditor prefab and CS_MoodEditor component, same clone-fetch-open order.
		/// </summary>
		public void DisplayMoodEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.MoodEditor, DialogElementEditorController.gameObject.transform );
			CS_MoodEditor editor = dialog.GetComponent <CS_MoodEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayMoodEditor()

		/// <summary>
		/// In this one method the fetched component type does not follow the field name: it reads
		/// NPCEditor but asks for CS_NPCMonsterContainerEditor. A prefab holding a differently
		/// named editor script yields null here.
		/// </summary>
		public void DisplayNPCEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.NPCEditor, DialogElementEditorController.gameObject.transform );
			CS_NPCMonsterContainerEditor editor = dialog.GetComponent <CS_NPCMonsterContainerEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayNPCEditor()

		/// <summary>
		/// SFXEditor prefab, CS_SFXEditor component; each call adds one more child under the
		/// controller.
		/// </summary>
		public void DisplaySFXEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.SFXEditor, DialogElementEditorController.gameObject.transform );
			CS_SFXEditor editor = dialog.GetComponent <CS_SFXEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplaySFXEditor()

		/// <summary>
		/// MusicEditor prefab and CS_MusicEditor, opened with the same four arguments.
		/// </summary>
		public void DisplayMusicEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.MusicEditor, DialogElementEditorController.gameObject.transform );
			CS_MusicEditor editor = dialog.GetComponent <CS_MusicEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayMusicEditor()

		/// <summary>
		/// Reads the prefab field this method is named after and expects the editor component of
		/// the same name on the clone's root.
		/// </summary>
		public void DisplaySyrinscapeEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.SyrinscapeEditor, DialogElementEditorController.gameObject.transform );
			CS_SyrinscapeEditor editor = dialog.GetComponent <CS_SyrinscapeEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplaySyrinscapeEditor()

		/// <summary>
		/// SpacerEditor prefab with CS_SpacerEditor; like the others, it returns nothing to the
		/// caller.
		/// </summary>
		public void DisplaySpacerEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.SpacerEditor, DialogElementEditorController.gameObject.transform );
			CS_SpacerEditor editor = dialog.GetComponent <CS_SpacerEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplaySpacerEditor()

		/// <summary>
		/// Reads its matching prefab field and the editor component of the same name, following the
		/// same clone, fetch and open order.
		/// </summary>
		public void DisplaySpotifyEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.SpotifyEditor, DialogElementEditorController.gameObject.transform );
			CS_SpotifyEditor editor = dialog.GetComponent <CS_SpotifyEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplaySpotifyEditor()

		/// <summary>
		/// SeparatorEditor prefab, CS_SeparatorEditor component.
		/// </summary>
		public void DisplaySeparatorEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.SeparatorEditor, DialogElementEditorController.gameObject.transform );
			CS_SeparatorEditor editor = dialog.GetComponent <CS_SeparatorEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplaySeparatorEditor()

		/// <summary>
		/// PreparedMessageEditor prefab with CS_PreparedMessageEditor at its root.
		/// </summary>
		public void DisplayPreparedMessageEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.PreparedMessageEditor, DialogElementEditorController.gameObject.transform );
			CS_PreparedMessageEditor editor = dialog.GetComponent <CS_PreparedMessageEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayPreparedMessageEditor()

		/// <summary>
		/// PreparedQuestionEditor prefab with CS_PreparedQuestionEditor; it fails at Instantiate if
		/// the field is unassigned.
		/// </summary>
		public void DisplayPreparedQuestionEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.PreparedQuestionEditor, DialogElementEditorController.gameObject.transform );
			CS_PreparedQuestionEditor editor = dialog.GetComponent <CS_PreparedQuestionEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayPreparedQuestionEditor()

		/// <summary>
		/// POIEditor prefab and CS_POIEditor, parented under the controller's transform.
		/// </summary>
		public void DisplayPOIEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.POIEditor, DialogElementEditorController.gameObject.transform );
			CS_POIEditor editor = dialog.GetComponent <CS_POIEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayPOIEditor()

		/// <summary>
		/// RestURLEditor prefab with CS_RestURLEditor. No URL or element data is read here;
		/// everything goes straight to OpenElementEditor.
		/// </summary>
		public void DisplayRestURLEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.RestURLEditor, DialogElementEditorController.gameObject.transform );
			CS_RestURLEditor editor = dialog.GetComponent <CS_RestURLEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayRestURLEditor()

		/// <summary>
		/// SceneAnimationEditor prefab, CS_SceneAnimationEditor component.
		/// </summary>
		public void DisplaySceneAnimationEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.SceneAnimationEditor, DialogElementEditorController.gameObject.transform );
			CS_SceneAnimationEditor editor = dialog.GetComponent <CS_SceneAnimationEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplaySceneAnimationEditor()

		/// <summary>
		/// JumpToEditor prefab with CS_JumpToEditor, opened on the given element data.
		/// </summary>
		public void DisplayJumpToEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.JumpToEditor, DialogElementEditorController.gameObject.transform );
			CS_JumpToEditor editor = dialog.GetComponent <CS_JumpToEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayJumpToEditor()

		/// <summary>
		/// TimerEditor prefab and CS_TimerEditor; a second call opens a second timer dialog rather
		/// than reusing the first.
		/// </summary>
		public void DisplayTimerEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.TimerEditor, DialogElementEditorController.gameObject.transform );
			CS_TimerEditor editor = dialog.GetComponent <CS_TimerEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayTimerEditor()

		/// <summary>
		/// ExperienceEditor prefab with CS_ExperienceEditor on the clone's root.
		/// </summary>
		public void DisplayExperienceEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.ExperienceEditor, DialogElementEditorController.gameObject.transform );
			CS_ExperienceEditor editor = dialog.GetComponent <CS_ExperienceEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayExperienceEditor()

		/// <summary>
		/// PuzzleEditor prefab, CS_PuzzleEditor component.
		/// </summary>
		public void DisplayPuzzleEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.PuzzleEditor, DialogElementEditorController.gameObject.transform );
			CS_PuzzleEditor editor = dialog.GetComponent <CS_PuzzleEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayPuzzleEditor()

		/// <summary>
		/// QuestEditor prefab with CS_QuestEditor; the same null-static-field precondition as the
		/// other methods applies.
		/// </summary>
		public void DisplayQuestEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.QuestEditor, DialogElementEditorController.gameObject.transform );
			CS_QuestEditor editor = dialog.GetComponent <CS_QuestEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayQuestEditor()

		/// <summary>
		/// TrapEditor prefab and CS_TrapEditor, forwarded the four arguments unchanged.
		/// </summary>
		public void DisplayTrapEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.TrapEditor, DialogElementEditorController.gameObject.transform );
			CS_TrapEditor editor = dialog.GetComponent <CS_TrapEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayTrapEditor()

		/// <summary>
		/// EncounterEditor prefab with CS_EncounterEditor.
		/// </summary>
		public void DisplayEncounterEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.EncounterEditor, DialogElementEditorController.gameObject.transform );
			CS_EncounterEditor editor = dialog.GetComponent <CS_EncounterEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayEncounterEditor()

		/// <summary>
		/// LootEditor prefab and CS_LootEditor, the last of the thirty prefab-to-dialog methods,
		/// each backed by its own field.
		/// </summary>
		public void DisplayLootEditor ( BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData )
		{
			GameObject dialog = Instantiate ( DialogElementEditorController.LootEditor, DialogElementEditorController.gameObject.transform );
			CS_LootEditor editor = dialog.GetComponent <CS_LootEditor> ();
			editor.OpenElementEditor ( _CampaignPlayerElement, _DroppedOnItem, _DropAbove, _ElementData );
		} // DisplayLootEditor()

		#endregion Element Editors

	} // CS_DialogElementEditorModule
} // namespace SellaTro
