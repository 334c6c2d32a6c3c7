/*
 * Runs the service host and its installer as separate processes, the way a user starts them. The
 * first test starts AudioServer.exe under mono-service with an empty registry folder, waits until
 * the process catches SIGTERM, checks that nothing listens on port 50597, then sends TERM to the
 * pid in the lock file and expects an exit that removes the lock file. The other tests run
 * ASsvcinstall.exe with windir pointing at a stub folder and MONO_IOMAP set to all, and check the
 * installer event names printed, or that nothing is printed for bad input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace AudioServer.Tests
{
    /// <summary>The service's start and stop under mono-service, and its install and uninstall
    /// through ASsvcinstall, as a user runs them.</summary>
    public class ServiceTests
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Windir = Path.Combine(Harness.Root, "stubs", "windir");

        [Fact]
        public void ServiceRunsWithNoServerWhenTheLicenceRefusesAndStopsOnSigterm()
        {
            string folder = Harness.NewFolder();
            string lockFile = Path.Combine(folder, "as.lock");
            ProcessStartInfo si = new ProcessStartInfo("mono-service", "--no-daemon -d:" + folder + " -l:" + lockFile + " " + Path.Combine(Bin, "AudioServer.exe"));
            si.UseShellExecute = false;
            // A fresh, empty registry folder, so no settings stored by other tests reach this
            // service.
            si.EnvironmentVariables["MONO_REGISTRY_PATH"] = Harness.NewFolder();
            using (Process service = Process.Start(si))
            {
                // mono-service catches SIGTERM only once OnStart has returned; a TERM before that
                // ends it at once and leaves its lock file.
                for (int i = 0; i < 300 && !CatchesSigterm(service.Id); i++)
                    Thread.Sleep(100);
                Thread.Sleep(1000);
                Assert.False(service.HasExited);
                // No server: nothing listens on the default ListeningPort.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 50597));
                // The lock file holds the service's pid; Trim drops any whitespace around it.
                Harness.Run("kill", "-TERM " + File.ReadAllText(lockFile).Trim(), folder);
                Assert.True(service.WaitForExit(20000));
                Assert.False(File.Exists(lockFile));
            }
        }

        static bool CatchesSigterm(int pid)
        {
            // SigCgt is the hex mask of caught signals, where bit n-1 stands for signal n, so bit
            // 14 is SIGTERM, signal 15; with no such line the answer is false.
            foreach (string line in File.ReadAllLines("/proc/" + pid + "/status"))
                if (line.StartsWith("SigCgt:"))
                    return (Convert.ToUInt64(line.Substring(7).Trim(), 16) & (1UL << 14)) != 0;
            return false;
        }

        [Fact]
        public void InstallAndUninstall()
        {
            string leftover = Path.Combine(Bin, "audioserver.InstallLog");
            // An empty install log left from before; the install is expected to remove it.
            File.WriteAllText(leftover, "");
            string output = Harness.Run("mono", "ASsvcinstall.exe i .", Bin, null, "windir", Windir, "MONO_IOMAP", "all");
            Assert.Contains("OnBeforeInstall", output);
            Assert.Contains("OnCommitted", output);
            Assert.False(File.Exists(leftover));
            output = Harness.Run("mono", "ASsvcinstall.exe u .", Bin, null, "windir", Windir, "MONO_IOMAP", "all");
            Assert.Contains("OnAfterUninstall", output);
            Assert.DoesNotContain("OnBeforeInstall", output);
        }

        [Fact]
        public void BadArgumentsOrNoAudioServerRunNothing()
        {
            string exe = Path.Combine(Bin, "ASsvcinstall.exe");
            // A working folder without AudioServer.exe, an unknown verb x, and a missing folder
            // argument must each print nothing.
            Assert.Equal("", Harness.Run("mono", exe + " i .", Harness.NewFolder(), null, "windir", Windir, "MONO_IOMAP", "all"));
            Assert.Equal("", Harness.Run("mono", exe + " x .", Bin, null, "windir", Windir, "MONO_IOMAP", "all"));
            Assert.Equal("", Harness.Run("mono", exe + " i", Bin, null, "windir", Windir, "MONO_IOMAP", "all"));
        }
    }
}
