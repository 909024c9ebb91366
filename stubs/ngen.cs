// Stand-in for the .NET Framework's ngen.exe (the native image generator) on a host without Windows.
// It hands the assembly on to Mono's AOT compiler (mono --aot), which makes the native image, and keeps
// one image per assembly simple name in the image store NativeImages/ in this folder; /delete NAME
// removes that name's image from the store.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

static class ngen
{
    static int Main(string[] args)
    {
        string store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NativeImages");
        if (args.Length > 1 && args[0].ToLower() == "/delete")
        {
            string image = Path.Combine(store, args[1] + ".so");
            if (!File.Exists(image))
            {
                Console.WriteLine("ngen: no native image of {0}", args[1]);
                return 0;
            }
            File.Delete(image);
            Console.WriteLine("ngen: native image of {0} removed: {1}", args[1], image);
            return 0;
        }
        Assembly asm;
        try
        {
            asm = Assembly.LoadFrom(Path.GetFullPath(args[0]));
        }
        catch (Exception ex)
        {
            Console.WriteLine("ngen: {0}: {1}", args[0], ex.Message);
            return 1;
        }
        Directory.CreateDirectory(store);
        string outfile = Path.Combine(store, asm.GetName().Name + ".so");
        ProcessStartInfo pi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
            "--aot=outfile=\"" + outfile + "\" \"" + asm.Location + "\"");
        pi.UseShellExecute = false;
        pi.RedirectStandardOutput = true;
        pi.RedirectStandardError = true;
        pi.WorkingDirectory = Path.GetDirectoryName(asm.Location);
        using (Process aot = Process.Start(pi))
        {
            // stderr is read alongside stdout, so that neither pipe can fill while the other is read.
            System.Threading.Tasks.Task<string> errors = aot.StandardError.ReadToEndAsync();
            string output = aot.StandardOutput.ReadToEnd() + errors.Result;
            aot.WaitForExit();
            if (aot.ExitCode != 0)
            {
                Console.WriteLine("ngen: {0}: native image not made:\n{1}", asm.Location, output);
                return aot.ExitCode;
            }
        }
        Console.WriteLine("ngen: native image made for {0}: {1}", asm.FullName, outfile);
        return 0;
    }
}
