namespace CyleTia.Api.Entity
{
	/// <summary>
	/// A person name in its caret-separated form, last name first ("Last^First^Middle").
	/// </summary>
	public class PersonName
	{
		private PersonName(string lastName)
		{
			LastName = lastName;
		}

		public string LastName { get; }

		public static explicit operator PersonName(string value)
		{
			if (value == null)
				return null;
			return new PersonName(value.Split('^')[0]);
		}
	}
}
