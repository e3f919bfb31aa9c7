/*
 * Exception that carries the server's maintenance details, for callers that must report a server
 * in maintenance mode.
 */
using CyleTia.Api.Entity;

using System;

namespace CyleTia.Client.Loader.Internal
{
	public class MaintenanceModeException : Exception
	{
		public MaintenanceModeException(MaintenanceInfo maintInfo)
			: base("Server is in maintenance mode")
		{
			MaintInfo = maintInfo;
		}

		public MaintenanceInfo MaintInfo { get; }
	}
}
