namespace CyleTia.Controls
{
	/// <summary>
	/// Specifies additional text formatting options for a ControlTextBox, ControlLabel or other controls.
	/// </summary>
	public enum FontStyleEx
	{
		/// <summary>
		/// No style.
		/// </summary>
		Regular = 0,

		/// <summary>
		/// Italic style.
		/// </summary>
		Italic = 2,

		/// <summary>
		/// Bold style.
		/// </summary>
		Bold = 1,

		/// <summary>
		/// Underline style
		/// </summary>
		Underline = 4,

		/// <summary>
		/// Strikeout style
		/// </summary>
		Strikeout = 8,

		/// <summary>
		/// Semibold style
		/// </summary>
		SemiBold = 64
	}
}
