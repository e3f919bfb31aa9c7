namespace CyleTia.Client.Loader.Forms
{
	// Information for doing OK or Cancel in a confirm dialog.
	public enum DialogButtons
	{
		/// <summary>
		/// Values start at 1, so a default value of 0 matches no member.
		/// </summary>
		OK = 1,
		CloseCancel = 2,
		OKCancel = 3,
		YesNo = 4
	}
}
