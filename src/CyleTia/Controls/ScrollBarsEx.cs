namespace CyleTia.Controls
{
	using System.Windows.Forms;

	/// <summary>
	/// Specifies which scrollbar should be displayed in a control (such as ControlTextBox).
	/// </summary>
	public enum ScrollBarsEx
	{
		/// <summary>
		/// None of the scroll bars should be displayed.
		/// </summary>
		None = ScrollBars.None,
		/// <summary>
		/// Only Horizontal scroll bar should be displayed.
		/// </summary>
		Horizontal = ScrollBars.Horizontal,
		/// <summary>
		/// Only Vertical scroll bar should be displayed.
		/// </summary>
		Vertical = ScrollBars.Vertical,
		/// <summary>
		/// Both scroll bars should be displayed.
		/// </summary>
		Both = ScrollBars.Both,

		/// <summary>
		/// Enables automatic update of scroll bars based on scrollable region.
		/// </summary>
		Auto = 4
	}
}
