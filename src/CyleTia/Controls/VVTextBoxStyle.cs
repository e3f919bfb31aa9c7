namespace CyleTia.Controls
{
	/// <summary>
	/// Specifies the visual appearance of a ControlTextBox control.
	/// </summary>
	public enum VVTextBoxStyle
	{
		/// <summary>
		/// Regular text box.
		/// </summary>
		TextBox = 0,

		/// <summary>
		/// Data label.
		/// </summary>
		DataLabel = 1
	}
}
