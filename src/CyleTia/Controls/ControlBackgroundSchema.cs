namespace CyleTia.Controls
{
	using System.Drawing;

	/// <summary>
	/// Defines a structure which looks like a schema between various background brushes. For example, there may be
	/// a default background brush, a disabled brush and a read-only brush.
	/// </summary>
	public struct ControlBackgroundSchema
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
		/// Brush for read-only state.
		/// </summary>
		public SolidBrush ReadOnly;

		/// <summary>
		/// Brush for 'item hover' state.
		/// </summary>
		public SolidBrush ItemHover;
	}
}
