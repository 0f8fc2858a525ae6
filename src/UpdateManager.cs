using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Reflection;

namespace LaunchPad
{
    /// <summary>
    /// Single shared instance that compares this executable's file version with the server's
    /// advertised version and starts the updater.
    /// </summary>
    public class UpdateManager
    {
        /// <summary>
        /// Location of the update executable relative to the server root
        /// </summary>
        public const String Update_Url = "/fensania_application_launcher/setup.exe";

        /// <summary>
        /// The name of the file to write the update script to
        /// </summary>
        public const String Update_Script_Name = "update.bat";

        /// <summary>
        /// Script content used to launch the updater, and then the program
        /// </summary>
        public const string Update_Script_Content = "@echo off & START /WAIT \"\" %1 & START \"\" %2 %3 & del %1 & del update.bat";
        
        /// <summary>
        /// The latest version advertised by the server
        /// </summary>
        protected Version latestAvailableVersion;

        /// <summary>
        /// The current version of the loaded executable
        /// </summary>
        protected Version currentVersion;

        /// <summary>
        /// Keeps track of the path to the directory used for temporary files
        /// </summary>
        public static String tempDirPath = null;
        
        /// <summary>
        /// Stores an instance of the UpdateManager singleton
        /// </summary>
        private static UpdateManager _singleton;

        /// <summary>
        /// Holds the process-wide callback while downloadUpdateExecutable replaces it, so it can be
        /// restored afterwards.
        /// </summary>
        private static RemoteCertificateValidationCallback certificateValidationCallback;

        private UpdateManager()
        {
            currentVersion = GetCurrentVersion();
        }

        /// <summary>
        /// Determines if there is an update available for eLauncher
        /// </summary>
        /// <returns>True if an update exists on the server, otherwise false</returns>
        public Boolean IsUpdateAvailable()
        {
            return (GetLatestAvailableVersion().CompareTo(GetCurrentVersion())) > 0;
        }

        /// <summary>
        /// Determines the current version of the application
        /// </summary>
        /// <returns>A Version object describing the version</returns>
        public Version GetCurrentVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // The Version constructor throws if FileVersion is null or not a dotted numeric
            // string.
            return new Version(fileInfo.FileVersion);
        }

        /// <summary>
        /// Returns the latest version of eLauncher as advertised by the MAPS server
        /// </summary>
        public Version GetLatestAvailableVersion()
        {
            if (this.latestAvailableVersion == null)
            {
                return this.currentVersion;
            }
            return this.latestAvailableVersion;
        }

        /// <summary>
        /// Accepts a version string containing the latest available version of eLauncher, or blank
        /// if it's unknown
        /// </summary>
        /// <param name="version"></param>
        public void setLatestAvailableVersion(String version)
        {
            // Null keeps the previous value, and blank or whitespace clears it. A malformed string
            // makes the Version constructor throw.
            if (version != null)
            {
                version = version.Trim();
                if (version.Length == 0)
                {
                    this.latestAvailableVersion = null;
                }
                else
                {
                    this.latestAvailableVersion = new Version(version);
                }
            }
        }

        /// <summary>
        /// Returns the fully qualified URL to the download location for the update executable
        /// </summary>
        public string getDownloadUrl(AppLaunchInfo info)
        {
            // HTTPLocation is joined as is, so a trailing slash on it produces a doubled slash
            // before the update path.
            return info.HTTPLocation + Update_Url;
        }

        /// <summary>
        /// Accepts an info object launch information, and attempts to download the executable installer for eLauncher
        /// We expect this step to fail in cases where a self-signed certificate is found.
        /// </summary>
        /// <returns>The path to the executable, or null if the user chose not to update</returns>
        public String downloadUpdateExecutable(AppLaunchInfo info)
        {
            WebClient client = new WebClient();
            // Always the same file name in the same folder, so each download overwrites the last.
            string saveLocation = Path.Combine(GetTemporaryDirectory(), "setup.exe");

            SecurityManager sm = SecurityManager.singleton();
            SecureServer rejectedServer = null;
            // The earlier global callback is saved and put back in finally, so this one only
            // covers this download.
            certificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                rejectedServer = new SecureServer(info.HTTPLocation, cert);
                return sm.IsValid(rejectedServer);
            };

            try
            {
                client.DownloadFile(getDownloadUrl(info), saveLocation);
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.TrustFailure)
                {
                    DialogResult result = MessageBox.Show("A secure connection could not be established with your MAPS server.  Proceeding to download the update is insecure and potentially dangerous.  Do you want to continue?", "Update Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (result == DialogResult.Yes)
                    {
                        if (rejectedServer != null)
                        {
                            // Trust is granted without remembering it, and the download is tried
                            // once more. A second failure propagates to the caller.
                            sm.TrustServer(rejectedServer, false);
                        }
                        client.DownloadFile(getDownloadUrl(info), saveLocation);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    throw e;
                }
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = certificateValidationCallback;
                client.Dispose();
            }

            return saveLocation;
        }

        /// <summary>
        /// Executes the update executable and once complete, executes the updated launchpad
        /// </summary>
        public void runUpdater(String updateExe, String launchExe, String launchArguments)
        {
            String execDir = GetTemporaryDirectory();

            String updateScriptPath = Path.Combine(execDir, Update_Script_Name);

            File.WriteAllText(updateScriptPath, Update_Script_Content);

            ProcessStartInfo info = new ProcessStartInfo();
            
            // Quotes inside the arguments are removed and the whole string is wrapped in one pair,
            // so the script receives it as %3. For example, a "b c" becomes "a b c".
            String fullArgs = "\"" + (launchArguments ?? "").Replace("\"", "") + "\"";

            launchExe = "\"" + launchExe + "\"";
            updateExe = "\"" + updateExe + "\"";

            info.FileName = updateScriptPath;
            info.CreateNoWindow = true;
            info.WorkingDirectory = execDir;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            // The script runs setup (%1) and waits for it, starts the launcher (%2) with %3, then
            // deletes setup and itself. It relies on the working directory being the folder that
            // holds update.bat.
            info.Arguments = updateExe + " " + launchExe + " " + fullArgs;
            // Does not wait for the script; the caller exits right after, so the launcher is not
            // running while setup runs.
            Process.Start(info);
        }

        /// <summary>
        /// Returns an absolute file path to a directory suitable for storing temporary files
        /// </summary>
        public static String GetTemporaryDirectory()
        {
            // The cached path is reused only while the folder still exists; otherwise it is
            // rebuilt and created again.
            if (tempDirPath != null && Directory.Exists(tempDirPath))
            {
                return tempDirPath;
            }
            tempDirPath = Path.Combine(System.IO.Path.GetTempPath(), "Fensania-Launchpad-Update");
            Directory.CreateDirectory(tempDirPath);
            return tempDirPath;
        }

        /// <summary>
        /// Returns an instance of the UpdateManager, creating it if needed.
        /// </summary>
        /// <returns></returns>
        public static UpdateManager singleton()
        {
            // Created on first call; the constructor reads the executable's file version once.
            if (_singleton == null)
            {
                _singleton = new UpdateManager();
            }
            return _singleton;
        }
    }
}
