namespace CyleTia.Controls
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Interface for controls which can be bound (to a single property of any object).
	/// </summary>
	public interface IBoundControl
	{
		/// <summary>
		/// Gets or sets the name of the property which the control is bound to (if it is bound).
		/// </summary>
		/// <value>
		/// Name of bound member.
		/// </value>
		string BoundMember { get; set; }

		/// <summary>
		/// Bind the control's value to the given property of the given object. 
		/// </summary>
		/// <param name="entity">Object to bind to.</param>
		/// <param name="overwrite">If true, overwrite existing value. Otherwise, cancel binding if a value exists.</param>
		void Bind(Object entity, bool overwrite = false);

		/// <summary>
		/// Gets the binding manager.
		/// </summary>
		BindingManager BindingManager
		{
			// Only a getter is required, so callers cannot replace the manager, and implementers
			// decide when it is created.
			get;
		}
	}
}
