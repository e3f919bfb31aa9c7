namespace CyleTia.Controls
{
	using System;

	/// <summary>
	/// Interface for combo box items. The interface is used for better generalization of the ControlComboBox's SelectedValue property.
	/// </summary>
	public interface IComboBoxItem
	{
		/// <summary>
		/// Gets the value of this item.
		/// </summary>
		/// <value>
		/// Value of this item.
		/// </value>
		Object Value { get; }
	}
}
