namespace CyleTia.Controls
{
	/// <summary>
	/// Interface for implementing clipboard "Paste" functionality. Such classes would initiate a paste
	/// operation whenever the user would use the keyboard shortcut for pasting. The user interface
	/// would have to handle this itself.
	/// </summary>
	public interface IClipboardPaste
	{
		/// <summary>
		/// Gets a value indicating whether we can take an object in the clipboard.
		/// </summary>
		/// <value><see langword="true"/> if we can take an object in the clipboard; otherwise, <see langword="false"/>.</value>
		bool CanPaste { get; }

		/// <summary>
		/// Takes an object from system clipboard and places it in the widget.
		/// </summary>
		void Paste();
	}
}
