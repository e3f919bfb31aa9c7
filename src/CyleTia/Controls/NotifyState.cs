namespace CyleTia.Controls
{
	/// <summary>
	/// Specifies different notification states for notify controls (ControlNotifyBar and ControlNotifyTextBox).
	/// </summary>
	public enum NotifyState
	{
		/// <summary>
		/// No state.
		/// </summary>
		None = 0,

		/// <summary>
		/// Old information.
		/// </summary>
		OldInformation = 1,

		/// <summary>
		/// Information.
		/// </summary>
		Information = 2,

		/// <summary>
		/// Warning.
		/// </summary>
		Warning = 3,

		/// <summary>
		/// Error.
		/// </summary>
		Error = 4
	}
}
