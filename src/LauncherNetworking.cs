/*
 * Talks to a web server's /mw/ JSON API, downloads application files, and keeps a list of servers
 * whose certificate thumbprints were approved. MWClient sends each API call as a GET with a query
 * string. It sends back cookies from earlier replies, taken from its own container, and unwraps
 * each reply through the MAPSWebResponse valid/data envelope. File downloads start one WebClient
 * per file, and their callbacks update a shared list of TransportResourceWrapper entries. MWClient
 * turns that list into one overall percentage, raises a complete event when the list empties, or
 * raises a failed event that cancels the rest. SecurityManager loads approved SecureServer entries
 * from application settings on first use and writes them back when asked.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.ComponentModel;
using System.IO;

namespace LaunchPad
{
    public class MWClient
    {
        //event handling
        public delegate void DownloadProgressChangedHandler(object source, DownloadProgressChangedArgs e);
        public event DownloadProgressChangedHandler DownloadProgressChanged;
        public delegate void DownloadCompleteHandler(object source, EventArgs e);
        public event DownloadCompleteHandler DownloadComplete;
        public delegate void DownloadFailedHandler(object source, DownloadFailedArgs e);
        public event DownloadFailedHandler DownloadFailed;

        private String httpServer;
        private Uri serverUri;
        /// <summary>
        /// Downloads still running. An entry is added when its file download starts, removed when
        /// it finishes, and the list is cleared on failure or reset. Progress is computed over this
        /// list only, so a finished file no longer counts toward the total.
        /// </summary>
        private List<TransportResourceWrapper> currentlyDownloadingFiles;
        /// <summary>
        /// Shared by every API call of this instance, so a cookie set by one reply is sent with
        /// later ones. The per-file download clients do not read it.
        /// </summary>
        private CookieContainer cookies;

        public MWClient(String httpServer)
        {
            this.httpServer = httpServer;
            this.serverUri = new Uri(httpServer);
            this.currentlyDownloadingFiles = new List<TransportResourceWrapper>();
            this.cookies = new CookieContainer();
        }

        /// <summary>
        /// Every call is a GET of a query string; the method argument is not used. The JSON reply
        /// must unwrap into a valid/data envelope, and a reply that deserializes to null or is not
        /// flagged valid throws.
        /// </summary>
        protected MAPSWebResponse<TResponseClass> webRequest<TResponseClass>(String apiCall, String method, NameValueCollection arguments)
        {
            WebClient client = new WebClient();
            if (arguments != null)
                client.QueryString.Add(arguments);

            var url = getFullAPI(apiCall);

            CookieCollection cookieCol = cookies.GetCookies(serverUri);

            // Cookies are written into the header by hand as name=value pairs joined by "; ". For
            // example, cookies a=1 and b=2 give "a=1; b=2", and with no cookies the header is sent
            // empty.
            String headerCook = "";
            foreach (Cookie c in cookieCol)
            {
                if (headerCook.Length > 0)
                    headerCook += "; ";
                headerCook += c.Name + "=" + c.Value;
            }

            client.Headers["Cookie"] = headerCook;

            // Blocking call. Network and HTTP errors come out as exceptions from WebClient and are
            // not caught here.
            String downloadedData = client.DownloadString(url);

            //store cookies for future transactions
            String setCookieHeader = client.ResponseHeaders["Set-Cookie"];
            // The raw Set-Cookie header is parsed by CookieContainer against the server URI, so
            // later calls pick the cookies up through GetCookies.
            if (setCookieHeader != null)
                cookies.SetCookies(serverUri, setCookieHeader);

            MAPSWebResponse<TResponseClass> response = JsonConvert.DeserializeObject<MAPSWebResponse<TResponseClass>>(downloadedData);
            
            if (response == null || !response.valid)
                throw new Exception("The server response was invalid.");

            return response;
        }

        protected Uri getFullAPI(String apiName)
        {
            return new Uri(httpServer + "/mw/" + apiName);
        }

        public List<String> ApplicationList()
        {
            var response = this.webRequest<MWApplicationsList>("Application.List", "GET", null);

            return response.data.Applications;
        }

        public List<MAPSApplication> ApplicationVersionList(String name, Boolean showAllVersions)
        {
            var parameters = new NameValueCollection();
            parameters.Add("Name", name);
            parameters.Add("All", showAllVersions.ToString().ToLower()); //api expects lowercase string

            var response = this.webRequest<MWAppVersionListResponse>("Application.Version.List", "GET", parameters);

            // the versions will not include the "Name" attribute, so we'll add it here
            foreach (var ma in response.data.Versions)
                ma.Name = name;

            return response.data.Versions;
        }
        public List<MAPSApplication> ApplicationVersionList(MAPSApplication ma, Boolean showAllVersions)
        {
            return ApplicationVersionList(ma.Name, showAllVersions);
        }

        public Dictionary<String, String> GetServerProperties()
        {
            var response = this.webRequest<MWServerPropertiesResponse>("Server.Properties.Get", "GET", null);

            return response.data.Properties;
        }

        // download all of the specified files for the AppName + AppVersion, saving them to the folder specified by destFolder
        // files should be a list of AppResourceFiles, where File.Name is the path of the Application file relative to the base of the application
        public void DownloadAppResourceFiles(String AppName, String AppVersion, List<AppResourceFile> files, String destFolder)
        {
            // file.Name is the path under the base of the application, but we need an absolute path on the local machine, too.
            var localPaths = new Dictionary<AppResourceFile, String>();
            // Every path is resolved before any download starts. If one file name points outside
            // destFolder, ArgumentException is thrown and no download for this batch has begun.
            foreach (AppResourceFile file in files)
                localPaths[file] = ResolvePathInFolder(destFolder, file.Name);

            foreach (AppResourceFile file in files) {
                var client = new WebClient();
                var resource = new TransportResourceWrapper(file, client);
                // The wrapper goes into the list before DownloadFileAsync, so it is already there
                // when the first progress or completion callback for this file arrives.
                this.currentlyDownloadingFiles.Add(resource);
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                // Each request names the app, version and relative file name as query parameters
                // of Application.Version.File.Get. No cookie header is set on these clients.
                client.QueryString.Add("Name", AppName);
                client.QueryString.Add("Version", AppVersion);
                client.QueryString.Add("File", file.Name);

                var fileName = localPaths[file];
                var dir = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // The wrapper is passed as user state, which is how both callbacks find the entry
                // for this file.
                client.DownloadFileAsync(this.getFullAPI("Application.Version.File.Get"), fileName, resource);
            }

        }

        // resolves a relative application file name to a full path that lies inside baseFolder
        private static String ResolvePathInFolder(String baseFolder, String relativeName)
        {
            String basePath = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            String fullPath = Path.GetFullPath(Path.Combine(basePath, relativeName));
            // Appending the separator stops a sibling such as C:\apps2 from passing a check
            // against C:\apps. With base C:\apps, ..\x resolves to C:\x and throws, while
            // sub\a.dll resolves to C:\apps\sub\a.dll and is returned. The comparison ignores
            // case.
            String prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The file '" + relativeName + "' does not lie inside the application folder.");
            return fullPath;
        }

        public void ResetDownloads()
        {
            foreach (var trw in this.currentlyDownloadingFiles)
            {
                // Handlers are removed before cancelling, so the cancelled clients do not report
                // back into client_DownloadFileCompleted or the progress total.
                trw.Client.DownloadFileCompleted -= client_DownloadFileCompleted;
                trw.Client.DownloadProgressChanged -= client_DownloadProgressChanged;
                trw.Client.CancelAsync();
                trw.Client.Dispose();
            }

            this.currentlyDownloadingFiles.Clear();
        }

        // this updates the TransportResourceWrapper with details on the download progress
        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var downloadResource = (TransportResourceWrapper)e.UserState;
            // TotalBytesToReceive is -1 when the server sends no length, which keeps
            // OnReportProgress from reporting.
            downloadResource.TotalSize = e.TotalBytesToReceive;
            downloadResource.Downloaded = e.BytesReceived;
            OnReportProgress();
        }

        private void OnReportProgress()
        {
            // calculate the total for the currently downloading files
            long totalDownload = 0;
            long downloadedDownload = 0;
            foreach (TransportResourceWrapper trw in this.currentlyDownloadingFiles)
            {
                // No percentage is reported until every file in the list has reported a size,
                // because a partial total would make the percentage jump back. A file whose size
                // the server does not send reports -1, and is held back the same way.
                if (trw.TotalSize <= 0) // a file still hasn't received any total
                    return;

                totalDownload += trw.TotalSize;
                downloadedDownload += trw.Downloaded;
            }

            // Worked example: files of 200 and 800 bytes with 100 and 400 received give 500 * 100
            // / 1000 = 50. Multiplying before dividing keeps the integer result from rounding to
            // zero early.
            int percent = (int)((downloadedDownload * 100) / totalDownload);

            // Copying the delegate to a local before the null check means a subscriber removed
            // between the check and the call cannot cause a null invocation. The other raise
            // methods follow the same pattern.
            DownloadProgressChangedHandler handler = DownloadProgressChanged;
            if (null != handler)
            {
                DownloadProgressChangedArgs args = new DownloadProgressChangedArgs(percent);
                handler(this, args);
            }

        }

        private void OnDownloadComplete()
        {
            DownloadCompleteHandler handler = DownloadComplete;
            if (null != handler)
            {
                EventArgs args = new EventArgs();
                handler(this, args);
            }
        }

        private void OnDownloadFailed(Exception error)
        {
            DownloadFailedHandler handler = DownloadFailed;
            if (null != handler)
            {
                DownloadFailedArgs args = new DownloadFailedArgs(error);
                handler(this, args);
            }
        }
        
        // wrapper for downloading a mapsApplication rather than name/version
        public void DownloadAppResourceFiles (MAPSApplication ma, String destFolder)
        {
            DownloadAppResourceFiles(ma.Name, ma.Version, ma.Files, destFolder);
        }

        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // One failed file cancels all the others and raises DownloadFailed. ResetDownloads
                // unhooks the remaining clients first, so they raise no further events here.
                this.ResetDownloads();
                this.OnDownloadFailed(e.Error);
                return;
            }

            // remove the resource that's finished from the list of current downloads
            TransportResourceWrapper trw = (TransportResourceWrapper)e.UserState;
            this.currentlyDownloadingFiles.Remove(trw);
            // The client is disposed only after it has left the list, so ResetDownloads never
            // touches a disposed client.
            trw.Client.Dispose();

            // if everything has downloaded, throw a complete event; otherwise, the last progress changed event
            // should spur an OnReportProgress with a ~100 complete value
            if (this.currentlyDownloadingFiles.Count == 0)
                this.OnDownloadComplete();
        }

        public List<AppResourceFile> ListFilesForApplicationVersion(MAPSApplication ma)
        {
            return ListFilesForApplicationVersion(ma.Name, ma.Version);
        }

        public List<AppResourceFile> ListFilesForApplicationVersion(String name, String version)
        {
            var parameters = new NameValueCollection();
            parameters.Add("Name", name);
            parameters.Add("Version", version);

            var response = this.webRequest<MWFileListResponse>("Application.Version.File.List", "GET", parameters);

            return response.data.Files;
        }

        public class DownloadProgressChangedArgs: EventArgs {
            /// <summary>
            /// Whole-number percentage computed by OnReportProgress and read through GetPercent.
            /// </summary>
            int Percent;

            public DownloadProgressChangedArgs(int Percent)
            {
                this.Percent = Percent;
            }

            public int GetPercent()
            {
                return this.Percent;
            }
        }

        public class DownloadFailedArgs : EventArgs
        {
            Exception error;

            public DownloadFailedArgs(Exception error)
            {
                this.error = error;
            }

            public Exception GetError()
            {
                return this.error;
            }
        }
    }

    public class MWFileListResponse
    {
        /// <summary>
        /// The file list arrives under the JSON key Content and is exposed as Files.
        /// </summary>
        [JsonProperty("Content")]
        public List<AppResourceFile> Files { get; set; }
    }

    public class MAPSWebResponse<T>
    {
        /// <summary>
        /// webRequest rejects any reply where this is false. A reply with no valid key also
        /// deserializes to false and is rejected.
        /// </summary>
        [JsonProperty("valid")]
        public Boolean valid { get; set; }

        [JsonProperty("data")]
        public T data { get; set; }
    }

    public class MWAppVersionListResponse
    {
        [JsonProperty("Versions")]
        public List<MAPSApplication> Versions { get; set; }
    }

    public class SecureServer
    {
        /// <summary>
        /// Private fields are still serialized because of JsonProperty. This is how SecurityManager
        /// stores and reloads the approved list in settings.
        /// </summary>
        [JsonProperty("Server")]
        private String Server;

        [JsonProperty("Thumbprint")]
        private String Thumbprint;

        public SecureServer(String Server, X509Certificate Certificate)
        {
            this.Server = Server;
            // With a null certificate, Thumbprint stays null, so the entry matches only another
            // entry for the same server that also has no thumbprint.
            if (Certificate != null)
            {
                X509Certificate2 cert2 = new X509Certificate2(Certificate);
                this.Thumbprint = cert2.Thumbprint;
            }
        }

        public String GetServer()
        {
            return this.Server;
        }

        public Boolean MatchesSignature(SecureServer ss)
        {
            // Both the server string and the thumbprint must be equal as ordinal strings.
            return ss.Thumbprint == this.Thumbprint && ss.Server == this.Server;
        }

    }

    public class SecurityManager
    {
        private List<SecureServer> trustedServers;

        private static SecurityManager _singleton;

        protected SecurityManager()
        {
            // The approved list is stored as JSON text in the ManuallyApprovedCerts setting. A
            // setting that deserializes to null starts an empty list.
            trustedServers = JsonConvert.DeserializeObject<List<SecureServer>>(LaunchPad.Properties.Settings.Default.ManuallyApprovedCerts);
            if (trustedServers == null)
                trustedServers = new List<SecureServer>();
        }

        public void TrustServer(SecureServer ss, Boolean persist)
        {
            // Any earlier entry for the same server is dropped first, so approving a server again
            // replaces its previous thumbprint rather than adding a second one.
            this.RemoveByServer(ss.GetServer());
            this.trustedServers.Add(ss);

            // Without persist, the trust lasts only in this in-memory list. A later
            // SaveTrustedServers call writes it out together with every other entry.
            if (persist)
                this.SaveTrustedServers();
        }

        public void SaveTrustedServers()
        {
            LaunchPad.Properties.Settings.Default.ManuallyApprovedCerts = JsonConvert.SerializeObject(this.trustedServers);
            LaunchPad.Properties.Settings.Default.Save();
        }

        public void RemoveByServer(String server)
        {
            SecureServer remove = null;
            // The loop keeps only the last match, so if several entries share the server string,
            // one call removes just that one.
            foreach (SecureServer ss in this.trustedServers)
            {
                if (server == ss.GetServer())
                    remove = ss;
            }
            if (remove != null)
                this.trustedServers.Remove(remove);
        }

        public Boolean IsValid(SecureServer ss)
        {
            foreach (SecureServer tss in this.trustedServers)
            {
                // True as soon as any approved entry has the same server and thumbprint. An empty
                // list always gives false.
                if (tss.MatchesSignature(ss))
                    return true;
            }

            return false;
        }

        public static SecurityManager singleton()
        {
            // Created on the first call, which is when the settings are read. Later calls return
            // the same instance, whose list every caller shares.
            if (SecurityManager._singleton == null)
                SecurityManager._singleton = new SecurityManager();

            return SecurityManager._singleton;

        }
    }

}
