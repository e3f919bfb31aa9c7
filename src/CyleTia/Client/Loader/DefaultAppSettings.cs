using System.Collections.Generic;
using System.Globalization;
using CyleTia.Client.Loader.Internal;

namespace CyleTia.Client.Loader
{
	/// <summary>
	/// The loader's settings as the machine defaults and then the user's preferences set them;
	/// properties, so that the defaults dialog binds to them.
	/// </summary>
	public class DefaultAppSettings
	{
		public bool UseMruList { get; set; } = true;
		public bool QueryAD { get; set; } = true;
		public List<ServerHostInfo> Servers { get; } = new List<ServerHostInfo>();
		public bool AutoConnect { get; set; } = true;
		public string AutoConnectHost { get; set; }
		public CultureInfo Culture { get; set; }
		public int DefaultPort { get; set; } = 443;
	}
}
