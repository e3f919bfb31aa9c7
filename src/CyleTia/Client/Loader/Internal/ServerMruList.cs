/*
 * Keeps recently used server hosts in memory, newest first, and mirrors them to the dynamic
 * settings string list. Load rebuilds the list from settings, skipping bad or blank entries, and
 * Save writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleTia.Client.Loader.Properties;

namespace CyleTia.Client.Loader.Internal
{
	class ServerMruList
	{
		List<ServerHostInfo> _mruList = new List<ServerHostInfo>();

		public void Add(ServerHostInfo scp)
		{
			// Host names compare case-insensitively, so re-adding "server1" moves that entry to
			// the front instead of duplicating it. The break avoids enumerating a list that has
			// just changed.
			foreach (var prev in _mruList)
				if (prev.HostName.Equals(scp.HostName, StringComparison.InvariantCultureIgnoreCase))
				{
					_mruList.Remove(prev);
					break;
				}
			_mruList.Insert(0, scp);
		}

		public ServerHostInfo[] GetList()
		{
			return _mruList.ToArray();
		}

		public void Load()
		{
			_mruList.Clear();
			foreach(var mru in Settings.Dynamic.MruList)
			{
				try
				{
					var scp = new ServerHostInfo(mru);
					if (!string.IsNullOrWhiteSpace(scp.HostName))
						_mruList.Add(scp);
				}
				catch { }
			}
		}

		public void Clear()
		{
			_mruList.Clear();
			Settings.Dynamic.MruList.Clear();
			Settings.Dynamic.Save();
		}

		public void Save()
		{
			try
			{
				Settings.Dynamic.MruList.Clear();
				foreach (var host in _mruList)
					Settings.Dynamic.MruList.Add(host.Serialize());
				Settings.Dynamic.Save();
			}
			catch { }
		}
	}
}
