using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace LaunchPad
{
    // this represents valid arguments passed to the Launcher from the browser
    class RuntimeArguments
    {
        public bool DebugMode { get; set; }
        public String Version { get; set; }
        public String AppLaunchPayload { get; set; }

        // this is here just to pass through to child launcher processes, it's simpler to save it here and
        // pass one argument rather than doing something complex in the event of multiple versions
        public String FullArguments { get; set; }

        public const string Launch_Protocol = "fensania-launch://";

        /// <summary>
        /// GetCommandLineArgs returns the program path first, so the link is the second entry.
        /// </summary>
        public static RuntimeArguments createFromCommandLineArgs()
        {
            String[] args = Environment.GetCommandLineArgs();

            if (args.Length < 2)
                throw new ArgumentException("No arguments were provided.", "NoArgs");

            return RuntimeArguments.createFromString(args[1]); // first argument will be path of the launcher

        }

        public String DecodePayload()
        {
            if (this.Version == "1")
            {
                // Version "1" means the payload is Base64 text holding UTF-8 JSON. Any other
                // version gives null, not an error.
                byte[] decodedPayload = Convert.FromBase64String(this.AppLaunchPayload);
                return Encoding.UTF8.GetString(decodedPayload);
            }

            return null;
        }

        public static RuntimeArguments createFromString(String arg)
        {
            if (!arg.StartsWith(RuntimeArguments.Launch_Protocol))
                throw new ArgumentException("Provided argument does not use the fensania-launch:// protocol");

            RuntimeArguments result = new RuntimeArguments();

            result.FullArguments = arg;

            arg = arg.Substring(RuntimeArguments.Launch_Protocol.Length);

            if (arg.StartsWith("debug/"))
            {
                result.DebugMode = true;
                // Six is the length of "debug/".
                arg = arg.Substring(6);
            }

            String versionType = "";
            if (arg.StartsWith("v")) //version argument
            {
                arg = arg.Substring(1); //v argument
                // A "v" with no "/" after it makes IndexOf return -1, and Substring then throws
                // instead of giving an empty version.
                versionType = arg.Substring(0, arg.IndexOf("/"));
            }

            if (versionType.Length == 0)
                throw new ArgumentException("The arguments provided do not specify protocol version.");

            result.Version = versionType;
            arg = arg.Substring(versionType.Length + 1); //chop off version number and '/' to get start of the launch string

            // Everything up to the last "/" is kept, since the browser adds a trailing slash; with
            // no "/" left this throws.
            result.AppLaunchPayload = arg.Substring(0, arg.LastIndexOf("/"));

            return result;
        }
    }
}
