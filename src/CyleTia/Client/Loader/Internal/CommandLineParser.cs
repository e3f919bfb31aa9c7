/*
 * Turns the loader's command-line arguments into flags and a host value, and also rebuilds them as
 * one quoted string. The constructor works in two passes: the first pass builds the string and the
 * second matches switches. The first of /config, /configure, /defaults, /help, /?, /install or
 * /uninstall sets its flag and ends parsing at once, while /host and /server take the next
 * argument and parsing carries on.
 */
using System;
using System.Linq;
using System.Text;

namespace CyleTia.Client.Loader.Internal
{
    public class CommandLineParser
    {
        public string[] Args { get; }
        public string Concatenated { get; }

        public CommandLineParser(string[] args)
        {
            var cat = new StringBuilder();
            for (var i = 0; i < args.Length; i++)
            {
                // Only arguments that contain a space are wrapped in quotes, but embedded quotes
                // are doubled in every argument, so a b"c becomes "a b""c" followed by a space.
                if (args[i].Contains(" "))
                    cat.Append("\"" + (args[i].Replace("\"", "\"\"")) + "\" ");
                else
                    cat.Append((args[i].Replace("\"", "\"\"")) + " ");
            }
            // Switches are matched case-insensitively, and any argument that matches no case is
            // skipped.
            for (var i = 0; i < args.Length; i++)
            {
                var argLower = args[i].ToLowerInvariant();
                switch (argLower)
                {
                    case "/config":
                    case "/configure":
                    case "/defaults":
                        Defaults = true;
                        return;
                    case "/help":
                    case "/?":
                        ShowHelp = true;
                        return;
                    case "/host":
                    case "/server":
                        // Checks that a value that is not a switch follows before reading it; a
                        // trailing /host with nothing after it throws ArgumentException.
                        AssertValidArgs(args, i, 1);
                        Host = args[++i];
                        break;
                    case "/install":
                        Install = true;
                        return;
	                case "/uninstall":
		                Uninstall = true;
		                return;
	                case "/s":
                    case "/p":
                        // /s and /p throw wherever they appear, unless an earlier switch has
                        // already returned.
                        throw new ArgumentException("Command line switch " + args[i] + " is reserved");
                }
            }
            // This line is reached only when no switch returned early; after an early return
            // Concatenated stays null.
            Concatenated = cat.ToString().Trim();
        }

        /// <summary>
        /// Requires args[index] to start with a slash and the next argumentCount entries to exist
        /// and not start with one. For example, argumentCount 1 with {"/host","/x"} throws.
        /// </summary>
        private void AssertValidArgs(string[] args, int index, int argumentCount)
        {
            if (index >= args.Length)
                throw new ArgumentException("Argument index is out of range");
            var arg = args[index];
            if (!arg.StartsWith("/"))
                throw new ArgumentException("Failed to parse startup parameter. Command expected: " + arg);
            for (var i = 0; i < argumentCount; i++)
            {
                if (index + i + 1 >= args.Length)
                    throw new ArgumentException("Missing argument for startup parameter " + arg);
                if (args[index + i + 1].StartsWith("/"))
                    throw new ArgumentException("Missing argument for startup parameter " + arg);
            }
        }

        public string Host { get; }

        /// <summary>
        /// Used when the loader.exe is called with /install (for per-machine-installation)
        /// </summary>
        public bool Install { get; }

	    public bool Uninstall { get; }

        public bool Defaults { get; }

        public bool ShowHelp { get; }
    }
}
