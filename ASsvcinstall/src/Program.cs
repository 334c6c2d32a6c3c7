/*
 * Installs or uninstalls AudioServer.exe as a Windows service by running the .NET Framework
 * installutil tool on it. It takes a mode, "i" or "u" compared case-insensitively, and the folder
 * holding the executable, and silently exits on anything else. It stops the service before
 * uninstalling, deletes the tool's log and state files from that folder afterwards, and starts the
 * service after installing.
 */
using System;

namespace AS.svcinstall
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both the mode and the folder are required; any further arguments are ignored.
            if (args.Length < 2)
            {
                return;
            }
            if (string.Compare(args[0], "i", true) != 0 && string.Compare(args[0], "u", true) != 0)
            {
                return;
            }
            var audioServerExe = System.IO.Path.Combine(args[1], "AudioServer.exe");
            if (!System.IO.File.Exists(audioServerExe))
            {
                return;
            }
            var frameworkFolder = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("windir"), @"Microsoft.NET\Framework");
            // Folder names like v4.0.30319 match; the first match that contains installutil.exe is
            // used.
            var versionFolders = System.IO.Directory.GetDirectories(frameworkFolder, "v?.*");
            foreach (var d in versionFolders)
            {
                var installUtil = System.IO.Path.Combine(d, "installutil.exe");
                if (System.IO.File.Exists(installUtil))
                {
                    var si = new System.Diagnostics.ProcessStartInfo(installUtil);
                    si.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    if (string.Compare(args[0], "u", true) == 0)
                    {
                        try
                        {
                            // Any failure to stop, such as an absent or already stopped service,
                            // is ignored so the uninstall still runs.
                            using (var svc = new System.ServiceProcess.ServiceController("Galrovia Audio Server"))
                            {
                                svc.Stop();
                            }
                        }
                        catch { }
                        si.Arguments = "/u ";
                    }
                    // For install, Arguments starts empty, so this yields "C:\dir\AudioServer.exe"
                    // /LogFile=; for uninstall it is /u "C:\dir\AudioServer.exe" /LogFile=.
                    si.Arguments += "\"" + audioServerExe + "\" /LogFile=";
                    var pr = System.Diagnostics.Process.Start(si);
                    // Waiting lets the tool finish writing its files before they are deleted
                    // below.
                    pr.WaitForExit();
                    if (System.IO.File.Exists(System.IO.Path.Combine(args[1], "audioserver.InstallLog")))
                    {
                        System.IO.File.Delete(System.IO.Path.Combine(args[1], "audioserver.InstallLog"));
                    }
                    if (System.IO.File.Exists(System.IO.Path.Combine(args[1], "installutil.InstallLog")))
                    {
                        System.IO.File.Delete(System.IO.Path.Combine(args[1], "installutil.InstallLog"));
                    }
                    if (System.IO.File.Exists(System.IO.Path.Combine(args[1], "audioserver.InstallState")))
                    {
                        System.IO.File.Delete(System.IO.Path.Combine(args[1], "audioserver.InstallState"));
                    }
                    if (string.Compare(args[0], "i", true) == 0)
                    {
                        try
                        {
                            // Start failures are ignored, as with stopping above.
                            using (var svc = new System.ServiceProcess.ServiceController("Galrovia Audio Server"))
                            {
                                svc.Start();
                            }
                        }
                        catch { }
                    }
                    // Only one framework version's tool is run.
                    break;
                }
            }
        }
    }
}
