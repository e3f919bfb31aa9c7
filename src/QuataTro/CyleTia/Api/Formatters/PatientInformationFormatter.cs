/*
 * Declares an internal formatter class that has no members.
 */
namespace QuataTro.CyleTia.Api.Formatters
{
	class PatientInformationFormatter
	{
	}
}
