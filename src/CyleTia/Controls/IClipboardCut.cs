namespace CyleTia.Controls
{
	/// <summary>
	/// Interface for implementing clipboard "Cut" functionality. Such classes would initiate a cut
	/// operation whenever the user would use the keyboard shortcut for cutting. The user interface
	/// would have to handle this itself.
	/// </summary>
	public interface IClipboardCut
	{
		/// <summary>
		/// Gets a value indicating whether we can take an object in the clipboard.
		/// </summary>
		/// <value><see langword="true"/> if we can take an object in the clipboard; otherwise, <see langword="false"/>.</value>
		bool CanCut { get; }

		/// <summary>
		/// Removes the currently selected item from the application and places it on the clipboard.
		/// </summary>
		void Cut();
	}
}
