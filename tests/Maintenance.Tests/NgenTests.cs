/*
 * Runs Install.ngen against the installation compiled by Folders. It checks the assembly list
 * built from chosen files, the test that tells an assembly from another file, and a full Install
 * over the folder. Each row carries a simple name, an Error mark and a Reg mark.
 */
using System.IO;
using System.Linq;
using BELLERO.Common;
using Xunit;

namespace Maintenance.Tests
{
    public class NgenTests
    {
        [Fact]
        public void ListHoldsTheFolderAssembliesOnceInNameOrderAndRunNgenMarksTheRow()
        {
            Comm.SetAppPath(Folders.App);
            Install.ngen ngen = new Install.ngen();
            // Reading the exe and the server DLL adds both with their references. BELLERO.Common
            // is referenced by both yet listed once, and the list comes back sorted by name.
            ngen.AssemblyInfo(Path.Combine(Folders.App, "SeibiTalsarel.exe"));
            ngen.AssemblyInfo(Path.Combine(Folders.App, "BELLERO.Server.DLL"));
            AsmInfo[] list = ngen.GetAssemblyNameList();
            Assert.Equal(new[] { "BELLERO.Common", "BELLERO.Missing", "BELLERO.Server", "SeibiTalsarel" }, list.Select(row => row.Name));
            // BELLERO.Missing lies outside the folder, so its row is marked NG.
            Assert.Equal(new[] { "", "NG", "", "" }, list.Select(row => row.Error));

            // The array fetched before run_ngen shows the OK afterwards, so its rows are the ones
            // run_ngen updates. Only the server row is marked.
            ngen.run_ngen(Path.Combine(Folders.App, "BELLERO.Server.DLL"));
            Assert.Equal(new[] { "", "", "OK", "" }, list.Select(row => row.Reg));

            ngen.ClearAssemblyNameList();
            Assert.Empty(ngen.GetAssemblyNameList());
        }

        [Fact]
        public void AssemblyCheckRefusesAFileThatIsNoAssembly()
        {
            string folder = Folders.New("notes.dll");
            // An empty file with a .dll name is refused.
            Assert.False(new Install.ngen().AssemblyCheck(Path.Combine(folder, "notes.dll")));
            Assert.True(new Install.ngen().AssemblyCheck(Path.Combine(Folders.App, "BELLERO.Common.DLL")));
        }

        [Fact]
        public void InstallMakesNativeImagesForEveryAssemblyOfTheFolder()
        {
            Comm.SetAppPath(Folders.App);
            Install.ngen ngen = new Install.ngen();
            // Install walks the folder's files itself, so BELLERO.Service is listed though nothing
            // references it. BELLERO.Missing appears only as a reference and gets no image.
            ngen.Install();
            AsmInfo[] list = ngen.GetAssemblyNameList();
            Assert.Equal(new[] { "BELLERO.Common", "BELLERO.Missing", "BELLERO.Server", "BELLERO.Service", "SeibiTalsarel" }, list.Select(row => row.Name));
            Assert.Equal(new[] { "OK", "", "OK", "OK", "OK" }, list.Select(row => row.Reg));
        }
    }
}
