// Stand-in for the .NET Framework's InstallUtil.exe (the installer tool) on a host without Windows.
// It runs what the real tool reads from an assembly: the [RunInstaller(true)] Installer types and
// their ServiceInstallers. Each service is recorded in the stand-in service manager's store,
// services.txt in this folder (read by libadvapi32.so), or removed from it with /u.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

static class InstallUtil
{
    static int Main(string[] args)
    {
        bool uninstall = args.Length > 1 && args[0].ToLower() == "/u";
        string file = Path.GetFullPath(args[args.Length - 1]);
        Assembly asm;
        try
        {
            asm = Assembly.LoadFrom(file);
        }
        catch (Exception ex)
        {
            Console.WriteLine("InstallUtil: {0}: {1}", file, ex.Message);
            return 1;
        }

        string store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.txt");
        List<string> services = File.Exists(store) ? File.ReadAllLines(store).ToList() : new List<string>();
        foreach (Type type in asm.GetTypes())
        {
            RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (run == null || !run.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
                continue;
            foreach (ServiceInstaller service in ServiceInstallers((Installer)Activator.CreateInstance(type)))
            {
                services.RemoveAll(line => line.Split('\t')[0].Equals(service.ServiceName, StringComparison.OrdinalIgnoreCase));
                if (!uninstall)
                    services.Add(service.ServiceName + "\t" + (int)service.StartType + "\t" + file);
                Console.WriteLine("Service {0} {1}: {2}", service.ServiceName, uninstall ? "removed" : "installed", file);
            }
        }
        File.WriteAllLines(store, services);
        return 0;
    }

    static IEnumerable<ServiceInstaller> ServiceInstallers(Installer installer)
    {
        if (installer is ServiceInstaller)
            yield return (ServiceInstaller)installer;
        foreach (Installer child in installer.Installers)
            foreach (ServiceInstaller service in ServiceInstallers(child))
                yield return service;
    }
}
