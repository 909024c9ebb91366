/*
 * Installs and removes a Windows service and the COM+ components it depends on by running
 * InstallUtil.exe and regsvcs.exe from the runtime directory that GetCORSystemDirectory reports.
 * Install first walks assembly references from SeibiTalsarel.exe in the Comm.AppPath folder,
 * registering each non-GAC assembly that has a ServicedComponent type. It then runs InstallUtil
 * until the service appears and starts it. UnInstall removes the service first and then
 * unregisters the same walk. The static RegAsm and RegAsmPath lists hold the walk's visited state,
 * are reset before each walk, and are shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.ServiceProcess;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Diagnostics;
using BELLERO.Common;
using Microsoft.Win32;
using System.IO;

namespace Maintenance
{
    public class service
    {
        /// <summary>
        /// Fills Buffer with the runtime's install directory; callers append the tool's file name
        /// directly to the result.
        /// </summary>
        [DllImport("mscoree.dll", SetLastError = true)]
        private static extern int GetCORSystemDirectory(
            [MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder Buffer,
            int BufferLength,
            ref int Length);

        /// <summary>
        /// Reading Status is a probe, since it throws when the service is not installed or cannot
        /// be queried; the controller is then disposed and null returned, which callers treat as
        /// "not present".
        /// </summary>
        private static ServiceController GetService(string ServiceName)
        {
            ServiceController sc;
            sc = new ServiceController(ServiceName);


            try
            {
                // アクセスがあるかどうかチェック
                ServiceControllerStatus status = sc.Status;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                sc.Dispose();
                return null;
            }

            return sc;
        }

        /// <summary>
        /// Starts only from Stopped and does not wait for Running; pending or paused services are
        /// left alone.
        /// </summary>
        public static void Start(string ServiceName)
        {
            ServiceController sc = GetService(ServiceName);

            if (sc == null)
            {
                return;
            }

            try
            {
                // サービスの起動
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                }
            }
            finally
            {
                sc.Close();
            }
        }

        /// <summary>
        /// Stops only a Running service and returns without waiting for it to stop.
        /// </summary>
        public static void Stop(string ServiceName)
        {
            ServiceController sc = GetService(ServiceName);
            if (sc == null)
            {
                return;
            }
            // サービスの停止
            if (sc.Status == ServiceControllerStatus.Running)
            {
                sc.Stop();
            }

            sc.Close();
        }

        /// <summary>
        /// default(ServiceControllerStatus) is 0, which is no defined status (Stopped is 1), so it
        /// marks a missing or inaccessible service for the retry loops.
        /// </summary>
        public static ServiceControllerStatus Check(string ServiceName)
        {
            ServiceController sc = GetService(ServiceName);
            if (sc == null)
            {
                return default(ServiceControllerStatus);
            }
            ServiceControllerStatus retValue = sc.Status;

            sc.Close();

            return retValue;
        }

        /// <summary>
        /// A nonzero InstallUtil exit code is only logged; whether to retry depends solely on Check
        /// after a 5-second wait.
        /// </summary>
        private static void run_InstallUtil(string ServiceName, string ngen_path, string file)
        {
            Comm.WriteLog("サービスのインストールを開始いたします。");

            ProcessStartInfo psi;
            // If the service appears after the first run the loop breaks at i=0; if it never does,
            // InstallUtil runs three times.
            for (int i = 0; i < 3; i++)
            {
                psi = new ProcessStartInfo(
                    ngen_path + "InstallUtil.exe",
                    "\"" + file + "\"");
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;
                try
                {
                    Process p = Process.Start(psi);
                    StreamReader sr = p.StandardOutput;
                    string OutString = "";
                    // ReadToEnd blocks until the tool closes its output, so the first read usually
                    // gets everything; the HasExited test and second read collect any remainder.
                    while (true)
                    {
                        OutString += sr.ReadToEnd();
                        if (p.HasExited)
                        {
                            OutString += sr.ReadToEnd();
                            break;
                        }
                        System.Threading.Thread.Sleep(200);
                    }


                    Comm.WriteLog("\r\n" + OutString);

                    // ExitCode is read before Dispose, after which it is no longer available.
                    int ec = p.ExitCode;
                    p.Dispose();

                    if (ec != 0)
                    {
                        Comm.WriteLog(string.Format("InstallUtilの戻り値がエラーです。:{0}", ec));
                    }
                    else
                    {
                        Comm.WriteLog("登録は終了しました。");
                    }
                }
                catch (Exception ex)
                {
                    Comm.WriteLog("サービスのインストール中に例外が発生しました。" +
                        "\r\n FileName:" + psi.FileName +
                        "\r\n Args:" + psi.Arguments +
                        "\r\n" + ex.Message);
                    // A failure to launch the tool is logged with its command line and ends the
                    // retries by propagating.
                    throw ex;
                }

                System.Threading.Thread.Sleep(5000);

                if (Check(ServiceName) != default(ServiceControllerStatus))
                {
                    break;
                }
            }
            // Runs even when every attempt failed; GetService then returns null and Start does
            // nothing.
            Start(ServiceName);

        }

        /// <summary>
        /// Mirrors run_InstallUtil with /u, stopping once Check reports the service gone.
        /// </summary>
        private static void run_UnInstallUtil(string ServiceName, string ngen_path, string file)
        {
            Comm.WriteLog("サービスのアンインストールを開始いたします。");

            ProcessStartInfo psi;
            for (int i = 0; i < 3; i++)
            {
                psi = new ProcessStartInfo(
                    ngen_path + "InstallUtil.exe",
                    "/u \"" + file + "\""
                    );
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;
                try
                {
                    Process p = Process.Start(psi);
                    StreamReader sr = p.StandardOutput;
                    string OutString = "";
                    while (true)
                    {
                        OutString += sr.ReadToEnd();
                        if (p.HasExited)
                        {
                            OutString += sr.ReadToEnd();
                            break;
                        }
                        System.Threading.Thread.Sleep(200);
                    }

                    Comm.WriteLog("\r\n" + OutString);

                    int ec = p.ExitCode;
                    p.Dispose();

                    if (ec != 0)
                    {
                        Comm.WriteLog(string.Format("InstallUtilの戻り値がエラーです。:{0}", ec));
                    }
                    else
                    {
                        Comm.WriteLog("登録解除は終了しました。");
                    }
                }
                catch (Exception ex)
                {
                    Comm.WriteLog("サービスのアンインストール中に例外が発生しました。" +
                        "\r\n FileName:" + psi.FileName +
                        "\r\n Args:" + psi.Arguments +
                        "\r\n" + ex.Message);
                    throw ex;
                }

                System.Threading.Thread.Sleep(5000);

                if (Check(ServiceName) == default(ServiceControllerStatus))
                {
                    break;
                }
            }
        }

       /// <summary>
       /// RegAsm holds full names of assemblies already given to regsvcs, and RegAsmPath holds file
       /// paths already visited; both keep the recursive walk from repeating work.
       /// </summary>
       static List<string> RegAsm = new List<string>();
       static List<string> RegAsmPath = new List<string>();

       /// <summary>
       /// Returns false without doing anything when asm_name is not in the app folder; otherwise
       /// returns true even if a tool reported an error code.
       /// </summary>
       public static bool Install(string ServiceName
           , string asm_name
           , string com_asm_name)
       {
           StringBuilder buffer = new StringBuilder(1024);
           int bufferSize = buffer.Capacity;
           int winDirLength = 0;
           GetCORSystemDirectory(buffer, bufferSize, ref winDirLength);
           string ngen_path = buffer.ToString();

           Assembly asm = Assembly.GetExecutingAssembly();
           string path = Comm.AppPath();

           path = path.TrimEnd(new char[] { '\\' });

           string file = Path.Combine(path, asm_name);
           string comasm = Path.Combine(path, com_asm_name);
           // The component walk always starts from SeibiTalsarel.exe in the app folder, not from
           // asm_name.
           string talsarel_asm = Path.Combine(path, "SeibiTalsarel.exe");

           // Components are registered before the service is installed and started, so they exist
           // when it runs.
           if (File.Exists(file))
           {
               RegAsm = new List<string>();
               RegAsmPath = new List<string>();
               InstallComponents(path, talsarel_asm, true);
               run_InstallUtil(ServiceName, ngen_path, file);
               return true;
           }
           return false;
       }

        /// <summary>
        /// Reverse order of Install: the service is removed first, then components are
        /// unregistered; there is no existence check on asm_name here.
        /// </summary>
        public static void UnInstall(string ServiceName
            , string asm_name
            , string com_asm_name)
        {
            StringBuilder buffer = new StringBuilder(1024);
            int bufferSize = buffer.Capacity;
            int winDirLength = 0;
            GetCORSystemDirectory(buffer, bufferSize, ref winDirLength);
            string ngen_path = buffer.ToString();

            Assembly asm = Assembly.GetExecutingAssembly();
            string path = Comm.AppPath();

            path = path.TrimEnd(new char[] { '\\' });

            string file = Path.Combine(path, asm_name);
            string comasm = Path.Combine(path, com_asm_name);
            string talsarel_asm = Path.Combine(path, "SeibiTalsarel.exe");

            run_UnInstallUtil(ServiceName, ngen_path, file);


            RegAsm = new List<string>();
            RegAsmPath = new List<string>();
            InstallComponents(path, talsarel_asm, false);


        }
        /// <summary>
        /// Depth-first walk. The path is recorded before the existence check, so cycles, shared
        /// references and missing files are each visited once.
        /// </summary>
        private static void InstallComponents(string TalsarelPath, string AsmPath, bool bInstall)
        {
            foreach (string reg_asm in RegAsmPath)
            {
                if (reg_asm == AsmPath)
                {
                    return ;
                }
            }


            RegAsmPath.Add(AsmPath);

            if (false == File.Exists(AsmPath))
            {
                return;
            }

            Assembly asm = Assembly.LoadFrom(AsmPath);

            if(asm != null)
            {
                // GAC assemblies are not registered, but their references are still walked below.
                if (!asm.GlobalAssemblyCache)
                {
                    try
                    {
                        Type[] types = null;
                        try
                        {
                            types = asm.GetTypes();
                        }
                        catch (ReflectionTypeLoadException tex)
                        {
                            // Types that failed to load appear as null here; for a null entry the
                            // base-type loop simply does not run.
                            types = tex.Types;
                        }

                        foreach (Type t in types)
                        {
                            Type objType = t;
                            // Walking the base-type chain by full name also catches indirect
                            // subclasses of ServicedComponent.
                            while (objType != null)
                            {
                                if (objType.FullName ==
                                    "System.EnterpriseServices.ServicedComponent")
                                {
                                    bool Exist = false;
                                    foreach (string s in RegAsm)
                                    {
                                        if (s == asm.FullName)
                                        {
                                            Exist = true;
                                            break;
                                        }
                                    }

                                    // Once one type matches, the assembly is in RegAsm, so later
                                    // matching types in it stop here.
                                    if (Exist) break;
                                    RegAsm.Add(asm.FullName);

                                    _InstallComponents(asm.Location, bInstall);
                                    // Leaves only the base-type loop; the remaining types are
                                    // still checked.
                                    break;
                                }
                                objType = objType.BaseType;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Comm.WriteLog(string.Format("InstallService Error \r\n{0}\r\n{1}", ex.Message, ex.StackTrace));
                    }
                }


                // References are found by file name in the app folder only. For example,
                // BELLERO.Common becomes <folder>\BELLERO.Common.DLL. Framework references are not there
                // and stop at the File.Exists check.
                AssemblyName[] refAsms = asm.GetReferencedAssemblies();
                // Each reference has its own try, so one failure is logged without stopping its
                // siblings.
                foreach (AssemblyName name in refAsms)
                {
                    try
                    {
                        string file = Path.Combine(TalsarelPath, name.Name + ".DLL");
                        InstallComponents(TalsarelPath, file, bInstall);
                    }
                    catch (Exception ex)
                    {
                        Comm.WriteLog(string.Format("InstallService Error \r\n{0}\r\n{1}", ex.Message, ex.StackTrace));
                    }
                }
            }
        }
        



        /// <summary>
        /// Runs regsvcs on one assembly; a missing file is skipped, a nonzero exit code is only
        /// logged, and exceptions are logged and rethrown to the caller.
        /// </summary>
        public static void _InstallComponents(string AsmPath, bool bInstall)
        {
            if (!(File.Exists(AsmPath)))
            {
                return;
            }

            Process p = new Process();

            try
            {
                StringBuilder buffer = new StringBuilder(1024);
                int bufferSize = buffer.Capacity;
                int winDirLength = 0;

                GetCORSystemDirectory(buffer, bufferSize, ref winDirLength);

                string ngen_path = buffer.ToString();

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = ngen_path + "regsvcs.exe";
                // For X.dll the arguments are "X.dll" with quotes to register it, or /u "X.dll" to
                // unregister it.
                if (bInstall)
                {
                    p.StartInfo.Arguments = "\"" + AsmPath + "\"";
                }
                else
                {
                    p.StartInfo.Arguments = "/u \"" + AsmPath + "\"";
                }
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Comm.WriteLog("整備システムコンポーネントをシステムに登録します。[" + AsmPath + "]");


                p.Start();
                StreamReader sr = p.StandardOutput;
                string OutString = "";
                while (true)
                {
                    OutString += sr.ReadToEnd();
                    if (p.HasExited)
                    {
                        OutString += sr.ReadToEnd();
                        break;
                    }
                    System.Threading.Thread.Sleep(200);
                }

                int ec = p.ExitCode;

                if (ec != 0)
                {
                        Comm.WriteLog(string.Format("regsvcsの戻り値がエラーです。:{0}", ec));
                }
                else
                {
                        Comm.WriteLog("登録は終了しました。");
                }
                Comm.WriteLog(OutString);

            }
            catch (Exception ex)
            {
                Comm.WriteLog("コンポーネントのインストール中に例外が発生しました。"+
                                "\r\n FileName:"+p.StartInfo.FileName+
                                "\r\n Args:"+p.StartInfo.Arguments+
                                "\r\n"+ex.Message );
                throw ex;
            }
            finally
            {
                p.Dispose();
            }
        }
    }
}

namespace Install
{
    /// <summary>
    /// Orders AsmInfo items by Name using string.Compare; any other object type fails the cast.
    /// </summary>
    public class Order : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare(((Maintenance.AsmInfo)x).Name,
                ((Maintenance.AsmInfo)y).Name);
        }
    }
}
