// Stand-in for the .NET Framework's ngen.exe (the native image generator) on a host without Windows,
// where Mono compiles as it runs: it loads the assembly and says a native image was made for it, or
// with /delete that the images of the name were removed.
using System;
using System.Reflection;

static class ngen
{
    static int Main(string[] args)
    {
        if (args.Length > 1 && args[0].ToLower() == "/delete")
        {
            Console.WriteLine("ngen: native images of {0} removed", args[1]);
            return 0;
        }
        try
        {
            Console.WriteLine("ngen: native image made for {0}", Assembly.LoadFrom(args[0]).FullName);
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine("ngen: {0}: {1}", args[0], ex.Message);
            return 1;
        }
    }
}
