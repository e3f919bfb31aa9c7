/*
 * Exposes a change callback property that only this assembly can assign.
 */
using System;

namespace QuataTro.CyleTia.Api.Entity
{
	class BaseNotifyEntity
	{
		public Action<Object, PropertyChangedExEventArgs> PropertyChanged
		{
			get;
			internal set;
		}
	}
}
