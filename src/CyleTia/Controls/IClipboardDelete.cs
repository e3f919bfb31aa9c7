namespace CyleTia.Controls
{
	/// <summary>
	/// Interface for implementing clipboard "Delete" functionality. Such classes would initiate a delete
	/// operation whenever the user would use the keyboard shortcut for deleting. The user interface
	/// would have to handle this itself.
	/// </summary>
	public interface IClipboardDelete
	{
		/// <summary>
		/// Gets a value indicating whether we can delete the currently selected element.
		/// </summary>
		/// <value><see langword="true"/> if we can delete the currently selected element; otherwise, <see langword="false"/>.</value>
		bool CanDelete { get; }

		/// <summary>
		/// Deletes the currently selected object.
		/// </summary>
		void Delete();
	}
}
