/*
 * Turns the connection details of one launch request, read from JSON, into a single command-line
 * string for the started application. getProcessArguments goes through a fixed set of fields in a
 * fixed order and adds a flag and its value for each field that is set. QuoteArgument then wraps
 * any value that would otherwise split into several arguments.
 */
namespace LaunchPad
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json;
    public class AppLaunchInfo
    {
        [JsonProperty("ServerName")]
        public string ServerName
        {
            get;
            set;
        }

        [JsonProperty("ApplicationName")]
        public string ApplicationName
        {
            get;
            set;
        }

        [JsonProperty("IpAddress")]
        public string IpAddress
        {
            get;
            set;
        }

        [JsonProperty("Port")]
        public int Port
        {
            get;
            set;
        }

        [JsonProperty("Username")]
        public string Username
        {
            get;
            set;
        }

        [JsonProperty("SecurityToken")]
        public string SecurityToken
        {
            get;
            set;
        }

        [JsonProperty("HTTPLocation")]
        public string HTTPLocation
        {
            get;
            set;
        }

        [JsonProperty("URL")]
        public string URL
        {
            get;
            set;
        }

        [JsonProperty("ShowAllVersions")]
        public bool ShowAllVersions
        {
            get;
            set;
        }

        /// <summary>
        /// The flags always appear in this order: server name, IP address, port, user name, URL,
        /// then security token. Flag names are plain words and never need quoting, so only the
        /// values go through QuoteArgument. Example: ServerName "Main Hall", Port 8080 and nothing
        /// else set gives -ServerName "Main Hall" -IpPort 8080.
        /// </summary>
        public string getProcessArguments()
        {
            var data = new List<string>();
            // A null or empty string leaves out both the flag and its value, so the launched
            // program never gets a flag with no value after it.
            if ((this.ServerName != null) && (this.ServerName.Length > 0))
            {
                data.Add("-ServerName");
                data.Add(this.ServerName);
            }

            if ((this.IpAddress != null) && (this.IpAddress.Length > 0))
            {
                data.Add("-IpAddr");
                data.Add(this.IpAddress);
            }

            // Zero stands for no port, so port 0 can never be passed on the command line.
            if (this.Port != 0)
            {
                data.Add("-IpPort");
                data.Add(this.Port.ToString());
            }

            if ((this.Username != null) && (this.Username.Length > 0))
            {
                data.Add("-UserName");
                data.Add(this.Username);
            }
            if ((this.URL != null) && (this.URL.Length > 0))
            {
                data.Add("-Url");
                data.Add(this.URL);
            }
            if ((this.SecurityToken != null) && (this.SecurityToken.Length > 0))
            {
                data.Add("-SecurityToken");
                data.Add(this.SecurityToken);
            }

            // When no field is set, the result is an empty string and the process starts with no
            // arguments.
            return string.Join(" ", data.Select(QuoteArgument));
        }

        // A value with a space, tab or quote is quoted so it stays one argument; backslashes before
        // a quote or the closing quote are doubled and inner quotes escaped, as Windows reads them.
        private static string QuoteArgument(string value)
        {
            if (value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return value;
            }

            return "\"" + Regex.Replace(Regex.Replace(value, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
        }
    }
}
