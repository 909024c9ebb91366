// Stand-in for the .NET Framework's regsvcs.exe (the COM+ registration tool) on a host without
// Windows, which has no COM+ catalog. It records the assembly's ServicedComponent classes in the
// stand-in catalog store, components.txt in this folder (one line per class: its full name and the
// assembly's path), or with /u removes that assembly's lines from it.
using System;
using System.Collections.Generic;
using System.EnterpriseServices;
using System.IO;
using System.Linq;
using System.Reflection;

static class regsvcs
{
    static int Main(string[] args)
    {
        bool uninstall = args.Length > 1 && args[0].ToLower() == "/u";
        string file = Path.GetFullPath(args[args.Length - 1]);
        Type[] types;
        try
        {
            Assembly asm = Assembly.LoadFrom(file);
            try
            {
                types = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(type => type != null).ToArray();
            }
            types = types.Where(type => typeof(ServicedComponent).IsAssignableFrom(type)).ToArray();
        }
        catch (Exception ex)
        {
            Console.WriteLine("regsvcs: {0}: {1}", file, ex.Message);
            return 1;
        }

        string store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "components.txt");
        List<string> components = File.Exists(store) ? File.ReadAllLines(store).ToList() : new List<string>();
        foreach (string line in components.Where(line => line.Split('\t')[1] == file))
            Console.WriteLine("Unregistered component {0}", line.Split('\t')[0]);
        components.RemoveAll(line => line.Split('\t')[1] == file);
        if (!uninstall)
        {
            foreach (Type type in types)
            {
                components.Add(type.FullName + "\t" + file);
                Console.WriteLine("Registered component {0}", type.FullName);
            }
        }
        File.WriteAllLines(store, components);
        return 0;
    }
}
