/*
 * Starts, stops or queries a Windows service, trying the name SuperProServer first and falling
 * back to SentinelProtectionServer. GetService probes a name by reading its Status and switches
 * the static name on failure, so the fallback sticks for all later calls. Each public method
 * obtains a controller, acts only when the current state calls for it, and then closes the
 * controller.
 */
namespace Maintenance
{
    using System;
    using System.Text;
    using BELLERO.Common;
    using System.Runtime.InteropServices;

    using System.ServiceProcess;


    public class sentinel
    {
        /// <summary>
        /// CLR2.0のインストール場所取得に必要
        /// </summary>
        /// <param name="Buffer"></param>
        /// <param name="BufferLength"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int GetCORSystemDirectory(
                [MarshalAs(UnmanagedType.LPWStr)]StringBuilder Buffer,
                int BufferLength, ref int Length);

        public sentinel()
        {}

        private static string ServiceName = "SuperProServer";

        private static ServiceController GetService()
        {
            ServiceController sc = new ServiceController(ServiceName);
            try
            {
                ServiceControllerStatus status = sc.Status;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);

                sc.Dispose();
                // Retries once with the second name. If that also fails, null is returned and the
                // public methods do nothing.
                if (ServiceName != "SentinelProtectionServer")
                {
                    ServiceName = "SentinelProtectionServer";
                    return GetService();
                }
                return null;
            }
            return sc;
        }

        public static void Start()
        {
            ServiceController sc = GetService();
            if (sc == null)
                return;
            try
            {
                // Start and Stop return without waiting for the service to reach its new state.
                if (sc.Status == ServiceControllerStatus.Stopped)
                    sc.Start();
            }
            finally
            {
                sc.Close();
            }
        }
        public static void Stop()
        {
            ServiceController sc = GetService();
            if (sc == null)
                return;
            if (sc.Status == ServiceControllerStatus.Running)
                sc.Stop();
            sc.Close();
        }
        public static ServiceControllerStatus Check()
        {
            ServiceController sc = GetService();
            if (sc == null)
                return 0;
            ServiceControllerStatus res = sc.Status;
            sc.Close();
            return res;
        }
    }
}
