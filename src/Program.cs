/*
 * Main decodes the launch payload from the command line, then sets the process-wide certificate
 * check and TLS versions before any request goes out. It then loads server properties, retrying
 * only after the user agrees to trust a server whose certificate failed. Next it offers a launcher
 * update, and finally gets the requested application's versions from the server. Depending on how
 * many versions there are and whether they validate, it opens MainForm, launches the application
 * directly, or shows a warning. Every failure path other than the trust prompt ends the process
 * through Environment.Exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Net.Security;
using Newtonsoft.Json;
using System.Reflection;

namespace LaunchPad
{
    /// <summary>
    /// Application bootstrapping class
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main entry point.  Verifies the passed commmand-line arguments contain a valid launch
        /// encoding, parses it, loads the basic interface and attempts to contact the remote server.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Stays null only when the catch below runs, and that catch exits the process, so the
            // payload decode after it always has parsed arguments.
            RuntimeArguments runVariables = null;
            try
            {
                runVariables = RuntimeArguments.createFromCommandLineArgs();
            }
            catch (ArgumentException e)
            {
                String error = "The Fensania Application Launcher can only be run from eLauncher.";
                // The exception text is appended only when it is non-empty, so an empty message
                // still gives the fixed sentence alone.
                if (e.Message.Length > 0)
                {
                    error += "\n\n" + e.Message;
                }
                MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
            }
            
            AppLaunchInfo appLaunchInfo = JsonConvert.DeserializeObject<AppLaunchInfo>(runVariables.DecodePayload());

            SecurityManager sm = SecurityManager.singleton();
            // Captured by the callback below: it is set whenever a certificate fails the default
            // checks, so the trust prompt in the retry loop can register that same server.
            SecureServer lastSecureServer = null;

            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
            {
                // A certificate with no policy errors is accepted at once. Otherwise the launch
                // URL and certificate are wrapped in a SecureServer, and the SecurityManager
                // decides whether that server was trusted before.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                lastSecureServer = new SecureServer(appLaunchInfo.HTTPLocation, cert);
                return sm.IsValid(lastSecureServer);
            };

            // TLS 1.1 and 1.2 are added only when the runtime check reports 4.5 or newer;
            // otherwise only TLS 1.0 is offered.
            if (IsNet45OrNewer())
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            else
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
            }

            MWClient mwc = new MWClient(appLaunchInfo.HTTPLocation);

            String latestAppVersion = "";
            Dictionary<String, String> serverProperties = new Dictionary<string, string>();
            Boolean serverPropertiesLoaded = false;
            // Only a TrustFailure that the user accepts leads to another pass. Any other
            // exception, or declining the dialog, exits the process.
            do
            {
                try
                {
                    serverProperties = mwc.GetServerProperties();
                    // If the key is missing, latestAppVersion stays empty. UpdateManager treats an
                    // empty string as unknown and then reports no update.
                    if (serverProperties.ContainsKey("launchpad_version"))
                    {
                        latestAppVersion = serverProperties["launchpad_version"];
                    }
                    if (serverProperties.ContainsKey("WinAppDirectory"))
                    {
                        // The override is set here, before any ApplicationCache call further down
                        // can use it.
                        ApplicationCache.ServerMAPClientPathOverride = serverProperties["WinAppDirectory"];
                    }
                    serverPropertiesLoaded = true;
                }
                catch (System.Net.WebException e)
                {
                    if (e.Status == System.Net.WebExceptionStatus.TrustFailure)
                    {
                        InvalidSecurityForm dialog = new InvalidSecurityForm("An error occured verifying the server's identity:\n" + e.Message + "\n\nCommunicating with this server is insecure and NOT recommended.  Would you like to continue?");

                        if (dialog.ShowDialog() == DialogResult.Yes)
                        {
                            // The dialog's Remember choice is passed on, and the next loop pass
                            // retries the request against the now-trusted server.
                            sm.TrustServer(lastSecureServer, dialog.Result.Remember);
                        }
                        else
                        {
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        showErrorDialog(e);
                    }
                }
                catch (Exception e)
                {
                    showErrorDialog(e);
                }
            } while (!serverPropertiesLoaded);
            UpdateManager um = UpdateManager.singleton();
            um.setLatestAvailableVersion(latestAppVersion);
            // Yes downloads and runs the updater and then exits, even when the download returns
            // null. Cancel exits. No continues with the running launcher.
            if (um.IsUpdateAvailable())
            {
                DialogResult result = MessageBox.Show("An update is available for the Fensania Application Launcher.  Do you want to update now?", "Update Available", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    String updateExecutable = um.downloadUpdateExecutable(appLaunchInfo);

                    if (updateExecutable != null)
                    {
                        // The updater gets this executable's own path and the original arguments,
                        // so its script can restart the launcher with the same launch payload.
                        um.runUpdater(updateExecutable, Assembly.GetExecutingAssembly().Location, runVariables.FullArguments);
                    }
                    Environment.Exit(0);
                }
                else if (result == DialogResult.Cancel)
                {
                    Environment.Exit(0);
                }
            }
           
            List<MAPSApplication> applicationVersions = new List<MAPSApplication>();
                        
            try
            {
                List<String> appList = mwc.ApplicationList();

                if (!appList.Contains(appLaunchInfo.ApplicationName))
                {
                    MessageBox.Show("The application " + appLaunchInfo.ApplicationName + " is not available on this MAPS server.", "Application Not Available", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(0);
                }

                ApplicationCache.PerformVersionMaintenanceCheck(appLaunchInfo.ApplicationName, false);

                applicationVersions = mwc.ApplicationVersionList(appLaunchInfo.ApplicationName, appLaunchInfo.ShowAllVersions);
                
                // MainForm maps list-box indices straight into this list, so the reversed order is
                // the order the user sees.
                applicationVersions.Reverse();

                if (applicationVersions.Count == 1)
                {
                    // With a single version, its files are fetched here so that Validate below can
                    // check them without the form. Because Files is then already set, MainForm
                    // skips fetching it again.
                    applicationVersions[0].Files = mwc.ListFilesForApplicationVersion(applicationVersions[0].Name, applicationVersions[0].Version);
                }
            }
            catch (Exception e)
            {
                showErrorDialog(e);
            }

            // More than one version opens the selector; a single version that fails validation
            // opens the form, which downloads it. A single valid version launches with no window,
            // and zero versions only shows a warning.
            if (applicationVersions.Count > 1 || (applicationVersions.Count == 1 && !applicationVersions[0].Validate()))
            {
                Application.Run(new MainForm(appLaunchInfo, applicationVersions, mwc));
            }
            else if (applicationVersions.Count == 1)
            {
                applicationVersions[0].Launch(appLaunchInfo);
            }
            else if (applicationVersions.Count == 0)
            {
                // no active versions
                MessageBox.Show("There are no active versions of " + appLaunchInfo.ApplicationName + " available.  Please contact your system administrator to resolve this issue.", "Launch Failure", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Displays error dialog alerting that there was an issue connecting to the MAPS server.
        /// Exits application upon completion.
        /// </summary>
        private static void showErrorDialog(Exception e)
        {
            MessageBox.Show("There was an error communicating with your MAPS server:\n\n" + e.Message + "\n\nIf the problem persists, contact your system administrator.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Exit code 0 is used even though this path reports an error.
            Environment.Exit(0);
        }

        private static bool shouldAllowUnsafeCommunication()
        {
            return true;
        }

        
        /// <summary>
        /// Passing false makes GetType return null for a missing type instead of throwing.
        /// </summary>
        public static bool IsNet45OrNewer()
        {
            // Class "ReflectionContext" exists from .NET 4.5 onwards.
            return Type.GetType("System.Reflection.ReflectionContext", false) != null;
        }

        private static void enableUnsafeCommunication()
        {
            
        }
    }
}
