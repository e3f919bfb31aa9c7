namespace CyleTia.Api
{
	/// <summary>
	/// Empty type that exists only so the name can be referred to.
	/// </summary>
	public class TemplateDefinitions
	{
	}
}
