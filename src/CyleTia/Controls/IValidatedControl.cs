namespace CyleTia.Controls
{
	/// <summary>
	/// Interface for controls which can be validated.
	/// </summary>
	public interface IValidatedControl
	{
		/// <summary>
		/// Gets or sets the specified validation info provider component which holds error
		/// info for our control.
		/// </summary>
		/// <value>
		/// The validation info provider particular to our control.
		/// </value>
		ValidationInfoProviderControl ValidationInfoProvider
		{
			// Both accessors are required, so a provider can be assigned after construction and
			// replaced later. Nothing here requires it to be non-null.
			get;
			set;
		}

		/// <summary>
		/// Gets the control's *required* validation error message.
		/// </summary>
		/// <value>
		/// Error message saying that this control's value is required for field
		/// to be valid.
		/// </value>
		string RequiredValidationMessage { get; }
	}
}
