namespace CyleTia.Controls
{
	using System.Drawing;

	/// <summary>
	/// Defines a structure which looks like a schema between various text colors. For example,
	/// there may be a default text color, a disabled color and a read-only color.
	/// </summary>
	public struct TextSchema
	{
		/// <summary>
		/// Brush for normal state.
		/// </summary>
		public SolidBrush Normal;

		/// <summary>
		/// Brush for disabled state.
		/// </summary>
		public SolidBrush Disabled;

		/// <summary>
		/// Brush for read only state.
		/// </summary>
		public SolidBrush ReadOnly;

		/// <summary>
		/// Font.
		/// </summary>
		public Font Font;
	}
}
