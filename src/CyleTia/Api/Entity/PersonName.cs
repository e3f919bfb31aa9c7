namespace CyleTia.Api.Entity
{
	/// <summary>
	/// Empty entity type that exists only so the name can be referred to.
	/// </summary>
	public class PersonName
	{
	}
}
