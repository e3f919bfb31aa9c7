namespace CyleTia.License
{
	/// <summary>
	/// Enumeration of available licenses used in selecting between Full and Preview modes.
	/// </summary>
	internal enum LicenseState
	{
		/// <summary>
		/// NotValidated
		/// </summary>
		NotValidated,

		/// <summary>
		/// NoLicense
		/// </summary>
		NoLicense,

		/// <summary>
		/// InvalidLicense
		/// </summary>
		InvalidLicense,

		/// <summary>
		/// ExpiredLicense
		/// </summary>
		ExpiredLicense,

		/// <summary>
		/// InvalidProductName
		/// </summary>
		InvalidAppName,

		/// <summary>
		/// InvalidProductVersion
		/// </summary>
		InvalidAppVersion,

		/// <summary>
		/// InvalidDeviceToken
		/// </summary>
		InvalidToken,

		/// <summary>
		/// PrivateKeyNotAccessible
		/// </summary>
		PrivateKeyNotAccessible,

		/// <summary>
		/// ValidLicense
		/// </summary>
		ValidLicense
	}
}
