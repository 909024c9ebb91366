using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

// Comm.AppPath, the registry and the service store are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Maintenance.Tests
{
    /// <summary>Installation folders and their registration, made at test time.</summary>
    static class Folders
    {
        static Folders()
        {
            // Mono keeps HKLM in this folder; the tests' own keeps the machine's untouched.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", New());
        }

        /// <summary>A new empty folder holding empty files of the given names.</summary>
        public static string New(params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (string file in files)
                File.WriteAllText(Path.Combine(folder, file), "");
            return folder;
        }

        /// <summary>Sets HKLM\Software\JALVATEC\SeibiTalsarel\Setup to Path01.. for the folders alone.</summary>
        public static void Register(params string[] folders)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\JALVATEC\\SeibiTalsarel\\Setup"))
            {
                foreach (string name in key.GetValueNames())
                    key.DeleteValue(name);
                for (int i = 0; i < folders.Length; i++)
                    key.SetValue(string.Format("Path{0:00}", i + 1), folders[i]);
            }
        }

        static string app;

        /// <summary>
        /// An installation: SeibiTalsarel.exe referencing BELLERO.Server.DLL (a ServicedComponent),
        /// BELLERO.Common.DLL (none) and BELLERO.Missing.DLL (not in the folder), and
        /// BELLERO.Service.exe with a RunInstaller ServiceInstaller named SeibiTalsarel. It lies
        /// below the tests' own folder, on their probing path, as the tool lies in its installation.
        /// </summary>
        public static string App
        {
            get
            {
                if (app != null)
                    return app;
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app");
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
                AppDomain.CurrentDomain.AppendPrivatePath("app");
                string missing = Path.Combine(New(), "BELLERO.Missing.DLL");
                Compile(missing, "namespace BELLERO.Missing { public class M { } }");
                string common = Compile(Path.Combine(folder, "BELLERO.Common.DLL"),
                    "namespace BELLERO.Common { public class C { } }");
                string server = Compile(Path.Combine(folder, "BELLERO.Server.DLL"),
                    "namespace BELLERO.Server { public class S : System.EnterpriseServices.ServicedComponent { public BELLERO.Common.C c; } }",
                    "System.EnterpriseServices.dll", common);
                Compile(Path.Combine(folder, "SeibiTalsarel.exe"),
                    "class P { static void Main() { System.Console.WriteLine(new BELLERO.Server.S() + \"\" + new BELLERO.Common.C() + new BELLERO.Missing.M()); } }",
                    "System.EnterpriseServices.dll", common, server, missing);
                Compile(Path.Combine(folder, "BELLERO.Service.exe"),
                    "using System.ServiceProcess; [System.ComponentModel.RunInstaller(true)] public class I : System.Configuration.Install.Installer { " +
                    "public I() { Installers.Add(new ServiceProcessInstaller()); ServiceInstaller s = new ServiceInstaller(); s.ServiceName = \"SeibiTalsarel\"; Installers.Add(s); } } " +
                    "class P : ServiceBase { static void Main() { ServiceBase.Run(new P()); } }",
                    "System.dll", "System.ServiceProcess.dll", "System.Configuration.Install.dll");
                return app = folder;
            }
        }

        static string Compile(string output, string source, params string[] references)
        {
            CompilerParameters options = new CompilerParameters(references, output);
            options.GenerateExecutable = output.EndsWith(".exe");
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            Assert.False(results.Errors.HasErrors, output + string.Join("\n", results.Output.Cast<string>()));
            return output;
        }
    }
}
