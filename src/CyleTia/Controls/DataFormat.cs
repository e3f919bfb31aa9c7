namespace CyleTia.Controls
{
	/// <summary>
	/// Specifies the datatypes which controls use for visualizing the data. Examples are ControlTextBox, ControlLabel and ControlComboBox.
	/// </summary>
	public enum DataFormat
	{
		/// <summary>
		/// Select the default display format. The controls determine what format will be used, and for example Integer and Decimal will be displayed in different styles.
		/// </summary>
		Default = 0,
		/// <summary>
		/// Format the control with String.Format("{0}").
		/// </summary>
		String = 1,
		/// <summary>
		/// Format the control with String.Format("{0:d}").
		/// </summary>
		Integer = 2,
		/// <summary>
		/// Format the control with String.Format("{0:f}").
		/// </summary>
		Decimal = 3,
		/// <summary>
		/// Format the control with String.Format("{0:d}").
		/// </summary>
		Date = 4,
		/// <summary>
		/// Format the control with String.Format("{0:d} {0:t}").
		/// </summary>
		DateTimeOfDay = 5,
		/// <summary>
		/// Format the control with String.Format("{0:p2}").
		/// </summary>
		Percentage = 6,
		/// <summary>
		/// Format with Converter.YesNo(bool).
		/// </summary>
		YesNo = 7,
		/// <summary>
		/// Format with String.Format("{0:HH:mm}").
		/// </summary>
		TimeOfDay = 8,
		/// <summary>
		/// Format with String.Format("{0:HH:mm:ss}").
		/// </summary>
		TimeOfDayWithSeconds = 9,
		/// <summary>
		/// Format as a time span.
		/// </summary>
		TimeSpan = 10,
		/// <summary>
		/// Format using a filesize format.
		/// </summary>
		ByteSize = 11,
		/// <summary>
		/// Format by displaying last name out of person name separated by caret (^).
		/// </summary>
		PersonName = 12
	}
}
