using CyleTia.Api.Entity;

namespace CyleTia.Api
{
	/// <summary>
	/// The presentation templates that formatters apply to entity values.
	/// </summary>
	public class TemplateDefinitions
	{
		public static readonly PersonNamePresentation Person_NamePresentation = new PersonNamePresentation();

		/// <summary>
		/// Presents a person name by its last name.
		/// </summary>
		public class PersonNamePresentation
		{
			public string Format(PersonName name)
			{
				return name?.LastName ?? "";
			}
		}
	}
}
