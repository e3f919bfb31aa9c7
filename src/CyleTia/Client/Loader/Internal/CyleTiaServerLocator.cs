/*
 * Finds servers by searching Active Directory for objects whose keywords attribute holds a fixed
 * marker, and turns each match into a ServerHostInfo. FindAsync runs three searches at once: the
 * default search root, and a global catalog search of each trust target of the current forest and
 * of the current domain. Each search reports its results through the progress callback as it
 * finishes. ServerHostInfo reads the host, port and description from text or from a directory
 * entry, and stores the default or legacy port as null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CyleTia.Client.Loader.Internal
{
	public static class CyleTiaServerLocator
	{
		/// <summary>
		/// Value matched against the keywords attribute of the directory objects.
		/// </summary>
		const string KEYWORD = @"se.quatatro.cyletia-server-v1";

		/// <summary>
		/// Completes once all three searches have finished. result.Report may be called many times,
		/// from several threads, and with empty arrays; errors in any search are swallowed.
		/// </summary>
		public static async Task FindAsync(IProgress<ServerHostInfo[]> result)
		{
			var domainController = Task.Run(() =>
			{
				try
				{
					var discovered = FindConnectionPoints("local domain", null, KEYWORD);
					result.Report(discovered);
				}
				catch
				{
					// Not machine or domain-joined.
				}
			});

			var adForest = Task.Run(() =>
			{
				try
				{
					// If listing the domains or any one domain search throws, Parallel.ForEach
					// stops and the exception is swallowed here, so other domains in this group
					// may not be searched.
					Parallel.ForEach(GetForestDomains(), domain =>
						{
							var discovered = FindConnectionPoints(domain, new DirectoryEntry("GC://" + domain), KEYWORD);
							result.Report(discovered);
						});
				}
				catch
				{
					// DirectoryEntry isn't available
				}
			});
			var adTrusted = Task.Run(() =>
			{
				try
				{
					Parallel.ForEach(GetTrustedDomains(), domain =>
					{
						var discovered = FindConnectionPoints(domain, new DirectoryEntry("GC://" + domain), KEYWORD);
						result.Report(discovered);
					});
				}
				catch
				{
					// DirectoryEntry isn't available
				}
			});

			await Task.WhenAll(domainController, adForest, adTrusted);
		}

		/// <summary>
		/// With a null root the searcher uses its default search root. Only three attributes are
		/// loaded, and an entry that fails to convert is skipped so that one bad object does not
		/// drop the rest.
		/// </summary>
		static ServerHostInfo[] FindConnectionPoints(string domainName, DirectoryEntry root, string keyword)
		{
			var servers = new List<ServerHostInfo>();

			// ActiveDirectory: 
			var searchFilter = @"(keywords="+keyword+ ")";
			var properties = new List<string>();
			properties.Add("objectClass");
			properties.Add("serviceDNSName");
			properties.Add("serviceBindingInformation");
			using var searcher = new DirectorySearcher(searchFilter)
			{
				SearchRoot = root
			};
			searcher.PropertiesToLoad.AddRange(properties.ToArray());
			// A 30-second client-side limit on the whole search.
			searcher.ClientTimeout = TimeSpan.FromSeconds(30);
			using var result = searcher.FindAll();
			if (result != null)
			{
				foreach (SearchResult connectionPoint in result)
				{
					try
					{
						using var entry = connectionPoint.GetDirectoryEntry();
						servers.Add(new ServerHostInfo(entry));
					}
					catch
					{
						// Failed to resolve one service point
					}
				}
			}
			return servers.ToArray();
		}

		/// <summary>
		/// Returns the target names of the current forest's trust relationships; this throws when
		/// no forest can be reached, and the caller swallows it.
		/// </summary>
		static string[] GetForestDomains()
		{
			var list = new List<string>(4);
			var forest = Forest.GetCurrentForest();
			foreach (TrustRelationshipInformation domainTrust in forest.GetAllTrustRelationships())
				list.Add(domainTrust.TargetName);
			return list.ToArray();
		}

		static string[] GetTrustedDomains()
		{
			var list = new List<string>(4);
			var domain = Domain.GetCurrentDomain();
			foreach (TrustRelationshipInformation domainTrust in domain.GetAllTrustRelationships())
				list.Add(domainTrust.TargetName);
			return list.ToArray();
		}

		static Regex _rxBindingV2 = new Regex(@"[|]?port=(?<port>\d+)([|]dns=(?<dns>[^|$]+))?");
	}

	/// <summary>
	/// Port is null when it equals the default or legacy port, and Equals and GetHashCode treat a
	/// null Port as DefaultPort.
	/// </summary>
	public class ServerHostInfo
	{
		public string HostName;
		public int? Port;
		public string Description;

		public ServerHostInfo() { }

		public string HostAndPort
		{
			get
			{
				if (Port == null)
					return HostName;
				return string.Format("{0}:{1}", HostName, Port);
			}
			set
			{
				var parse = _rxParse.Match(value);
				if (!parse.Success)
					throw new ArgumentException(nameof(HostAndPort));
				else
				{
					HostName = parse.Groups["host"].Value;
					if (parse.Groups["port"].Success)
					{
						var portNum = int.Parse(parse.Groups["port"].Value);
						if (portNum == DefaultPort || portNum == LegacyLoaderPort)
							Port = null;
						else
							Port = portNum;
					}
					else
						Port = null;
				}
			}
		}

		/// <summary>
		/// Reads the text that Serialize writes. Null or non-matching text leaves every field null,
		/// which TryParse treats as failure, and a port too large for int makes int.Parse throw.
		/// </summary>
		public ServerHostInfo(string deserialize)
		{
			if (deserialize == null)
				return;
			var parse = _rxParse.Match(deserialize);
			if (parse.Success)
			{
				HostName = parse.Groups["host"].Value;
				if (parse.Groups["port"].Success)
				{
					var portNum = int.Parse(parse.Groups["port"].Value);
					if (portNum != DefaultPort && portNum != LegacyLoaderPort)
						Port = portNum;
					else
						Port = null;
				}
				Description = parse.Groups["description"]?.Value;
				if (string.IsNullOrWhiteSpace(Description))
					Description = null;
			}
		}

		/// <summary>
		/// If host does not match the pattern, the raw string becomes HostName, and a non-empty
		/// description replaces any description parsed from host.
		/// </summary>
		public ServerHostInfo(string host, string description)
			: this(host)
		{
			if (HostName == null)
				HostName = host ?? throw new ArgumentNullException(nameof(host));
			if (!String.IsNullOrEmpty(description))
				Description = description;
		}

		/// <summary>
		/// Reads a binding string such as port=8443|dns=name|loader-port=443. loader-port takes
		/// priority and becomes null when it equals DefaultPort, while a plain port becomes null
		/// only when it equals 6400. A dns part replaces serviceDNSName, and a missing binding
		/// value makes Match throw, so the locator skips that entry.
		/// </summary>
		public ServerHostInfo(DirectoryEntry scp)
		{
			Description = scp.Properties["description"]?.Value?.ToString();
			HostName = scp.Properties["serviceDNSName"]?.Value?.ToString();
			var serviceBindingInformation = scp.Properties["serviceBindingInformation"]?.Value?.ToString();
			var parsed = _rxBindingV3.Match(serviceBindingInformation);
			if (parsed.Success)
			{
				if (parsed.Groups["loaderPort"].Success)
				{
					var port = int.Parse(parsed.Groups["loaderPort"].Value);
					Port = port == DefaultPort ? (int?)null : port; // Only report non-default ports
				}
				else if (parsed.Groups["port"].Success)
				{
					var port = int.Parse(parsed.Groups["port"].Value);
					Port = port == LegacyLoaderPort ? (int?)null : port; // Only report non-default ports
				}
				if (parsed.Groups["dns"].Success)
					HostName = parsed.Groups["dns"].Value;
			}
		}

		private const int LegacyLoaderPort = 6400;
		/// <summary>
		/// Static and writable; its value at parse time decides which ports are stored as null, and
		/// Equals and GetHashCode use it.
		/// </summary>
		public static int DefaultPort = 443;

		static Regex _rxParse = new Regex(@"^(https://)?(?<host>[^|:]+)(:(?<port>\d+))?(\|(?<description>[^$]*))?$", RegexOptions.IgnoreCase);
		static Regex _rxBindingV3 = new Regex(@"[|]?port=(?<port>\d+)([|]dns=(?<dns>[^|]+))?([|]loader-port=(?<loaderPort>\d+))?");

		public static bool TryParse(string text, out ServerHostInfo serverHostInfo)
		{
			try
			{
				var newInfo = new ServerHostInfo(text);
				if (newInfo.HostName != null)
				{
					serverHostInfo = newInfo;
					return true;
				}
			}
			catch
			{

			}
			serverHostInfo = null;
			return false;
		}

		public override bool Equals(object obj)
		{
			var server = obj as ServerHostInfo;
			if (server == null)
				return false;
			if (ReferenceEquals(server, this))
				return true;
			// Host names compare case-insensitively and a null Port counts as DefaultPort, so srv
			// and srv:443 are equal.
			if(HostName != null && HostName.Equals(server.HostName, StringComparison.InvariantCultureIgnoreCase))
			{
				if ((Port ?? DefaultPort) == (server.Port ?? DefaultPort))
					return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return (HostName == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(HostName)) ^ (Port ?? DefaultPort).GetHashCode();
		}

		/// <summary>
		/// Writes host[:port]|description, which the string constructor reads back; the bar is
		/// written even when there is no description.
		/// </summary>
		public string Serialize()
		{
			if (Port == null)
				return HostName + "|" + Description;
			return string.Format("{0}:{1}|{2}", HostName, Port, Description);
		}

		public override string ToString()
		{
			return Description ?? HostName ?? base.ToString();
		}
	}
}
