namespace CyleTia.Controls
{
	using System.Drawing;

	/// <summary>
	/// Defines a structure which looks like a schema with many colors, namely one for each state the color scheme
	/// has. For example, there may be a regular color, a mouse-over color, a mouse-down color and a selected color.
	/// </summary>
	public struct ColorSchema2
	{
		/// <summary>
		/// Color for normal state.
		/// </summary>
		public Color Regular;
		
		/// <summary>
		/// Color for mouse-hovering state.
		/// </summary>
		public Color MouseOver;

		/// <summary>
		/// Color for mouse-clicked state.
		/// </summary>
		public Color MouseDown;

		/// <summary>
		/// Color for selected state.
		/// </summary>
		public Color Selected;
	}
}
