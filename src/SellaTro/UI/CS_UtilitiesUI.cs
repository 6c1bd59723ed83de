using TMPro;

namespace SellaTro.UI
{
	/// <summary>
	/// Small helpers shared by the dialogs.
	/// </summary>
	public static class CS_UtilitiesUI
	{
		/// <summary>
		/// Gives the field the keyboard focus with its caret ready, so a dialog's search box can be
		/// typed into as soon as the dialog opens.
		/// </summary>
		public static void AutoSelectInput(TMP_InputField _InputField)
		{
			_InputField.Select();
			_InputField.ActivateInputField();
		}
	}
}
