/*
 * Exercises installing and removing a Windows service and its component DLL in the app folder set
 * through Comm.SetAppPath, and judges each call by the Error.LOG it writes there. The log is
 * deleted before each call, so every read sees only that call's lines. The install test also
 * counts the process's open descriptors around each service-path lookup to show that no handle is
 * left open. The last test shows that status, start and stop calls return without throwing when no
 * service manager answers.
 */
using System;
using System.IO;
using System.ServiceProcess;
using BELLERO.Common;
using Xunit;

namespace Maintenance.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void InstallRegistersComponentsAndServiceAndUnInstallTakesThemBack()
        {
            string app = Folders.App, log = Path.Combine(app, "Error.LOG"), exe = Path.Combine(app, "BELLERO.Service.exe");
            Comm.SetAppPath(app);
            // The later ReadAllText depends on Install recreating this log; a missing log makes it
            // throw.
            File.Delete(log);

            Assert.True(service.Install("SeibiTalsarel", "BELLERO.Service.exe", "BELLERO.Server.dll"));
            string text = File.ReadAllText(log);
            // The component is expected in the log with an upper-case DLL extension, unlike the
            // name passed in.
            Assert.Contains("[" + Path.Combine(app, "BELLERO.Server.DLL") + "]", text);
            Assert.Contains("Registered component BELLERO.Server.S", text);
            Assert.DoesNotContain("BELLERO.Common", text);
            Assert.Contains("Service SeibiTalsarel installed: " + exe, text);
            // The count is taken after Install, so only the GetServicePath lookups are measured.
            int open = OpenDescriptors();
            Assert.Equal(exe, Form1.GetServicePath("SeibiTalsarel"));
            Assert.Equal(open, OpenDescriptors());

            File.Delete(log);
            service.UnInstall("SeibiTalsarel", "BELLERO.Service.exe", "BELLERO.Server.dll");
            text = File.ReadAllText(log);
            // Removal of the service must be logged before the component is unregistered.
            Assert.True(text.IndexOf("Service SeibiTalsarel removed") < text.IndexOf("Unregistered component BELLERO.Server.S"));
            Assert.Equal("", Form1.GetServicePath("SeibiTalsarel"));
            Assert.Equal(open, OpenDescriptors());
        }

        /// <summary>The process's open descriptors, once garbage is finalized; each open service handle holds one.</summary>
        static int OpenDescriptors()
        {
            // Handles that only a finalizer would release are closed before counting, so garbage
            // does not inflate the figure.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Each entry under /proc/self/fd is one open descriptor, so this count works only
            // where that Linux path exists.
            return Directory.GetFileSystemEntries("/proc/self/fd").Length;
        }

        [Fact]
        public void InstallWithoutTheServiceExeRunsNothing()
        {
            // This folder holds SeibiTalsarel.exe but no BELLERO.Service.exe, so Install must fail
            // before it writes any log.
            string folder = Folders.New("SeibiTalsarel.exe");
            Comm.SetAppPath(folder);
            Assert.False(service.Install("SeibiTalsarel", "BELLERO.Service.exe", "BELLERO.Server.dll"));
            Assert.False(File.Exists(Path.Combine(folder, "Error.LOG")));
        }

        [Fact]
        public void ServiceControlTakesTheNoSuchServicePathWhereNoManagerAnswers()
        {
            // default(ServiceControllerStatus) is 0, which no named status uses, so this marks the
            // no-such-service path.
            Assert.Equal(default(ServiceControllerStatus), service.Check("SeibiTalsarel"));
            service.Start("SeibiTalsarel");
            service.Stop("SeibiTalsarel");
            Assert.Equal((ServiceControllerStatus)0, sentinel.Check());
            sentinel.Start();
            sentinel.Stop();
        }
    }
}
