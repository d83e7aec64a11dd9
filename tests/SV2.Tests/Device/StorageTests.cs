/*
 * Exercises the device's storage-related jobs, wired through the same Program start-up calls the
 * device uses. Start opens a session and builds the controller, and disposes the front end if
 * anything fails, so the single session is free for the next test. Field reads the controller's
 * private members by reflection. Some tests swap the system mount command through WithFakeMount.
 * That helper prepends a folder to the process-wide PATH, runs the action, and returns the logged
 * arguments. Files under /rw/config and /media that the tests change are put back, or deleted, in
 * finally blocks. The xUnit collection makes these tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using SV2.Device;
using SV2.Device.Interface;
using SV2.Types;
using Xunit;

namespace SV2.Tests.Device
{
    /// <summary>
    /// The device's storage jobs as the device Program joins them: the controller's network
    /// shares, USB storage and stream credentials, 802.1X configuration, periodic snapshots. The
    /// device's folders (/rw/config, /media) are created here as the device has them. Where a
    /// test needs to see the mount command line, a stand-in `mount` put first on PATH records its
    /// arguments and fails as mount.cifs does.
    /// </summary>
    [Collection("Device")]
    public class StorageTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test in the class. This guarantees the
        /// configuration folder exists before any file is written into it.
        /// </summary>
        static StorageTests() => Directory.CreateDirectory("/rw/config");

        private static (LowLevelFrontEnd, PipelineController) Start()
        {
            var lowLevelFrontEnd = new LowLevelFrontEnd(0);
            try
            {
                lowLevelFrontEnd.StartSession();
                var controller = Program.CreatePipelineController(lowLevelFrontEnd);
                lowLevelFrontEnd.StartEventsMonitoring();
                return (lowLevelFrontEnd, controller);
            }
            catch
            {
                // The device has one session: a failed start must not hold it from the next test.
                lowLevelFrontEnd.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads a private instance field of PipelineController by its exact name. Renaming that
        /// field breaks these tests at run time, not at compile time.
        /// </summary>
        private static T Field<T>(PipelineController controller, string name) =>
            (T)typeof(PipelineController).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);

        /// <summary>
        /// Runs the action with a `mount` first on PATH that appends its arguments, one a line, to
        /// the returned log and fails with the message of mount.cifs that the attempt's options select.
        /// </summary>
        private static string[] WithFakeMount(string messageByAttempt, Action action)
        {
            string folder = Directory.CreateTempSubdirectory("fake-mount-").FullName;
            string log = Path.Combine(folder, "arguments");
            // The script appends each argument on its own line to the log file. It then runs the
            // caller's shell snippet, which writes the error message, and exits with a nonzero
            // status so that every mount attempt fails.
            File.WriteAllText(Path.Combine(folder, "mount"),
                $"#!/bin/sh\nprintf '%s\\n' \"$@\" >> '{log}'\n{messageByAttempt}\nexit 32\n");
            // Without the execute bit, the shell would not run the script as the mount command.
            File.SetUnixFileMode(Path.Combine(folder, "mount"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting the folder first means the lookup for mount finds this script before the
            // system one. Because PATH is process-wide, it is restored in the finally block.
            Environment.SetEnvironmentVariable("PATH", $"{folder}:{path}");
            try
            {
                action();
                // The log is read inside the try, before the finally block deletes the folder. If
                // the script never ran, the log file does not exist and ReadAllLines throws.
                return File.ReadAllLines(log);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task RecorderOnANetworkShareIsMountedAndItsFailureReported()
        {
            var (lowLevelFrontEnd, controller) = Start();
            using (lowLevelFrontEnd)
            {
                var (pipeline, _) = Program.ApplyDefaultPipeline(lowLevelFrontEnd, controller);
                var recorder = new Recorder();
                // A UNC-style path with backslashes. The first assertion shows it is handed to
                // mount in //host/share form.
                recorder.Settings.RecordingPath = @"\\127.0.0.1\recordings";
                recorder.Settings.FileNamePrefix = "rec";
                recorder.Settings.UserAction = UserAction.Start;
                pipeline.Modules.Add(recorder);
                pipeline.Connect(pipeline.Modules.OfType<Encoder>().First(), recorder);
                AggregateResult result = null;

                // The action blocks on ApplyChangesAsync, so the mount attempts happen while PATH
                // still points at the script.
                string[] mount = WithFakeMount("echo 'mount error(2): No such file or directory' >&2",
                    () => result = controller.ApplyChangesAsync(pipeline, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                        new Dictionary<string, Credentials>(), true, false, null, null, false).GetAwaiter().GetResult());

                // The first attempt's command line, as /bin/sh split it.
                Assert.Equal(new[] { "-t", "cifs", "//127.0.0.1/recordings" }, mount.Take(3));
                Assert.Matches("^/media/net/[0-9]+$", mount[3]);
                // No credentials were supplied for the share, so the attempt signs in as guest
                // with an empty password.
                Assert.Equal(new[] { "-o", "cache=none,user=guest,pass=" }, mount.Skip(4).Take(2));
                var recorderResult = Assert.Single(result.Results, r => r.Source == "CreateThisXMSLRecorderModule");
                Assert.False(recorderResult.IsSuccess);
                // After the failed mount, the mount folder under /media/net no longer exists.
                Assert.False(Directory.Exists(mount[3]));
                // An empty local path means no mapping for the share was kept after the failure.
                Assert.Equal(string.Empty, Field<RecorderNetworkShare>(controller, "recorderNetworkShare").GetLocalRecordingPath(recorder.Settings.RecordingPath));
            }
        }

        [Fact]
        public void FailedMountIsClassifiedFromTheLastAttempt()
        {
            string localPath = Directory.CreateTempSubdirectory("share-").FullName;
            try
            {
                Result result = null;
                string[] mount = WithFakeMount(
                    "case \"$*\" in *vers=3.0*) echo 'mount error(13): Permission denied' >&2;; *) echo 'mount error(112): Host is down' >&2;; esac",
                    () => result = NetworkShare.MountNetworkShare(@"\\127.0.0.1\my share", new Credentials(@"OFFICE\o'neil", "p w"), localPath, string.Empty));

                // The last attempt carries vers=3.0 and gets error 13, so the result is
                // ACCESS_DENIED and not the host-down error of the earlier attempts.
                Assert.Equal(ResultValue.ACCESS_DENIED, result.Value);
                Assert.Equal("RemoteStoragePermission", result.Source);
                Assert.Contains("error(13)", result.Details);
                // Three attempts, each with the quoted arguments kept whole.
                Assert.Equal(3, mount.Count(a => a == "cifs"));
                Assert.Equal(new[] { "-t", "cifs", "//127.0.0.1/my share", localPath, "-o", "domain=OFFICE,cache=none,user=o'neil,pass=p w" }, mount.Take(6));
                Assert.EndsWith(",vers=3.0", mount.Last());
            }
            finally
            {
                Directory.Delete(localPath);
            }
        }

        [Fact]
        public void ShareAlreadyMountedIsReusedWithATokenPerUser()
        {
            // Any source of /proc/mounts stands for a share mounted before: that of the proc
            // file system is on every Linux machine. Its tokens are never released here, as that
            // would unmount it.
            var share = new RecorderNetworkShare();

            var (first, firstToken) = share.Mount("proc", string.Empty);
            var (second, secondToken) = share.Mount("proc", string.Empty);

            Assert.True(first.IsSuccess, first.ToString());
            Assert.True(second.IsSuccess, second.ToString());
            // Each Mount call on a share that is already mounted returns its own token. The two
            // tokens differ, and neither is the invalid token.
            Assert.NotEqual(RecorderNetworkShare.InvalidToken, firstToken);
            Assert.NotEqual(RecorderNetworkShare.InvalidToken, secondToken);
            Assert.NotEqual(firstToken, secondToken);
            Assert.Equal("/proc", share.GetLocalRecordingPath("proc"));
        }

        [Fact]
        public void StartListsNoUsbStorageFromAnEmptyMappingAndRefusesAnUnknownEject()
        {
            const string mappingFile = "/rw/config/SV2.MappingUuid.txt";
            // Whatever mapping file exists is saved first and restored in the finally block. The
            // mapping is emptied so that start-up finds no known USB storage.
            bool hadMapping = File.Exists(mappingFile);
            string mapping = hadMapping ? File.ReadAllText(mappingFile) : null;
            File.WriteAllText(mappingFile, string.Empty);
            // A mount folder whose device udevadm knows nothing of (there is no USB drive here).
            const string mediaFolder = "/media/sdz9";
            Directory.CreateDirectory(mediaFolder);
            try
            {
                var (lowLevelFrontEnd, controller) = Start();
                using (lowLevelFrontEnd)
                {
                    var externalStorage = Field<ExternalStorage>(controller, "externalStorage");

                    Assert.Empty(externalStorage.GetStorageInfoCache());
                    // msd0 has no entry in the empty mapping, so the eject is refused with
                    // NotPresent.
                    Assert.Equal(ResultValue.NotPresent, externalStorage.Eject("msd0").Value);
                }
            }
            finally
            {
                Directory.Delete(mediaFolder);
                if (hadMapping)
                {
                    File.WriteAllText(mappingFile, mapping);
                }
                else
                {
                    File.Delete(mappingFile);
                }
            }
        }

        [Fact]
        public async Task StreamCredentialsSavedByOneStartAreLoadedByTheNext()
        {
            const string credentialsFile = "/rw/config/SV2.RtmpCredentials.dat";
            // The file is deleted first, so what the second start loads can only have been written
            // by the first one.
            File.Delete(credentialsFile);
            try
            {
                var (lowLevelFrontEnd, controller) = Start();
                using (lowLevelFrontEnd)
                {
                    var (pipeline, _) = Program.ApplyDefaultPipeline(lowLevelFrontEnd, controller);
                    await controller.ApplyChangesAsync(pipeline, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                        new Dictionary<string, Credentials> { ["S1"] = new Credentials("viewer", "secret") }, true, false, null, null, false);
                }

                (lowLevelFrontEnd, controller) = Start();
                using (lowLevelFrontEnd)
                {
                    var ready = new List<StreamerEventArgs>();
                    // The handler can be called on other threads, so the list is locked both on
                    // add and on read.
                    controller.NetServerStateChanged += (sender, e) =>
                    {
                        lock (ready)
                        {
                            ready.Add(e);
                        }
                    };
                    var (pipeline, _) = Program.ApplyDefaultPipeline(lowLevelFrontEnd, controller);
                    Guid s1 = pipeline.Modules.OfType<Streamer<RTSPSettings>>().Single(s => s.Settings.PathSuffix == "S1").ModuleID;

                    StreamerEventArgs s1Ready = null;
                    // Polls up to 100 times, 100 ms apart, which is about 10 s, until S1 reports
                    // itself active.
                    for (int i = 0; i < 100 && s1Ready == null; i++)
                    {
                        await Task.Delay(100);
                        lock (ready)
                        {
                            s1Ready = ready.FirstOrDefault(e => e.ModuleID == s1 && e.IsActive);
                        }
                    }
                    // If no active event ever arrived, s1Ready is null, the comparison gives null,
                    // and Assert.True fails.
                    Assert.True(s1Ready?.StreamCredentialsExist);
                }
            }
            finally
            {
                File.Delete(credentialsFile);
            }
        }

        [Fact]
        public void WpaSupplicantConfigurationIsSavedAndLoadedAndTheCertificateIdentityRead()
        {
            var wpaSupplicant = new WpaSupplicant();
            string certificateFolder = Path.GetDirectoryName(WpaSupplicant.Ieee8021xEapTlsCertificateFilePath);
            Directory.CreateDirectory(certificateFolder);
            using (var key = ECDsa.Create())
            {
                // A self-signed ECDSA certificate, valid for one day, whose subject common name is
                // the identity the test expects to read back.
                var certificate = new CertificateRequest("CN=encoder-01", key, HashAlgorithmName.SHA256)
                    .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
                File.WriteAllText(WpaSupplicant.Ieee8021xEapTlsCertificateFilePath, certificate.ExportCertificatePem());
            }
            const string configuration = "network={\n\tkey_mgmt=IEEE8021X\n\teap=TLS\n}\n";
            try
            {
                wpaSupplicant.SaveWpaSupplicantConfFile(configuration);

                Assert.True(wpaSupplicant.WpaSupplicantConfFileExists());
                Assert.Equal(configuration, wpaSupplicant.LoadWpaSupplicantConfFile());
                // The identity read is the certificate's CN value, with the "CN=" prefix stripped.
                Assert.Equal("encoder-01", wpaSupplicant.LoadWpaSupplicantCertificateIdentity());
            }
            finally
            {
                File.Delete(WpaSupplicant.Ieee8021xEapTlsWpaSupplicantConfFilePath);
                Directory.Delete(certificateFolder, true);
            }
        }

        [Fact]
        public async Task CaptureWithAPeriodicSnapshotWritesItsImageFile()
        {
            const string snapshot = "/tmp/previews/ReducedSnapshot0.png";
            // An image left over from an earlier run would satisfy the wait, so it is removed
            // before the capture starts.
            if (File.Exists(snapshot))
            {
                File.Delete(snapshot);
            }
            var (lowLevelFrontEnd, controller) = Start();
            using (lowLevelFrontEnd)
            {
                var (pipeline, _) = Program.ApplyDefaultPipeline(lowLevelFrontEnd, controller);
                var capture = pipeline.Modules.OfType<VideoCapture>().Single(c => c.PortIndex == 0);
                capture.Settings.EnablePeriodicSnapshot = true;

                await controller.ApplyChangesAsync(pipeline, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                    new Dictionary<string, Credentials>(), true, false, null, null, false);

                // Waits up to 50 × 100 ms, about 5 s, for the snapshot file to be written.
                for (int i = 0; i < 50 && !File.Exists(snapshot); i++)
                {
                    await Task.Delay(100);
                }
                // Checks the start of the PNG file signature. If the file never appeared,
                // ReadAllBytes throws and the test fails.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(snapshot).Take(4));
            }
        }
    }
}
