/*
 * Numbered categories of application functions, with values fixed from zero to nine.
 */
namespace CyleTia.Controls
{
	public enum FunctionCategory
	{
		Study = 0,
		Search = 1,
		Live = 2,
		System = 3,
		Worklist = 4,
		SourceControl = 5,
		AdvancedVideoRouting = 6,
		LightControl = 7,
		PatientStudies = 8,
		Checklist = 9
	}
}
