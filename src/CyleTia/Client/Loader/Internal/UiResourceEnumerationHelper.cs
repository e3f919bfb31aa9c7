/*
 * Lists the UI languages available by finding satellite resource assemblies in culture-named
 * subfolders beside the entry assembly, and always includes English.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace CyleTia.Client.Loader.Internal
{
	public static class UiResourceEnumerationHelper
	{
		static System.Text.RegularExpressions.Regex _rx = new System.Text.RegularExpressions.Regex("^[a-zA-Z]{2}(-[a-zA-Z]{2})?$");

		public static CultureInfo[] AvailableLanguages()
		{
			try
			{	var existing = EnumerateSatelliteAssemblies();
				bool en = false;
				foreach(var c in existing) 
					if(c.Name=="en") { en = true; break; }
				// English is put first when no "en" folder exists, and any failure while scanning
				// yields English alone.
				if(!en) existing.Insert(0,new CultureInfo("en"));
				return existing.ToArray();
			}
			catch
			{	return new CultureInfo[] {new CultureInfo("en")};
			}
		}

		static List<CultureInfo> EnumerateSatelliteAssemblies()
		{
			// Turns the CodeBase URI into a local path, a network share's included.
			string path = new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath;
			string dir = Path.GetDirectoryName(path);
			// For an entry file App.exe this gives App.resources.dll, which is looked for in
			// subfolders whose names match the pattern, such as "de" or "pt-BR".
			string filename = Path.ChangeExtension(Path.GetFileName(path), "resources.dll");

			var cultures = new List<CultureInfo>();
			foreach(var subdirectory in Directory.GetDirectories(dir))
			{	string name = Path.GetFileName(subdirectory);
				if(_rx.IsMatch(name) && File.Exists(Path.Combine(dir, name, filename)))
					cultures.Add(new CultureInfo(name));
			}
			return cultures;
		}
	}
}
