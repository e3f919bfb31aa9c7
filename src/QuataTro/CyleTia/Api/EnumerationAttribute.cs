/*
 * Attaches an enum type to a property, and AllowMultiple lets several stack on one property.
 */
using System;

namespace QuataTro.CyleTia.Api
{
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
	public sealed class EnumerationAttribute : Attribute
	{
		public Type EnumType
		{
			get;
			private set;
		}
		public EnumerationAttribute(Type enumType)
		{
			EnumType = enumType;
		}
	}
}
