using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

namespace CyleTia.Client.Loader.Internal
{
	public class ClientAppPathHelper
	{
		const string FOLDER_NAME = "CyleTia Client";
		readonly string _path;
		public string Path => _path;
		
		public ClientAppPathHelper()
		{
			// Per-user location under LocalApplicationData.
			_path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FOLDER_NAME);
		}

		public void DeleteClientFiles()
		{
			if (Directory.Exists(_path))
				Directory.Delete(_path, true);
		}

		// Removes files stored in directories that are no longer used, from when client files
		// were stored in a shared directory
		public void DeleteLegacyClientFiles()
		{
			// Fire and forget; errors in the background task are not observed, and folders that
			// cannot be deleted are skipped.
			Task.Run(() =>
			{
				// Path used before version 4.5.0
				var shareName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), FOLDER_NAME);
				if(Directory.Exists(shareName))
					foreach(var dir in Directory.GetDirectories(shareName))
						try { Directory.Delete(dir, true); } catch { }
				// Path for a short while during v4.5.x where locally computed hardware id were tested for seed changes to recompute the files.
				shareName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuataTro CyleTia");
				if(Directory.Exists(shareName))
					try { Directory.Delete(shareName, true); } catch { }
			});
		}

		/// <summary>
		/// Gives the everyone ACL read and write access to the client app path. Desption is because it is in a shared
		/// folder and we at install don't know which user is running the client - we only know it is running elevated. The local system account
		/// is also used as owner of the key-store directory to make it independent on which account is running.
		/// </summary>
		public void EnsurePathExistsAndAcl()
		{
			if (!Directory.Exists(_path)) Directory.CreateDirectory(_path);

			var accountSys = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
			// The World SID is translated to an account name because the rules below are read as
			// NTAccount and compared against it.
			var accountAll = (NTAccount)new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount));

			var dirSecurity = Directory.GetAccessControl(_path);
			var rules = dirSecurity.GetAccessRules(true, true, typeof(NTAccount));
			// But User is (effectively) user running client app
			var perms = FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | 
				FileSystemRights.ExecuteFile | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes |
				FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
			const InheritanceFlags inheritanceFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
			const PropagationFlags propagationFlags = PropagationFlags.None;
			bool wrongAcl = true;

			// Enumerate all FileSystemRights enum values and make a sum of all those valus to check for any offending ACLs with more permissions than needed
			var allRights = Enum.GetValues(typeof(FileSystemRights)).Cast<int>().Sum();

			// To ensure correct ACL, we remove any incorrect ACL and ensure the other is there
			foreach (FileSystemAccessRule rule in rules)
				if (rule.IdentityReference == accountAll)
				{
					// Remove any bad rule and set flag if no good ACL was found
					if ((rule.FileSystemRights & perms) != perms || (rule.InheritanceFlags & inheritanceFlags) != inheritanceFlags)
						dirSecurity.RemoveAccessRule(rule);
					else wrongAcl = false;
				}
				else if ((int)rule.FileSystemRights > allRights)
				{
					dirSecurity.RemoveAccessRule(rule);
				}

			// Add the correct ACL
			if (wrongAcl)
				try
				{
					var rule = new FileSystemAccessRule(accountAll, perms, inheritanceFlags, propagationFlags, AccessControlType.Allow);
					dirSecurity.AddAccessRule(rule);
					// Written only when a rule is added, so rules removed from other accounts are
					// not saved unless wrongAcl is true.
					Directory.SetAccessControl(_path, dirSecurity);
				}
				catch { }

			// If the folder has the wrong owner, try set the correct owner
			if (dirSecurity.GetOwner(typeof(SecurityIdentifier)) != accountSys)
				try
				{
					SetOwner(_path, accountSys);
				}
				catch { }
		}

		void SetOwner(string path, SecurityIdentifier sid)
		{
			try
			{
				using (var prc = new Process())
				{
					prc.StartInfo.FileName = "icacls";
					// The "*" prefix makes icacls take a SID rather than an account name.
					prc.StartInfo.Arguments = $"\"{path}\" /setowner \"*{sid.Value}\"";
					prc.StartInfo.UseShellExecute = false;
					prc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					prc.Start();
					// The icacls exit code is not checked; only a failure to start the process
					// raises an error.
					prc.WaitForExit();
				}
			}
			catch { throw new InvalidOperationException("Failed to set ACL on path"); }
		}
	}
}
