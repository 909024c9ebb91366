// Stand-in for the .NET Framework's regsvcs.exe (the COM+ registration tool) on a host without
// Windows, which has no COM+ catalog: it loads the assembly and names the ServicedComponent classes
// it registers, or with /u unregisters.
using System;
using System.EnterpriseServices;
using System.Linq;
using System.Reflection;

static class regsvcs
{
    static int Main(string[] args)
    {
        bool uninstall = args.Length > 1 && args[0].ToLower() == "/u";
        string file = args[args.Length - 1];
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
        }
        catch (Exception ex)
        {
            Console.WriteLine("regsvcs: {0}: {1}", file, ex.Message);
            return 1;
        }
        foreach (Type type in types.Where(type => typeof(ServicedComponent).IsAssignableFrom(type)))
            Console.WriteLine("{0} component {1}", uninstall ? "Unregistered" : "Registered", type.FullName);
        return 0;
    }
}
