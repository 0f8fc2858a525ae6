using System.Net;


namespace LaunchPad
{
    /// <summary>
    /// Transport class to track the status of a download, which is all bound together by a thread.
    /// </summary>
    public class TransportResourceWrapper
    {
        /// <summary>
        /// Both byte counts start at zero; callers set them as the download of File proceeds.
        /// </summary>
        public TransportResourceWrapper(AppResourceFile File, WebClient Client)
        {
            this.Client = Client;
            this.File = File;
            TotalSize = 0;
            Downloaded = 0;
        }

        public long TotalSize { get; set; }
        public long Downloaded { get; set; }
        public WebClient Client;
        public AppResourceFile File { get; set; }
    }
}
