/*
 * Describes one application version with its listed resource files and works with ApplicationCache
 * to use its cached folder. Exists checks that each listed file is present. Validate also
 * checksums each file, and Launch starts the executable with arguments built by AppLaunchInfo. Two
 * small wrappers hold a JSON list of application names and a server property map.
 */
namespace LaunchPad
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;
    public class MAPSApplication
    {
        [JsonProperty("ApplicationGuid")]
        public string ApplicationGuid
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        [JsonProperty("Version")]
        public string Version
        {
            get;
            set;
        }

        [JsonProperty("Active")]
        public bool Active
        {
            get;
            set;
        }

        /// <summary>
        /// Read from the JSON key "Execute" and used as the file name inside the version folder.
        /// </summary>
        [JsonProperty("Execute")]
        public string Executable
        {
            get;
            set;
        }

        [JsonProperty("Description")]
        public string Description
        {
            get;
            set;
        }

        public List<AppResourceFile> Files
        {
            get;
            set;
        }

        /// <summary>
        /// A version with no listed files counts as missing, so Validate also returns false for it.
        /// </summary>
        public bool Exists()
        {
            if ((this.Files == null) || (this.Files.Count == 0))
            {
                return false;
            }

            foreach (var f in this.Files)
            {
                if (!ApplicationCache.CheckAppFileResource(this.Name, this.Version, f.Name, this.ApplicationGuid))
                {
                    return false;
                }
            }

            return true;
        }

        public bool Validate()
        {
            if (!this.Exists())
            {
                return false;
            }

            foreach (var f in this.Files)
            {
                // Exists has already confirmed that the file is present, so opening it read-only
                // should not meet a missing file.
                var stream = ApplicationCache.OpenReadableFileStream(
                    this.Name, this.Version, f.Name, this.ApplicationGuid);
                var crc = new CRC32();
                // The first four bytes of the hash are read as an unsigned integer in the
                // machine's byte order. The first mismatch returns false without checking the
                // remaining files.
                var crcValue = BitConverter.ToUInt32(crc.ComputeHash(stream), 0);
                stream.Close();

                if (crcValue != f.CRC32)
                {
                    return false;
                }
            }

            return true;
        }

        public void Launch(AppLaunchInfo info)
        {
            ApplicationCache.LaunchApplication(
                this.Name, this.Version, this.Executable, info.getProcessArguments(), this.ApplicationGuid);
        }

        /// <summary>
        /// Returns a stream to the executable's path in this version's folder, creating folders as
        /// needed and emptying any existing file.
        /// </summary>
        public FileStream OpenOutputFileStream()
        {
            return ApplicationCache.OpenWritableFileStream(
                this.Name, this.Version, this.Executable, this.ApplicationGuid);
        }
    }

    public class MWApplicationsList
    {
        [JsonProperty("Applications")]
        public List<string> Applications
        {
            get;
            set;
        }
    }

    public class MWServerPropertiesResponse
    {
        [JsonProperty("Properties")]
        public Dictionary<string, string> Properties
        {
            get;
            set;
        }
    }
}
