namespace CyleTia.Controls
{
	/// <summary>
	/// Interface for implementing "Select all" functionality. Such classes would initiate a select all
	/// operation whenever the user would use the keyboard shortcut for selecting all objects. The user
	/// interface would have to handle this itself.
	/// </summary>
	public interface IClipboardSelectAll
	{
		/// <summary>
		/// Gets a value indicating whether we can select all items in the widget.
		/// </summary>
		/// <value><see langword="true"/> if we can select all widget items; otherwise, <see langword="false"/>.</value>
		bool CanSelectAll { get; }

		/// <summary>
		/// Selects all items in the widget.
		/// </summary>
		void SelectAll();
	}
}
