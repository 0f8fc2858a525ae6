/*
 * Tests run one at a time because they share static state: the cache root override, the security
 * and update singletons, and the saved settings. Each test points the cache at its own new folder
 * under the temporary folder. The tests then check link parsing, CRC-32 validation of cached
 * files, certificate trust, update detection, version pruning and path checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LaunchPad;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LaunchPad.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own cacheRoot, and Dispose
    /// removes it afterwards.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        // a fresh cache root for each test, used as the server's WinAppDirectory
        private readonly string cacheRoot = Path.Combine(Path.GetTempPath(), "launchpad-tests-" + Guid.NewGuid().ToString("N"));

        public LauncherTests()
        {
            // The override is static and holds its value until the next test sets it again.
            ApplicationCache.ServerMAPClientPathOverride = cacheRoot;
        }

        public void Dispose()
        {
            if (Directory.Exists(cacheRoot))
                Directory.Delete(cacheRoot, true);
        }

        [Fact]
        public void LaunchLinkIsParsedAndDecodedIntoAppLaunchInfo()
        {
            // The payload is UTF-8 JSON, encoded in Base64 and placed between "/v1/" and the
            // trailing slash; the "debug" host is what the DebugMode assertion relies on.
            var json = "{\"ApplicationName\":\"Argos\",\"HTTPLocation\":\"http://127.0.0.1:8090\",\"Username\":\"alice\",\"Port\":5000,\"ShowAllVersions\":true}";
            var link = "fensania-launch://debug/v1/" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) + "/";

            var arguments = RuntimeArguments.createFromString(link);
            var info = JsonConvert.DeserializeObject<AppLaunchInfo>(arguments.DecodePayload());

            Assert.True(arguments.DebugMode);
            Assert.Equal(link, arguments.FullArguments);
            Assert.Equal("Argos", info.ApplicationName);
            Assert.Equal("http://127.0.0.1:8090", info.HTTPLocation);
            Assert.True(info.ShowAllVersions);
            // The port comes before the user name, and fields that are absent produce no flags, as
            // the second case shows.
            Assert.Equal("-IpPort 5000 -UserName alice", info.getProcessArguments());

            info = JsonConvert.DeserializeObject<AppLaunchInfo>("{\"ServerName\":\"Demo Server\",\"Port\":50000}");
            // A server name containing a space is quoted and comes first.
            Assert.Equal("-ServerName \"Demo Server\" -IpPort 50000", info.getProcessArguments());
        }

        /// <summary>
        /// One link has the wrong scheme; the other has the scheme but no version or payload
        /// segment.
        /// </summary>
        [Theory]
        [InlineData("http://example.test/v1/abc/")]
        [InlineData("fensania-launch://abc/")]
        public void WrongLaunchLinkIsRefused(string link)
        {
            Assert.Throws<ArgumentException>(() => RuntimeArguments.createFromString(link));
        }

        [Fact]
        public void ValidateChecksTheCachedFilesByCrc32()
        {
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII text "123456789".
            var app = new MAPSApplication { Name = "Argos", Version = "4.1", ApplicationGuid = "guid",
                Files = new List<AppResourceFile> { new AppResourceFile { Name = "check.txt", CRC32 = 0xCBF43926 } } };
            var path = ApplicationCache.getMapClientResourcePath("Argos", "4.1", "check.txt", "guid");
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            File.WriteAllText(path, "123456789");
            Assert.True(app.Validate());

            // A single changed byte is enough to fail validation.
            File.WriteAllText(path, "123456780");
            Assert.False(app.Validate());

            // a rewrite through the cache replaces a longer old file whole
            File.WriteAllText(path, "1234567890");
            // If the stream overwrote in place without truncating, the file would keep its
            // trailing "0" and validation would fail.
            using (var stream = ApplicationCache.OpenWritableFileStream("Argos", "4.1", "check.txt", "guid"))
                stream.Write(Encoding.ASCII.GetBytes("123456789"), 0, 9);
            Assert.True(app.Validate());
        }

        [Fact]
        public void TrustedServerHoldsOnlyForItsCertificateAndIsSaved()
        {
            var sm = SecurityManager.singleton();
            var server = "https://127.0.0.1:8443";
            // The same server is trusted twice with two different certificates; only the second
            // should remain.
            sm.TrustServer(new SecureServer(server, MakeCertificate()), true);
            var trusted = new SecureServer(server, MakeCertificate());
            sm.TrustServer(trusted, true);

            Assert.True(sm.IsValid(trusted));
            // The new certificate has the same CN, so this shows that trust is tied to the
            // certificate itself rather than to the host name.
            Assert.False(sm.IsValid(new SecureServer(server, MakeCertificate())));
            var saved = LaunchPad.Properties.Settings.Default.ManuallyApprovedCerts;
            // The setting holds a JSON array with only the latest entry, so trusting a server
            // again replaces its entry instead of adding another.
            Assert.Equal(JsonConvert.SerializeObject(new[] { trusted }), saved);
        }

        [Fact]
        public void UpdateIsFoundOnlyForANewerLauncherVersion()
        {
            var um = UpdateManager.singleton();
            Assert.Equal(new Version(1, 0, 0, 0), um.GetCurrentVersion());

            um.setLatestAvailableVersion("1.0.1");
            Assert.True(um.IsUpdateAvailable());
            um.setLatestAvailableVersion("0.9");
            Assert.False(um.IsUpdateAvailable());
            // A blank version string means no update is available; it does not throw.
            um.setLatestAvailableVersion(" ");
            Assert.False(um.IsUpdateAvailable());
        }

        [Fact]
        public void CacheKeepsTheFiveNewestVersions()
        {
            // Seven versions, 1.1 to 1.7, are dated 1 to 7 January, so the two oldest (1.1 and
            // 1.2) are the ones to remove.
            for (var i = 1; i <= 7; i++)
            {
                var folder = ApplicationCache.getMapClientResourceFolder("Argos", "1." + i, null);
                Directory.CreateDirectory(folder);
                // Mono gives a folder's last write time as its creation time
                Directory.SetCreationTime(folder, new DateTime(2020, 1, i));
                Directory.SetLastWriteTime(folder, new DateTime(2020, 1, i));
            }

            ApplicationCache.PerformVersionMaintenanceCheck("Argos");

            var parent = Path.GetDirectoryName(ApplicationCache.getMapClientResourceFolder("Argos", "1.1", null));
            var kept = new DirectoryInfo(parent).GetDirectories().Select(d => d.Name).OrderBy(n => n);
            Assert.Equal(new[] { "1.3", "1.4", "1.5", "1.6", "1.7" }, kept);
        }

        [Fact]
        public void CacheRefusesAFileNameOutsideTheApplicationFolder()
        {
            Assert.Throws<UnauthorizedAccessException>(
                () => ApplicationCache.getMapClientResourcePath("Argos", "4.1", "../../other/evil.exe", "guid"));
            Assert.Throws<UnauthorizedAccessException>(
                () => ApplicationCache.getMapClientResourceFolder("../Other", "4.1", "guid"));
        }

        /// <summary>
        /// Each call makes a self-signed RSA certificate in DER form with a fresh key, so two calls
        /// never return equal certificates. The call needs openssl on the PATH and a /dev/null
        /// device, since the key is discarded there.
        /// </summary>
        private static X509Certificate MakeCertificate()
        {
            var file = Path.GetTempFileName();
            var openssl = Process.Start(new ProcessStartInfo("openssl",
                "req -x509 -newkey rsa:1024 -nodes -subj /CN=127.0.0.1 -keyout /dev/null -outform DER -out " + file)
                { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is drained before waiting, so openssl cannot block on a full pipe
            // while the test waits for it to exit.
            openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();
            var certificate = new X509Certificate(File.ReadAllBytes(file));
            File.Delete(file);
            return certificate;
        }
    }
}
