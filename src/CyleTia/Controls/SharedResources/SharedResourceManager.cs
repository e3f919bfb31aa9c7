/*
 * Loads bitmaps and icons embedded in the executing assembly, finding a resource by the ending
 * "SharedResources." plus the given name. When no resource matches, an attached debugger is broken
 * into and an exception is thrown.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace CyleTia.Controls.SharedResources
{
    internal static class SharedResourceManager
    {
        public static Bitmap GetImageResource(string name)
        {
            Stream srcStream = GetResourceStream($"SharedResources.{name}");

            if (srcStream is null)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new System.Exception($"Missing resource {name}");
            }

            // The stream is left open, because Image.FromStream needs it for the bitmap's
            // lifetime.
            return (Bitmap)Image.FromStream(srcStream);
        }

        public static Icon GetIconResource(string name)
        {
            Stream srcStream = GetResourceStream($"SharedResources.{name}");
            
            if (srcStream is null)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new System.Exception($"Missing resource {name}");
            }
            return new Icon(srcStream);
        }

        private static Stream GetResourceStream(string resourcePath)
        {
            var assembly = Assembly.GetExecutingAssembly();


            var resources = new List<string>(assembly.GetManifestResourceNames());
            // Manifest names use dots for folders, so "Icons/App.ico" is matched as
            // "SharedResources.Icons.App.ico", and the first name ending with it wins.
            resourcePath = resourcePath.Replace("/", ".");
            resourcePath = resources.FirstOrDefault(r => r.EndsWith(resourcePath));

            if (resourcePath is null)
                return null;
            return assembly.GetManifestResourceStream(resourcePath);
        }
    }
}
