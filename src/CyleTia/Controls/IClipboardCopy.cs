namespace CyleTia.Controls
{
	/// <summary>
	/// Interface for implementing clipboard "Copy" functionality. Such classes would initiate a copy
	/// operation whenever the user would use the keyboard shortcut for copying. The user interface
	/// would have to handle this itself.
	/// </summary>
	public interface IClipboardCopy
	{
		/// <summary>
		/// Gets a value indicating whether we can make a copy to the clipboard.
		/// </summary>
		/// <value><see langword="true"/> if we can make a copy to the clipboard; otherwise, <see langword="false"/>.</value>
		bool CanCopy { get; }

		/// <summary>
		/// Copies the currently selected object to the clipboard.
		/// </summary>
		void Copy();
	}
}
