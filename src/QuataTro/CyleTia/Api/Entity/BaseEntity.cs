/*
 * Declares a base entity whose SetModified ignores its argument and has an empty body.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace QuataTro.CyleTia.Api.Entity
{
	class BaseEntity
	{
		public void SetModified(bool x)
		{
		}
	}
}
