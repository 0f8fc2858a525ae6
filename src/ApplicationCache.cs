/*
 * Finds, guards and manages the on-disk cache in which each application version gets its own
 * folder. The cache holds files that are created, opened, checked, launched and pruned. Paths are
 * built as a chain: the cache root from getMapClientPath, then the application name folder, then
 * the guid-version folder, then the file name. Each step passes through GetPathWithin, so a name
 * containing ".." or a rooted path throws UnauthorizedAccessException instead of leaving the
 * cache. ServerMAPClientPathOverride is shared public static state and is used only when the
 * registry gives no path. Maintenance keeps only the newest version folders by deleting the oldest
 * ones by creation time.
 */
namespace LaunchPad
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Win32;

    public class ApplicationCache
    {
        /// <summary>
        /// Per-application folder limit, used as the default by PerformAppVersionMaintenance and as
        /// the threshold by PerformVersionMaintenanceCheck.
        /// </summary>
        private const int Max_Version_Stored_Count = 5;
        private static string MAPClientPath = "Fensania\\MAPClients\\";
        public static string ServerMAPClientPathOverride = null;

        /// <summary>
        /// Example: guid "a1" and version "2.0" give "a1-2.0", and a blank guid gives "2.0". When
        /// both are blank the version string itself comes back. An empty one then resolves to the
        /// application folder itself, which the folder check accepts because allowBase is true.
        /// </summary>
        private static string GetApplicationFolderName(string version, string guid)
        {
            if (string.IsNullOrWhiteSpace(guid))
            {
                return version;
            }

            if (string.IsNullOrWhiteSpace(version))
            {
                return guid;
            }

            return string.Format("{0}-{1}", guid, version);
        }

        /// <summary>
        /// The registry value is used as it is, while both the override and the ApplicationData
        /// fallback get the relative subfolder appended. A set registry value therefore always
        /// beats the override.
        /// </summary>
        public static string getMapClientPath()
        {
            var Destination = "";
            var ClientPath = getRegistryClientPath();
            if ((ClientPath != null) && (ClientPath.Length > 0))
            {
                Destination = ClientPath;
            }
            else if ((ServerMAPClientPathOverride != null) && (ServerMAPClientPathOverride.Length > 0))
            {
                return Path.Combine(ServerMAPClientPathOverride, MAPClientPath);
            }
            else
            {
                Destination = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), MAPClientPath);
            }

            return Destination;
        }

        public static string getRegistryClientPath()
        {
            // Reads from the current user's hive. The key is disposed by the using block, and null
            // comes back when the key or the value is missing.
            using (var subKey = Registry.CurrentUser.OpenSubKey("Software\\Fensania\\MAPS\\Service\\3.0"))
            {
                if (subKey != null)
                {
                    var Dir = subKey.GetValue("WinAppDirectory");
                    if (Dir != null)
                    {
                        return Dir.ToString().Trim();
                    }
                }
            }

            return null;
        }

        public static string getMapClientResourcePath(
            string ApplicationName, string Version, string filename, string applicationGuid)
        {
            var folder = getMapClientResourceFolder(ApplicationName, Version, applicationGuid);
            // allowBase is false here, so a file name that resolves to the version folder itself,
            // such as "" or ".", is rejected.
            return GetPathWithin(folder, Path.Combine(folder, filename), false);
        }

        public static string getMapClientResourceFolder(
            string ApplicationName, string Version, string applicationGuid)
        {
            var parent = GetAppParentPath(ApplicationName);
            return GetPathWithin(
                parent, Path.Combine(parent, GetApplicationFolderName(Version, applicationGuid)), true);
        }

        /// <summary>
        /// Both sides are made absolute, lose their trailing separators and are compared without
        /// regard to case. The child must start with the root plus a separator, so "C:\Cache2" is
        /// not taken as inside "C:\Cache". Example: base "C:\Cache" with path "C:\Cache\..\x" gives
        /// "C:\x", which throws. The path passed in comes back unchanged, not normalized.
        /// </summary>
        private static string GetPathWithin(string baseFolder, string path, bool allowBase)
        {
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // An empty base folder is measured against the current directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(separators);
            var full = Path.GetFullPath(path).TrimEnd(separators);
            if ((allowBase && string.Equals(full, root, StringComparison.OrdinalIgnoreCase))
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }

            throw new UnauthorizedAccessException(
                string.Format("The path '{0}' is outside of '{1}'.", path, baseFolder));
        }

        public static void EnsureDirectoryForAppVersion(string ApplicationName, string Version, string applicationGuid)
        {
            var path = getMapClientResourceFolder(ApplicationName, Version, applicationGuid);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static FileStream OpenWritableFileStream(
            string ApplicationName, string Version, string filename, string applicationGuid)
        {
            var path = getMapClientResourcePath(ApplicationName, Version, filename, applicationGuid);
            // Creates any missing folders, including subfolders named within the file name.
            // FileMode.Create then empties an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public static FileStream OpenReadableFileStream(
            string ApplicationName, string Version, string filename, string applicationGuid)
        {
            var path = getMapClientResourcePath(ApplicationName, Version, filename, applicationGuid);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // FileMode.Open throws FileNotFoundException when the file is absent.
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        public static bool CheckAppFileResource(
            string ApplicationName, string Version, string filename, string applicationGuid)
        {
            var path = getMapClientResourcePath(ApplicationName, Version, filename, applicationGuid);
            return File.Exists(path);
        }

        public static void LaunchApplication(
            string ApplicationName, string Version, string ExecutableName, string Arguments, string applicationGuid)
        {
            var path = getMapClientResourcePath(ApplicationName, Version, ExecutableName, applicationGuid);
            var startInfo = new ProcessStartInfo
                                {
                                FileName = path,
                                Arguments = Arguments,
                                WorkingDirectory = Path.GetDirectoryName(path)
                             };
            Process.Start(startInfo);
        }

        private static string GetAppParentPath(string ApplicationName)
        {
            var root = getMapClientPath();
            return GetPathWithin(root, Path.Combine(root, ApplicationName), false);
        }

        public static int GetLocalVersionsCount(string ApplicationName)
        {
            var result = 0;
            // Every subfolder counts as a version, whatever its name.
            var parent = new DirectoryInfo(GetAppParentPath(ApplicationName));
            if (parent.Exists)
            {
                result = parent.GetDirectories().Length;
            }

            return result;
        }

        public static void PerformAppVersionMaintenance(string ApplicationName, int MaxCount = Max_Version_Stored_Count)
        {
            var parent_path = GetAppParentPath(ApplicationName);
            var parent = new DirectoryInfo(parent_path);
            if (!parent.Exists)
            {
                return; /* No versions of this application exist */
            }

            /* Get the list of versions, ordered by oldest date first */
            var version_dirs = (from d in parent.GetDirectories() orderby d.CreationTime select d).ToArray();
            if (version_dirs.Length <= MaxCount)
            {
                return; /* Good to go */
            }

            /* We need to delete the oldest versions */
            var run_errors = string.Empty;
            // Example: eight folders with MaxCount 5 give a count of 3, so the three oldest are
            // tried. A failed delete still lowers the count, so no more than three are tried and
            // the folder count can stay over the limit.
            var removal_count = version_dirs.Length - MaxCount;
            Application.UseWaitCursor = true;
            foreach (var d in version_dirs)
            {
                try
                {
                    d.Delete(true);
                    removal_count--;
                }
                catch (Exception e)
                {
                    removal_count--;
                    // Each failure adds a line of the form "  --  <folder> - message", and all of
                    // them are shown together in one warning afterwards.
                    run_errors += string.Format("  --  <{2}> - {0}{1}", e.Message, Environment.NewLine, d.Name);
                }

                if (removal_count == 0)
                {
                    break;
                }
            }

            Application.UseWaitCursor = false;
            if (run_errors.Length > 0)
            {
                run_errors = string.Format(
                    "Error(s) encountered while cleaning up older versions of {0}:{1}", ApplicationName, Environment.NewLine)
                             + run_errors;
                MessageBox.Show(
                    run_errors, "Versions cleanup warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Example: seven stored versions make the prompt offer to remove the oldest 2. Answering
        /// No leaves everything as it is, and otherwise maintenance runs with the default limit.
        /// </summary>
        public static void PerformVersionMaintenanceCheck(string ApplicationName, bool AskUser = false)
        {
            var count = GetLocalVersionsCount(ApplicationName);
            if (count <= Max_Version_Stored_Count)
            {
                return; /* Good to go */
            }

            if (AskUser)
            {
                var prompt = string.Format(
                    "There are currently {0} versions of {1} locally stored on your computer.{2}It's perfectly safe to delete the older versions which you may no longer{2}be using.  Would you like to have the oldest {3} versions removed?",
                    count,
                    ApplicationName,
                    Environment.NewLine,
                    count - Max_Version_Stored_Count);
                if (MessageBox.Show(
                        prompt, "Versions clean-up confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    == DialogResult.No)
                {
                    return;
                }
            }

            PerformAppVersionMaintenance(ApplicationName);
        }
    }
}
