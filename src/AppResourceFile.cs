/*
 * Holds one resource file entry from the JSON listing of an application version, whose name and
 * checksum are used to find the cached file and verify it.
 */
namespace LaunchPad
{
    using Newtonsoft.Json;
    public class AppResourceFile
    {
        [JsonProperty("Name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("Type")]
        public string Type
        {
            get;
            set;
        }

        [JsonProperty("Date")]
        public string Date
        {
            get;
            set;
        }

        /// <summary>
        /// Compared against the first four bytes of the hash computed over the cached file.
        /// </summary>
        [JsonProperty("CRC32")]
        public uint CRC32
        {
            get;
            set;
        }
    }
}
