namespace CyleTia.Controls
{
	using System;
	using System.Windows.Forms;
	
	/// <summary>
	/// Interface for binding an entity member to a control.
	/// </summary>
	public interface IEntityBinding
	{
		/// <summary>
		/// Gets the name of the bound member.
		/// </summary>
		/// <value>name of the bound member.</value>
		string BoundMember { get; }

		/// <summary>
		/// Gets a value indicating whether this instance has a bound object and a bound property.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance is bound; otherwise, <see langword="false"/>.
		/// </value>
		bool IsBound { get; }

		/// <summary>
		/// Binds this instance to the given entity.
		/// </summary>
		/// <param name="entity">Entity to bind to.</param>
		void Bind(Object entity);
	}
}
